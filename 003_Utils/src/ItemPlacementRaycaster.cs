/*
 * Each frame, while exactly one touch or the left mouse button is held, casts a ray from the main
 * camera to find the furniture under the pointer. It reports each change of target to
 * ItemPlacement as touch start and exit events.
 */
using UnityEngine;

public class ItemPlacementRaycaster : MonoBehaviour
{
    private FurnitureItem hitTarget;

    private void Update()
    {
        bool isCounting = Application.isEditor ? Input.GetMouseButton(0) : Input.touchCount == 1;
     
        // Input is ignored while a kitty is dragged, while the camera pans, or while the pointer
        // is over UI, and any of these also ends the current target.
        if (isCounting && DragKitty.ActiveDrag == null && !MasterCamera.Instance.PanningActive && !InputHelper.IsPointerOverUIObject())
        {
            Vector3 pos = Application.isEditor ? Input.mousePosition : (Vector3)Input.GetTouch(0).position;

            Ray ray = Camera.main.ScreenPointToRay(pos);
            RaycastHit hit = new RaycastHit();

            if (Physics.Raycast(ray, out hit, 1000, 1 << LayerMask.NameToLayer(Utils.LayerMasks.FloatCollider) | 1 << LayerMask.NameToLayer(Utils.LayerMasks.Kitty)))
            {
                FurnitureItem item = hit.collider.GetComponentInParent<FurnitureItem>();

                if (item != null)
                {
                    // Switching items exits the old one before starting the new one; staying on
                    // the same item sends nothing, and a miss keeps the current target.
                    if(item != hitTarget)
                    {
                        if(hitTarget != null)
                        {
                            ItemPlacement.Instance.EditTouchExited();
                        }
                        ItemPlacement.Instance.EditTouchStarted(item);
                    }

                    hitTarget = item;
                }
            }
        }
        else
        {
            if(hitTarget != null)
            {
                ItemPlacement.Instance.EditTouchExited();
                hitTarget = null;
            }
        }
    }
}
