/*
 * Slides its RectTransform horizontally with DOTween between x = 0 on screen and an off position
 * where tabOffset units stay visible. One tween is tracked at a time. A pending opposite animation
 * is jumped to its end before a new one starts. Callbacks passed to AnimateOff run once, when the
 * slide-off ends.
 */
using DG.Tweening;
using UnityEngine;
using TorvaRa;

public class TabPanelAnimator : MonoBehaviour
{
    public delegate void AnimationCompleteDelegate();

    [SerializeField]
    private float tabOffset;

    private RectTransform rectTransform;
    private Tween tween;
    private AnimationState animState;

    public AnimationCompleteDelegate complete;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();

        // Starts hidden by sliding off with zero duration.
        AnimateOff(true);
    }

    public void AnimateOff(bool instant = false, AnimationCompleteDelegate[] complete = null)
    {
        // Finishing an In tween first makes the slide-off start from x = 0. If any other tween is
        // still playing, the call returns and its callbacks are dropped.
        if (animState == AnimationState.In)
        {
            tween.Complete();
        }

        if (tween != null && tween.IsPlaying())
        {
            return;
        }

        animState = AnimationState.Out;

        float animTime = (instant) ? (0) : (0.3f);

        if (complete != null)
        {
            foreach (AnimationCompleteDelegate action in complete)
            {
                this.complete += action;
            }
        }

        // Moves right from the current position by the width minus tabOffset: a width of 400 and a
        // tabOffset of 60 shift it 340 units, leaving 60 visible. SetUpdate(true) runs the tween
        // regardless of Time.timeScale.
        tween =
            rectTransform.DOAnchorPos(rectTransform.anchoredPosition + new Vector2(rectTransform.rect.width - tabOffset, 0), animTime)
            .SetEase(Ease.OutBack)
            .OnComplete(AnimationComplete)
            .SetUpdate(true);
    }

    public void AnimateOn(bool instant = false)
    {
        // Completing an Out tween fires AnimationComplete, so pending hide callbacks run before
        // the slide-in starts.
        if (animState == AnimationState.Out)
        {
            tween.Complete();
        }

        if (tween != null && tween.IsPlaying())
        {
            return;
        }

        animState = AnimationState.In;

        float animTime = (instant) ? (0) : (0.2f);

        // There is no OnComplete here, so animState stays In until the next AnimateOff.
        tween =
            rectTransform.DOAnchorPos(new Vector2(0, rectTransform.anchoredPosition.y), animTime)
            .SetEase(Ease.OutQuad)
            .SetUpdate(true);
    }

    /// <summary>
    /// Runs the combined callbacks once, then clears them so they can't fire again for a later
    /// animation.
    /// </summary>
    private void AnimationComplete()
    {
        animState = AnimationState.Idle;

        if (complete != null)
        {
            complete();
        }

        complete = null;
    }

    private enum AnimationState
    {
        Idle,
        In,
        Out
    }
}
