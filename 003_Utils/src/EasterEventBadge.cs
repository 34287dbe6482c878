/*
 * Wiggles a bunny badge's nose during the Easter event. Update counts unscaled time and looks up
 * the current special event until one exists, then keeps it. AnimateNose plays one punch rotation
 * and, when it ends, re-enables animation and restarts the ten-second count.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EasterEventBadge : MonoBehaviour
{
    [SerializeField]
    private Image head;
    [SerializeField]
    private Image ears;
    [SerializeField]
    private Image nose;
    [SerializeField]
    private bool canAnimate;
    private float timer;
    private SpecialEvent specialEvent;

	void Update ()
    {
        timer += Time.unscaledDeltaTime;
        if(specialEvent == null)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
        }

        // Does nothing while there is still no current event. The nose wiggles at most every 10
        // seconds and only during Easter.
        if (canAnimate && timer >= 10f && specialEvent != null && specialEvent.EventCategory == SpecialEventManager.EventCategory.Easter)
        {
            AnimateNose();
        }
    }

    void AnimateNose()
    {
        if(nose == null)
        {
            return;
        }

        // Blocks new wiggles while this tween runs, since Update keeps calling this every frame
        // once the timer passes ten seconds.
        canAnimate = false;
        nose.transform.DOPunchRotation(new Vector3(2f, 0f, 4f),
            0.5f, 10, 1f).SetUpdate(true).OnComplete(() => 
        {
            canAnimate = true;
            timer = 0f;
            return;
        });
    }
}
