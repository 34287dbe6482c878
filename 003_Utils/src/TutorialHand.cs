/*
 * Animates a tutorial paw that grows in, shows a tap or a press-and-drag, shrinks and repeats
 * until hidden. An Anchor turns an optional transform plus an offset into a world position: the
 * primary anchor marks where a gesture starts and the secondary one where a drag ends. PlayTap and
 * PlayDrag stop any running loop and start a new coroutine, or store the request as pending while
 * the object is inactive so OnEnable can start it. The gesture loops wait in real time and their
 * tweens ignore time scale, so the paw keeps animating while the game is paused. ForceHide shrinks
 * the paw and can destroy it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using TMPro;
using System;

public class TutorialHand : MonoBehaviour
{
    private Image pawImage;
    private TextMeshProUGUI pawInfo;

    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite clickedSprite;

    private Anchor primaryAnchor;
    private Anchor secondaryAnchor;

    [SerializeField]
    private float scaleTime = 0.2F;

    /// <summary>
    /// The scale the paw grows to, set from the scale argument at the start of each cycle.
    /// </summary>
    private float baseScale = 1F;

    /// <summary>
    /// Checked at the end of each cycle, so setting it false lets the current cycle finish and then
    /// ends the coroutine.
    /// </summary>
    private bool looping = true;
    private float tapHoldTime = 0.4F;
    private float loopDelay = 1F;

    /// <summary>
    /// Holds a request made while the object is inactive, since coroutines can't start on an
    /// inactive GameObject; OnEnable consumes it.
    /// </summary>
    private bool pendingTap = false;
    private bool pendingDrag = false;
    private float pendingDelay;
    private float pendingScale;

    public bool Looping
    {
        get
        {
            return looping;
        }

        set
        {
            looping = value;
        }
    }

    public float TapHoldTime
    {
        get
        {
            return tapHoldTime;
        }

        set
        {
            tapHoldTime = value;
        }
    }

    public float LoopDelay
    {
        get
        {
            return loopDelay;
        }

        set
        {
            loopDelay = value;
        }
    }

    /// <summary>
    /// Set by the spawner after PlayTap; Start and Update read it to keep the paw turned toward the
    /// main camera.
    /// </summary>
    public bool FaceCamera { get; set; }

    #region UNITY FUNCTIONS
    private void Awake()
    {
        pawImage = GetComponentInChildren<Image>();
        // Starting at zero scale hides the paw until the first expand, and turning raycastTarget
        // off lets taps pass through to the UI the paw points at.
        pawImage.transform.localScale = Vector3.zero;
        pawImage.raycastTarget = false;
        // Passing true finds an inactive info text too, so ShowInfo can turn it on later.
        pawInfo = GetComponentInChildren<TextMeshProUGUI>(true);
    }

    private void Start()
    {
        if (FaceCamera)
        {
            LookAtCamera();
        }
    }

    private void Update()
    {
        // During a tap the paw follows its anchor every frame; during a drag the coroutine and
        // DOMove move it instead.
        if(primaryAnchor != null && secondaryAnchor == null)
        {
            transform.position = primaryAnchor.GetPosition();
        }

        if(FaceCamera)
        {
            LookAtCamera();
        }
    }

    private void OnEnable()
    {
        if(pendingTap)
        {
            pendingTap = false;
            StartCoroutine(TapIE(pendingDelay, pendingScale));
            // The stored values are reset to -1, so only the flags decide whether a request is
            // pending.
            pendingDelay = pendingScale = -1;
        }

        else if (pendingDrag)
        {
            pendingDrag = false;
            StartCoroutine(DragIE(pendingDelay, pendingScale));
            pendingDelay = pendingScale = -1;
        }
    }
    #endregion

    public void ShowInfo(bool show = true)
    {
        if (pawInfo != null)
        {
            pawInfo.gameObject.SetActive(show);
        }
    }

    #region TAP METHODS
    public void PlayTap(Vector3 worldPos, float delay = 0F, float scale = 1F)
    {
        PlayTap(null, worldPos, delay, scale);
    }    

    public void PlayTap(Transform trackingTarget, Vector3 offset, float delay = 0F, float scale = 1F)
    {
        primaryAnchor = new Anchor(trackingTarget, offset);
        secondaryAnchor = null;

        // Stops the previous loop so only one gesture runs; tweens already started keep going.
        StopAllCoroutines();

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(TapIE(delay, scale));
        }

        else
        {
            pendingTap = true;
            pendingDelay = delay;
            pendingScale = scale;
        }
    }

    private IEnumerator TapIE(float delay = 0F, float scale = 1F)
    {
        // Per cycle with defaults: a 0.2 s expand, a 0.4 s wait, 0.4 s pressed, a 0.4 s wait, then
        // the shrink runs during the 1 s loop delay, about 2.4 s in all.
        if (delay > 0)
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        do
        {
            baseScale = scale;

            // Snaps back to the start anchor at the start of each cycle.
            transform.position = primaryAnchor.GetPosition();

            PlayUnClick();
            yield return new WaitForSecondsRealtime(PlayExpand(scaleTime));

            yield return new WaitForSecondsRealtime(0.4F);

            PlayClick();
            yield return new WaitForSecondsRealtime(tapHoldTime);

            PlayUnClick();
            yield return new WaitForSecondsRealtime(0.4F);

            PlayShrink(scaleTime);

            // With loopDelay at 0 the next cycle begins as the shrink starts, and PlayExpand's
            // reset to zero cuts that shrink short.
            if (looping && loopDelay > 0)
            {
                yield return new WaitForSecondsRealtime(loopDelay);
            }
        } while (looping);
    }
    #endregion

    #region DRAG METHODS
    public void PlayDrag(Vector3 startWorldPos, Vector3 endWorldPos, float delay = 0F, float scale = 1F)
    {
        PlayDrag(null, startWorldPos, null, endWorldPos, delay, scale);
    }

    public void PlayDrag(Transform from, Vector3 fromOffset, Transform to, Vector3 toOffset, float delay = 0F, float scale = 1F)
    {
        primaryAnchor = new Anchor(from, fromOffset);
        secondaryAnchor = new Anchor(to, toOffset);

        StopAllCoroutines();

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DragIE(delay, scale));
        }

        else
        {
            pendingDrag = true;
            pendingDelay = delay;
            pendingScale = scale;
        }
    }

    private IEnumerator DragIE(float delay, float scale)
    {
        if (delay > 0)
        {
            yield return new WaitForSecondsRealtime(delay);
        }

        do
        {
            baseScale = scale;

            // Each cycle restarts from the start anchor, undoing the previous move.
            transform.position = primaryAnchor.GetPosition();

            PlayUnClick();
            yield return new WaitForSecondsRealtime(PlayExpand(scaleTime));

            yield return new WaitForSecondsRealtime(0.4F);

            PlayClick();
            // Per cycle with defaults: a 0.2 s expand, a 0.4 s wait, 0.2 s pressed before moving,
            // a 0.6 s move inside a 0.8 s wait, 0.3 s released, then the 1 s delay, about 2.9 s.
            yield return new WaitForSecondsRealtime(0.2F);

            // [NOTE] Currently doing this without path finding etc, just a quick linear move
            transform.DOMove(secondaryAnchor.GetPosition(), 0.6F).SetUpdate(true);

            // SetUpdate(true) above keeps the move on unscaled time to match these real-time
            // waits.
            yield return new WaitForSecondsRealtime(0.8F);

            PlayUnClick();
            yield return new WaitForSecondsRealtime(0.3F);

            PlayShrink(scaleTime);

            if (looping && loopDelay > 0)
            {
                yield return new WaitForSecondsRealtime(loopDelay);
            }
        } while (looping);
    }
    #endregion

    #region FORCE HIDE
    public void ForceHide(bool destroyOnHide = false)
    {
        StopAllCoroutines();

        // An inactive object can't run the shrink coroutine, so it is destroyed straight away when
        // asked, or left as it is otherwise.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ForceHideIE(destroyOnHide));
        }

        else if (destroyOnHide)
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator ForceHideIE(bool destroyOnHide)
    {
        // Kills tweens registered to these two targets without completing them, then waits a frame
        // before the shrink starts.
        DOTween.Kill(gameObject, false);
        DOTween.Kill(pawImage, false);
        yield return new WaitForEndOfFrame();

        // This wait uses scaled time, unlike the gesture loops.
        yield return new WaitForSeconds(PlayShrink(scaleTime));

        if (destroyOnHide)
        {
            Destroy(gameObject);
        }
    }
    #endregion

    private float PlayExpand(float time)
    {
        // Resetting to zero first makes every expand grow from nothing even if a shrink was cut
        // short; the returned duration lets callers wait exactly that long.
        pawImage.transform.localScale = Vector3.zero;
        pawImage.transform.DOScale(baseScale, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        if (pawInfo != null)
        {
            pawInfo.transform.localScale = Vector3.zero;
            pawInfo.transform.DOScale(baseScale, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        }
        return time;
    }

    private float PlayShrink(float time)
    {
        // Starts the tween without waiting; the returned time lets a caller wait for it.
        pawImage.transform.DOScale(0, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        if (pawInfo != null)
        {
            pawInfo.transform.DOScale(0, time).SetEase(Ease.InOutExpo).SetUpdate(true);
        }
        return time;
    }

    private void PlayClick()
    {
        pawImage.sprite = clickedSprite;
    }

    private void PlayUnClick()
    {
        pawImage.sprite = normalSprite;
    }

    private void LookAtCamera(Camera camera = null)
    {
        if(camera == null)
        {
            camera = Camera.main;
        }

        // LookRotation points forward at the camera, and the extra 180° about Y turns forward away
        // from it, the orientation a world-space UI graphic needs to be seen front-on.
        Vector3 v = camera.transform.position - transform.position;
        Quaternion lookRotation = Quaternion.LookRotation(v);
        transform.rotation = lookRotation;
        transform.Rotate(0, 180, 0);
    }

    #region INNER TYPES
    [Serializable]
    public class Anchor
    {
        [SerializeField]
        private Transform target;
        [SerializeField]
        private Vector3 position;

        public Anchor(Transform target, Vector3 position)
        {
            this.target = target;
            this.position = position;
        }

        public Vector3 GetPosition()
        {
            // With no target the stored vector is an absolute world position; with one it is an
            // offset added to the target's current position, e.g. a target at (1,0,2) with offset
            // (0,1,0) gives (1,1,2).
            if (target == null)
            {
                return position;
            }

            return target.position + position;
        }
    }
    #endregion
}
