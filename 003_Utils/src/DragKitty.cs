/*
 * Lets the player pick up a kitty with a pointer drag, carry it around the room and drop it onto
 * furniture or back onto the ground. OnBeginDrag runs a chain of guards, switches to Dragging and
 * picks the kitty up. OnDrag and Update's edge-panning feed pointer positions to DragCat, which
 * only sets targetPosition and targetRotation; Update eases the transform toward them while the
 * state is not Ready. OnEndDrag ends in one of two ways: DropKittyOnProp for furniture that
 * accepts a drop, or DropIE, which settles the target on the ground or NavMesh and returns to
 * Ready after a delay. The drag sphere's radius follows camera type and zoom through
 * MasterCamera's camera-type event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using Utils;

public class DragKitty : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Set on every DragCat call and cleared at the start of OnEndDrag, so it is non-null from the
    /// first drag update until the pointer is released.
    /// </summary>
    public static DragKitty ActiveDrag { get; private set; }

    // caching the reference to prevent potential null reference errors
    private KittyController _kitty;

    /// <summary>
    /// Looks up the component on first use and caches it; Unity's overloaded null check makes it
    /// fetch again if the cached component was destroyed.
    /// </summary>
    private KittyController kitty
    {
        get
        {
            if (_kitty == null)
            {
                _kitty = GetComponent<KittyController>();
            }

            return _kitty;
        }
    }

    #region State
    /// <summary>
    /// Ready is the first enum value, so a new component accepts drags at once; both Dragging and
    /// Dropping make Update move the transform.
    /// </summary>
    private DragStates dragState;
    private enum DragStates { Ready, Dragging, Dropping }
    #endregion

    private Vector3 targetPosition = Vector3.zero;
    private Quaternion targetRotation = Quaternion.identity;
    /// <summary>
    /// Default sphere radius when zoomed out or outside the room camera; the kitty-cam radius is
    /// the smaller one used for the tutorial kitty or full zoom-in.
    /// </summary>
    private float dragRadius = 0.55f;
    private float dragRadiusKittyCam = 0.3f;
    private float dragVerticalOffset = 0.15f;

    //Drop Indicator
    private const float lerpSpeed = 20f;
    [SerializeField] private DropIndicator dropIndicatorPrefab;
    private DropIndicator dropIndicator;
    /// <summary>
    /// Furniture currently pulsing under the pointer, remembered so its pulse can be turned off
    /// when the pointer leaves it or the drag stops.
    /// </summary>
    private FurnitureItem prevProp;

    private SphereCollider dragCollider;
    private bool IsTutorialKitty;
    private Coroutine zoomResponseRoutine;
    /// <summary>
    /// Needs a CameraNode child, or the next line throws. Its collider is replaced by a sphere on
    /// the same object, so pointer drags on the kitty hit a shape this class sizes itself.
    /// </summary>
    private void Awake()
    {
        //Deletes the camera node capsule, which is used for selecting the cat in the editor
        var camNode = GetComponentInChildren<CameraNode>();
        var camextents = camNode.GetComponent<Collider>();
        if (camextents != null) Destroy(camextents);
        //Add drag collider
        dragCollider = camNode.gameObject.AddComponent<SphereCollider>();
        dragCollider.radius = dragRadius;
        // Lifts the sphere 0.15 units above the node's origin.
        dragCollider.center = Vector3.up*dragVerticalOffset;
        IsTutorialKitty = GetComponent<KittyControllerTutorial>() != null;
        MasterCamera.onCameraNodeTypeChanged += OnCameraTypeChanged;
    }

    private void Update()
    {
        if (dragState != DragStates.Ready)
        {
            // The lerp factor is deltaTime times 20. At 60 fps that is about 0.33, so each frame
            // closes about a third of the remaining gap.
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * lerpSpeed);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * lerpSpeed);
        }

        // Edge panning. The pointer is measured from the screen centre and pans once it is more
        // than a quarter of the screen width away. On 1920x1080 the threshold is 480 px; a pointer
        // at (1800, 540) gives an offset of (840, 0) and pans.
        if (dragState == DragStates.Dragging && !kitty.Attributes.isVisiting)
        {
            //Pan at the edges
            Vector3 pos = Input.mousePosition - new Vector3(Screen.width, Screen.height, 0)*0.5f; //  Centered on the center of the screen
            if (pos.magnitude > Screen.width*0.25f)
            {
                // Turns the screen offset (x, y) into world space (x, 0, y) through the camera's
                // rotation, so the camera pans toward the side the pointer is near.
                Vector3 moveDir = MasterCamera.Instance.MainCam.transform.rotation *
                                  new Vector3(pos.x, 0, pos.y);
                MasterCamera.Instance.MovePanCam(moveDir * Time.deltaTime);

                // Recomputes the target because the ground under a still pointer shifts while the
                // camera pans.
                DragCat(Input.mousePosition);
            }
        }
        else if (prevProp != null)
        {
            // Outside an active drag, any furniture still pulsing from the last drag is switched
            // off.
            prevProp.SetPulsing(false);
            prevProp = null;
        }

        // A second touch during a drag cancels it with an instant ground drop; IsDragUnavailable
        // also refuses to start a drag with more than one touch.
        if (InputHelper.touches.Length > 1 && dragState == DragStates.Dragging)
        {
            StartCoroutine(DropIE(true));
        }
    }
    
    /// <summary>
    /// Chooses the radius rule. The tutorial kitty always uses the small radius. The room camera on
    /// the kitty's own room starts the zoom-following coroutine and replaces any running one. Any
    /// other case stops that coroutine and restores the default radius.
    /// </summary>
    void OnCameraTypeChanged(CameraNode.CameraNodeTypes type)
    {
        if (dragCollider == null)
        {
            return;
        }
        if (IsTutorialKitty)
        {
            dragCollider.radius = dragRadiusKittyCam;
        }
        else if (type == CameraNode.CameraNodeTypes.Room && kitty.Room == HouseController.Instance.CurrentRoom)
        {
            if (zoomResponseRoutine != null) StopCoroutine(zoomResponseRoutine);
            zoomResponseRoutine = StartCoroutine(RespondToCameraZoom());
        }
        else
        {
            if (zoomResponseRoutine != null)
            {
                StopCoroutine(zoomResponseRoutine);
                zoomResponseRoutine = null;
            }
            dragCollider.radius = dragRadius;
        }
    }

    private IEnumerator RespondToCameraZoom()
    {
        while (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room &&
               kitty.Room == HouseController.Instance.CurrentRoom)
        {
            // Maps the field of view into 0..1 between the node's zoom limits and blends the
            // radius from 0.3 to 0.55. Halfway between the limits gives 0.425.
            float zoom = Mathf.InverseLerp(
                MasterCamera.Instance.CameraNode.zoomMin,
                MasterCamera.Instance.CameraNode.zoomMax,
                MasterCamera.Instance.MainCam.fieldOfView);
            dragCollider.radius = Mathf.Lerp(dragRadiusKittyCam, dragRadius, zoom);
            yield return null;
        }

        // The loop ends by itself once the camera or room changes, so the handle is cleared here
        // as well.
        zoomResponseRoutine = null;
    }

    /// <summary>
    /// Has two modes. Over the FloatCollider layer the target snaps to the furniture's DropPosition
    /// and the indicator shows whether a drop is allowed. Elsewhere the target is a floor point
    /// clamped by the kitty's room and raised 0.6.
    /// </summary>
    void DragCat(Vector3 inputPosition)
    {
        ActiveDrag = this;

        Ray mouseRay = Camera.main.ScreenPointToRay(inputPosition);

        // Uses the ground height of the room on screen, or 0 when there is none.
        float groundHeight = HouseController.Instance.CurrentRoom != null ? HouseController.Instance.CurrentRoom.GroundHeight() : 0.0f;
        Plane plane = new Plane(Vector3.up, Vector3.up * groundHeight);

        float enter;
        bool overDrop = false;

        if (Physics.Raycast(mouseRay, out var hit, 50, LayerMask.GetMask(new[] {LayerMasks.FloatCollider})))
        {
            FurnitureItem furnitureItem = hit.transform.GetComponentInParent<FurnitureItem>();
            // A FloatCollider hit with no FurnitureItem above it aborts the drag into a timed
            // ground drop and gives camera gestures back.
            if (furnitureItem == null)
            {
                MasterCamera.Instance.PauseGestures = false;
                StartCoroutine(DropIE(false));
                return;
            }

            targetPosition = furnitureItem.DropPosition.position;
            targetRotation = furnitureItem.DropPosition.rotation;

            overDrop = true;

            // Created once per hover; HideDropIndicator sets the field back to null, so the next
            // hover makes a new one.
            if (dropIndicator == null)
            {
                ShowDropIndicator();
            }

            if (furnitureItem.IsAvailableForDrop)
            {
                dropIndicator.ShowDrop();
                furnitureItem.SetPulsing(true);
            }
            else
            {
                dropIndicator.ShowNoDrop();
                furnitureItem.SetPulsing(false);
            }

            // Moving straight from one prop to another turns off the old prop's pulse.
            if (prevProp != furnitureItem && prevProp != null)
            {
                prevProp.SetPulsing(false);
            }

            prevProp = furnitureItem;
        }

        if (!overDrop)
        {
            if (prevProp != null)
            {
                prevProp.SetPulsing(false);
                prevProp = null;
            }

            Vector3 pos;

            RoomManager room = kitty.Room;

            // A wall hit within 50 units is flattened to ground height before clamping, so
            // dragging over a wall keeps the kitty on the floor beside it.
            if (Physics.Raycast(mouseRay, out var h, 50, LayerMask.GetMask(new[] {LayerMasks.Wall})))
            {
                Vector3 vector3 = new Vector3(h.point.x, groundHeight, h.point.z);

                pos = room.GetClosestDragPos(vector3);
            }
            else
            {
                plane.Raycast(mouseRay, out enter);

                pos = mouseRay.GetPoint(enter);
                pos = room.GetClosestDragPos(pos);

                Debug.DrawLine(transform.position, pos);
            }

            // The 0.6 lift matches OnBeginDrag, so the held kitty hovers at the same height
            // throughout the drag.
            targetPosition = pos + Vector3.up*0.6f;
            // Faces the kitty toward a point 2 units along negative x from the camera.
            Vector3 direcion = (Camera.main.transform.position - new Vector3(2, 0, 0)) - transform.position;
            targetRotation = Quaternion.LookRotation(direcion);
            HideDropIndicator();
        }
    }

    private bool IsDragUnavailable()
    {
        // A deltaTime of zero means time is stopped, so drags are refused while paused.
        return dragState != DragStates.Ready || Time.deltaTime == 0.0f || InputHelper.touches.Length > 1 || kitty.Attributes.isVisiting;
    }

    bool AcceptedCameraTypes()
    {
        return MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room ||
               MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty;
    }

    #region Drag Impementations
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (IsTutorialKitty && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) 
        {
            return;
        }
        if (IsDragUnavailable()) return;
        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room &&
           MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty ||
           MasterCamera.Instance.LockKittyDrag)
            return;

        if (kitty.CurrentAction == KittyController.CurrentActions.WalkingToTreat ||
            kitty.CurrentAction == KittyController.CurrentActions.RunningTreatAnim)
            return;

        // A kitty outside the room on screen can be dragged only until every tutorial group is
        // complete.
        if (kitty.Attributes.roomNumber != HouseController.Instance.CurrentRoom.RoomNumber && 
            StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            return;

        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
        {
            MasterCamera.Instance.ReturnToRoom(true);
        }

        // Cancels any pending DropIE or DropKittyOnProp, so an earlier drop cannot reset the state
        // to Ready mid-drag. It also halts the zoom-radius coroutine.
        StopAllCoroutines();
        dragState = DragStates.Dragging;

        //The object will be at the target position for a few frames
        //This is a problem with the placement animation. 
        if (kitty.CurrentAction == KittyController.CurrentActions.RunningPropAnim)
        {
            transform.position = targetPosition;
        }

        MasterCamera.Instance.PauseGestures = true;

        kitty.PickUp();
        kitty.ShowKittyLevel(false);

        // The first target comes from the y = 0 plane and is snapped to the nearest NavMesh point
        // within 100 units. On a miss the previous target is kept.
        Ray mouseRay = Camera.main.ScreenPointToRay(eventData.position);
        Plane plane = new Plane(Vector3.up, 0.0f);
        plane.Raycast(mouseRay, out var enter);
        Vector3 pos = mouseRay.GetPoint(enter);

        if (NavMesh.SamplePosition(pos, out var hit, 100.0f, NavMesh.AllAreas))
        {
            targetPosition = hit.position + Vector3.up * 0.6f;
        }
        else
        {
            TorvaRa.MKLog.Log("Ray miss");
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Drags that never reached Dragging, or that were cancelled into Dropping, ignore further
        // pointer moves.
        if (dragState != DragStates.Dragging || Time.deltaTime == 0.0f || kitty.Attributes.isVisiting)
        {
            return;
        }

        DragCat(eventData.position);
    }

	void ShowDropIndicator()
	{
		if (dropIndicatorPrefab == null) return;

		// Parented to the kitty so it follows it during the drag, and placed 0.25 below it.
		dropIndicator = Instantiate(dropIndicatorPrefab, transform);
		if (dropIndicator == null) return;

		Vector3 prop = transform.position;
		prop.y -= 0.25f;
		dropIndicator.transform.position = prop;
    }

    void HideDropIndicator()
    {
        if (dropIndicator != null) Destroy(dropIndicator.gameObject);
        dropIndicator = null;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Cleanup runs before the state check, so even a refused drag leaves no indicator and no
        // ActiveDrag.
        HideDropIndicator();

        ActiveDrag = null;

        if (dragState != DragStates.Dragging)
        {
            return;
        }

        MasterCamera.Instance.PauseGestures = false;

        Ray mouseRay = Camera.main.ScreenPointToRay(eventData.position);
        if (Physics.Raycast(mouseRay, out var hit, Mathf.Infinity, 1 << LayerMask.NameToLayer(LayerMasks.FloatCollider)))
        {
            // Only the furniture path goes straight to Ready; every other path goes through
            // DropIE's Dropping state.
            dragState = DragStates.Ready;

            FurnitureItem furnitureItem = hit.collider.GetComponentInParent<FurnitureItem>();

            if (furnitureItem != null)
            {
                if (furnitureItem.IsAvailableForDrop)
                {
                    // Snaps to the drop pose instead of easing, because Update stops moving the
                    // transform once the state is Ready.
                    transform.position = targetPosition;
                    transform.rotation = targetRotation;
                    kitty.HideKittyLevel();
                    StartCoroutine(DropKittyOnProp(furnitureItem));
                }
                else
                {
                    kitty.HideKittyLevel();
                    StartCoroutine(DropIE());
                }
            }
            else
            {
                kitty.HideKittyLevel();
                StartCoroutine(DropIE());
            }
        }
        else
        {
            kitty.HideKittyLevel();
            StartCoroutine(DropIE());
        }
    }

    IEnumerator DropKittyOnProp(FurnitureItem furniture)
    {
        // Waits for the end of the frame before handing the kitty to the furniture.
        yield return new WaitForEndOfFrame();

        kitty.DropProp(furniture);
    }

    IEnumerator DropIE(bool instant = false)
    {
        // Instant drops come from the multi-touch cancel, which has not restored gestures; the
        // other callers already did.
        if (instant)
            MasterCamera.Instance.PauseGestures = false;

        dragState = DragStates.Dropping;

        kitty.DropGroundBegin();

        HideDropIndicator();
        if (!instant)
            yield return new WaitForSeconds(0.3f);

        // Brings the target down to the kitty room's floor and snaps it to the agent's NavMesh
        // within 3 units. Update keeps easing toward it during the one-second wait before Ready.
        float yPos = kitty.Room.GroundHeight();
        this.targetPosition = new Vector3(targetPosition.x, yPos, targetPosition.z);

        if (NavMesh.SamplePosition(this.targetPosition, out var hit, 3.0f, kitty.NavMeshAgent.areaMask))
        {
            this.targetPosition = hit.position;
        }

        yield return new WaitForSeconds(1.0f);
        dragState = DragStates.Ready;
        kitty.DropGroundComplete();
    }

    #endregion
}
