/*
 * Shows one instantiated prefab at a slowly spinning anchor and hides it again with an animation.
 * ShowObject replaces any current object and activates the rig. HideObject fires the animator's
 * Hide trigger, and after a short real-time delay it deactivates the rig and destroys the object.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ObjectMomentCamera : MonoBehaviour
{
    [SerializeField]
    private Transform objectPosition;

    [SerializeField]
    private Animator objectAnimator;

    private GameObject currentObject;

    private void Awake()
    {
        // Turns the anchor a full 360 degrees on Y every 10 seconds at constant speed;
        // SetLoops(-1) repeats this forever.
        Sequence successTextSequence = DOTween.Sequence();
        Tween rotateTween = objectPosition.DORotate(new Vector3(0f, 360f, 0f), 10.0f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        successTextSequence.Append(rotateTween).SetLoops(-1);
    }

    /// <summary>
    /// A hide still under way is cut short, so its object goes now and the new one stays shown.
    /// </summary>
    public void ShowObject(GameObject objectPrefab)
	{
        StopAllCoroutines();
        if (currentObject != null)
        {
            Destroy(currentObject);
        }
        this.gameObject.SetActive(true);

        currentObject = Instantiate<GameObject>(objectPrefab, objectPosition.position, objectPosition.rotation, this.objectPosition);
        // Only the root's layer is set to match the anchor; its children keep the prefab's layers.
        currentObject.layer = objectPosition.gameObject.layer;
    } 

	public void HideObject()
	{
        objectAnimator.SetTrigger("Hide");

        StartCoroutine(DisableIE());
    }

    private IEnumerator DisableIE()
	{
        // Real-time wait, so the 0.3 s delay still passes when time scale is slowed or zero.
        yield return new WaitForSecondsRealtime(0.3f);

        this.gameObject.SetActive(false);

        if (currentObject != null)
        {
            Destroy(currentObject);
        }
    }
}
