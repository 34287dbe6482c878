/*
 * Pans, zooms and recentres a UI content rect inside its parent panel using TouchKit gestures.
 * Gesture handlers do not move the content themselves. Each one refreshes the pan bounds with
 * SetConstraints, clamps a new targetPosition with ClampedTargetPos, and Update then eases
 * localPosition toward that target. Pinch changes localScale at once, which is why bounds are
 * recomputed before every clamp. LockGestures makes every handler return early, and OnEnable
 * clears it.
 */
using UnityEngine;

public class MapViewTouch : MonoBehaviour
{
    TKPanRecognizer panRecognizer;
    TKPinchRecognizer pinchRecognizer;
    TKTapRecognizer tapRecognizer;
    RectTransform panelRect, contentRect;

    float currentScale;
    float maxX, minX, maxY, minY;
    const float panSpeed = 15f;
    const float panLerpSpeed = 10f;

    private Vector3 targetPosition;
    private bool lockGestures;

    public bool LockGestures
    {
        get { return lockGestures; }
        set { lockGestures = value; }
    }

    /// <summary>
    /// Only tap is set up here; pan and zoom stay off unless ConfigurePan or ConfigureZoom is
    /// called.
    /// </summary>
    void Start()
    {
        targetPosition = Vector3.zero;
        panelRect = transform.parent.GetComponent<RectTransform>();
        contentRect = GetComponent<RectTransform>();
        currentScale = contentRect.localScale.x;

        ConfigureTap();
        SetConstraints();
    }

    void Update()
    {
        // Each frame covers panLerpSpeed * deltaTime of the remaining gap, about a sixth at 60
        // fps, so motion slows as it nears the target.
        contentRect.localPosition = Vector3.Lerp(contentRect.localPosition, targetPosition, panLerpSpeed * Time.deltaTime);
    }

    private void ConfigurePan()
    {
        panRecognizer = new TKPanRecognizer(0.5f);
        // Only single-finger drags pan.
        panRecognizer.maximumNumberOfTouches = 1;
        panRecognizer.gestureRecognizedEvent += (r) =>
        {
            if (lockGestures)
            {
                return;
            }
            SetConstraints();

            // The drag is added to the current position, not the pending target. For example, a
            // delta of 2 at scale 2 moves 2 * 15 / 2 = 15 units, so drags move less when zoomed
            // in.
            float x = contentRect.localPosition.x + (panRecognizer.deltaTranslation.x * panSpeed / currentScale);

            float y = contentRect.localPosition.y + (panRecognizer.deltaTranslation.y * panSpeed / currentScale);

            targetPosition = ClampedTargetPos(new Vector3(x, y));
        };

        TouchKit.addGestureRecognizer(panRecognizer);
    }

    private void ConfigureZoom()
    {
        pinchRecognizer = new TKPinchRecognizer();
        pinchRecognizer.minimumScaleDistanceToRecognize = 0.5f;
        pinchRecognizer.gestureRecognizedEvent += (r) =>
        {
            if (lockGestures)
            {
                return;
            }
            // The new scale grows by deltaScale as a fraction of the current one, so 1 with a
            // deltaScale of 0.1 gives 1.1, held within the map's zoom limits.
            float scale = Mathf.Clamp(currentScale + currentScale * pinchRecognizer.deltaScale, PlayerDataManager.Instance.Map.MinZoomScale, PlayerDataManager.Instance.Map.MaxZoomScale);
            contentRect.localScale = new Vector2(scale, scale);
            // Bounds depend on the new scale, so they are refreshed before the existing target is
            // re-clamped.
            SetConstraints();
            targetPosition = ClampedTargetPos(targetPosition);

        };

        TouchKit.addGestureRecognizer(pinchRecognizer);
    }

    private void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += (r) =>
        {
            if (lockGestures)
            {
                return;
            }
            SetConstraints();
            // The tap's offset from the panel centre is subtracted from the target, which moves
            // the tapped point toward the centre as far as the bounds allow.
            Vector3 rectCenter = new Vector3(panelRect.rect.width / 2, panelRect.rect.height / 2);
            Vector3 touchPos = tapRecognizer.touchLocation();
            Vector3 clickDelta = touchPos - rectCenter;
            targetPosition = ClampedTargetPos(targetPosition - clickDelta);

        };
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    private void SetConstraints()
    {
        currentScale = contentRect.localScale.x;
        // Half of how far the scaled content overhangs the panel: content 2000 wide at scale 1 in
        // a 1000-wide panel allows x from -500 to 500.
        maxX = ((contentRect.rect.size.x * currentScale) - panelRect.rect.width) / 2;
        minX = -maxX;

        maxY = ((contentRect.rect.size.y * currentScale) - panelRect.rect.height) / 2;
        minY = -maxY;
    }

    private Vector2 ClampedTargetPos(Vector3 targetPos)
    {
        // The z value is dropped, so targets always lie at z 0.
        return new Vector3(Mathf.Clamp(targetPos.x, minX, maxX), Mathf.Clamp(targetPos.y, minY, maxY));
    }

    private void OnDestroy()
    {
        if (tapRecognizer != null)
        {
            TouchKit.removeGestureRecognizer(tapRecognizer);
            tapRecognizer = null;
        }
    }

    private void OnEnable()
    {
        lockGestures = false;
    }

    private void OnDisable()
    {
        if (contentRect != null)
        {
            // Scale returns to 1 while targetPosition is kept; the next SetConstraints reads the
            // reset scale.
            contentRect.localScale = Vector2.one;
        }
        
    }

}
