/*
 * Blinks a badge glow during the Halloween event. Update keeps the current special event once one
 * exists. ToggleGlow flips the glow's active state each time its timer reaches the current
 * duration, then swaps between glowOffTime and glowOnTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventBadge : MonoBehaviour
{
    [SerializeField]
    private Image badgeBack;
    [SerializeField]
    private Image glow;
    [SerializeField]
    private Image badgeFront;
    [SerializeField]
    private bool canAnimate;
    [SerializeField]
    private float glowOnTime = 5f;
    [SerializeField]
    private float glowOffTime = 2.5f;
    private float glowDisplayTime;
    private float glowTime;
    private SpecialEvent specialEvent;

    private void Awake()
    {
        // The first flip comes after glowOffTime. With the defaults and the glow hidden at start,
        // it appears at 2.5 seconds, stays for 5, then hides for 2.5.
        glowDisplayTime = glowOffTime;
    }

    void Update()
    {
        if (specialEvent == null)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
        }
        // Skipped while there is still no current event; the glow blinks only during Halloween.
        if (canAnimate && specialEvent != null && specialEvent.EventCategory == SpecialEventManager.EventCategory.Halloween)
        {
            ToggleGlow();
        }
    }

    void ToggleGlow()
    {
        if (glow == null)
        {
            return;
        }

        glowTime += Time.unscaledDeltaTime;
        if (glowTime >= glowDisplayTime)
        {
            glow.gameObject.SetActive(!glow.gameObject.activeInHierarchy);
        }

        if (glowTime >= glowDisplayTime)
        {
            // Exact comparison holds because glowDisplayTime only ever takes one of the two field
            // values.
            glowDisplayTime = glowDisplayTime == glowOnTime ? glowOffTime : glowOnTime;
            glowTime = 0f;
        }
    }
}
