/*
 * A placed photo sticker that the user can drag, pinch to move and scale, and twist to rotate.
 * Unity drag events move it inside the parent rect and show or hide the edit panel's trash area
 * through UndoManager. TouchKit pinch and rotation recognizers are created in Start and removed in
 * OnDestroy. On the first recognized event of each gesture, the sticker checks whether the gesture
 * began over it, and ignores the rest of the gesture if not. When the primary button is released,
 * a collider set from the trash overlap or a trigger deletes the sticker through UndoManager and
 * the panel's used-sticker list.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StickerDraggableItem : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// The int identifier assigned by StickerCell. It hides Component.tag, and it is the value
    /// UndoManager compares when deleting.
    /// </summary>
    public int tag { get; set; }
    
    /// <summary>
    /// When not null, the sticker is deleted on the next release. It is set by a trigger entry from
    /// a non-sticker collider or by the trash-bounds test. It is cleared on trigger exit or after
    /// deletion.
    /// </summary>
    private new Collider2D collider;
    [HideInInspector]
    public Camera uiCamera;

    /// <summary>
    /// Multiplies the pinch delta scale. For example, a delta of 0.1 grows each axis by 0.25 before
    /// clamping.
    /// </summary>
    float PINCH_SCALAR = 2.5f;

    private TKPinchRecognizer pinchRecognizer;
    private EditPhotoPanel editPhotoPanel;
    /// <summary>
    /// Looks the panel up on first use and caches it. It stays null while no PanelManager instance
    /// exists.
    /// </summary>
    private EditPhotoPanel EditPhotoPanel
    {
        get {
            if (editPhotoPanel == null && Singleton<PanelManager>.Instance != null)
            {
                editPhotoPanel = Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>();
            }
            return editPhotoPanel;
        }
    }

    private RectTransform rectTransform;
    /// <summary>
    /// The first recognized pinch event decides whether the gesture started over this sticker. The
    /// flag is reset when the gesture completes.
    /// </summary>
    private bool needValidityCheck = true;
    private bool pinchValid = false;

    public StickerItem Sticker { get; private set; }

    private TKRotationRecognizer rotationRecognizer;
    bool needsRotationCheck = true;
    bool rotationValid = false;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void OnBeginDrag(PointerEventData data)
    {
        EditPhotoPanel.UndoManager.ShowStickerBin();
    }

    /// <summary>
    /// Dragging is skipped while a pinch is in progress, so only the pinch handler positions the
    /// sticker then.
    /// </summary>
    public void OnDrag(PointerEventData data)
	{
        if(pinchRecognizer.state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
        {
            return;
        }

        SetNewPosition(data.position);
	}

    /// <summary>
    /// Converts the screen point into the parent's local space through uiCamera, so the sticker's
    /// pivot lands under the pointer.
    /// </summary>
    private void SetNewPosition(Vector2 position)
    {
        var parentRectTransform = GetComponent<RectTransform>().transform.parent as RectTransform;
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, position, uiCamera, out localPoint);
        transform.localPosition = localPoint;
    }

    public void OnEndDrag(PointerEventData data)
    {
        EditPhotoPanel.UndoManager.HideStickerBin();
    }

    public void SetSticker(StickerItem sticker)
    {
        Sticker = sticker;

        if (Sticker != null)
        {
            ManagedImage image = GetComponent<ManagedImage>();
            if (image != null)
            {
                image.SetSprite(ManagedSprite.GetParameterWrapper(Sticker));
                image.preserveAspect = true;
            }
        }
    }

	/// <summary>
	/// Sets collider only when this sticker's bounds overlap the trash area's collider bounds. It
	/// never clears collider, so a value set earlier stays.
	/// </summary>
	private void CheckForTrashDrop()
	{
		if (gameObject.GetComponent<Collider2D>().bounds.Intersects(EditPhotoPanel.TrashArea.gameObject.GetComponent<Collider2D>().bounds))
		{
			collider = EditPhotoPanel.TrashArea.gameObject.GetComponent<Collider2D>();
        }
	}

    private void ConfigureRotation()
    {
        rotationRecognizer = new TKRotationRecognizer();

        // Each sticker registers its own recognizer, so every sticker receives each rotation. The
        // touch-location test limits the effect to the sticker under the gesture's start.
        rotationRecognizer.gestureRecognizedEvent += (TKRotationRecognizer obj) =>
        {

            if (needsRotationCheck)
            {
                needsRotationCheck = false;

                if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, rotationRecognizer.touchLocation(), uiCamera))
                {
                    rotationValid = true;
                }
                else
                {
                    rotationValid = false;
                }
            }
            else
            {
                if (rotationValid == false)
                {
                    return;
                }

                transform.Rotate(Vector3.back, rotationRecognizer.deltaRotation);
            }
        };

        rotationRecognizer.gestureCompleteEvent += (TKRotationRecognizer obj) =>
        {
            needsRotationCheck = true;
        };

        TouchKit.addGestureRecognizer(rotationRecognizer);
    }

    private void ConfigurePinch()
    {
        pinchRecognizer = new TKPinchRecognizer();

        pinchRecognizer.gestureRecognizedEvent += (TKPinchRecognizer obj) =>
        {
            if(needValidityCheck)
            {
                needValidityCheck = false;

                if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, pinchRecognizer.touchLocation(), uiCamera))
                {
                    pinchValid = true;
                }
                else
                {
                    pinchValid = false;
                }
            }
            else
            {
                if(pinchValid == false)
                {
                    return;
                }

                SetNewPosition(pinchRecognizer.touchLocation());

                // Scale grows by deltaScale times 2.5 on all axes, then x and y are clamped to the
                // range 0.5 to 2. For example, 1.9 with a delta of 0.1 gives 2.15, which is
                // clamped to 2.
                transform.localScale += Vector3.one * pinchRecognizer.deltaScale * PINCH_SCALAR;
                transform.localScale = new Vector3(Mathf.Clamp(transform.localScale.x, 0.5f, 2), Mathf.Clamp(transform.localScale.y, 0.5f, 2), transform.localScale.z);
            }
        };


        pinchRecognizer.gestureCompleteEvent += (TKPinchRecognizer obj) =>
        {
            needValidityCheck = true;
        };

        TouchKit.addGestureRecognizer(pinchRecognizer);
    }

    // LIFE CYCLE //

    void Start()
    {
        ConfigureRotation();
        ConfigurePinch();
    }

    void OnDestroy()
    {
        TouchKit.removeGestureRecognizer(pinchRecognizer);
        TouchKit.removeGestureRecognizer(rotationRecognizer);
    }

    private void Update()
	{
		// Every sticker runs this check on release of the primary mouse button. Only stickers with
		// collider set are deleted.
		if (Input.GetMouseButtonUp(0))
		{
			CheckForTrashDrop();

			if (collider != null)
			{
				//DELETE STICKER
                EditPhotoPanel.UndoManager.DeleteSticker(this);
				collider = null;
			    EditPhotoPanel.RemoveUsedSticker(this);
			}
         } 

	}

	/// <summary>
	/// Remembers any overlapping collider that is not another sticker, such as the trash area, so
	/// that releasing over it deletes this sticker.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D other)
	{
        if(other.gameObject.GetComponent<StickerDraggableItem>() == null)
        {
            collider = other;
        }
	}

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.GetComponent<StickerDraggableItem>() == null)
        {
            collider = null;
        }
    }
}
