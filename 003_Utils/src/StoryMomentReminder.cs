/*
 * Drives the reminder banner: its text, its tick mark, and an Animator with Enter, Exit and
 * IdleOff triggers. SetReminderText takes one of three paths. Empty text hides the banner and
 * clears the quest popup's reminder flag; new text while showing plays a swap animation; anything
 * else sets the text at once and may show it. Showing tracks whether the banner is meant to be on
 * screen and is read by the story moments.
 */
using TMPro;
using UnityEngine;

public class StoryMomentReminder : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI reminderText;
    [SerializeField] private GameObject tick;
    [SerializeField] private Animator animator;

    private bool showing = false;

    private string currentText = string.Empty;

    private Coroutine swapRoutine;
    public bool Showing 
    { 
        get
        {
            return showing;
        }
        set
        {
            TorvaRa.MKLog.Log("StoryMomentReminder::Showing = " + value, "cyan");
            showing = value;
        }
    }

    public void SetReminderText(string text, bool showNow = true)
    {
        // Cancels pending animation steps and any swap before a path is chosen.
        StopAllCoroutines();
        if (swapRoutine != null)
        {
            HouseController.Instance.StopCoroutine(swapRoutine);
            swapRoutine = null;
        }
        ResetAllTriggers();

        if (string.IsNullOrEmpty(text))
        {
            // Exit plays only if text was on screen; otherwise IdleOff is set.
            if (!string.IsNullOrEmpty(currentText))
                animator.SetTrigger("Exit");
            else
                animator.SetTrigger("IdleOff");

            currentText = string.Empty;

            Showing = false;

            QuestPopupPanel panel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();

            if (panel != null)
            {
                panel.ClearReminderFlag();
            }
        }
        else if (Showing && text != currentText)
        {
            // Runs on HouseController, so a swap already started is stopped through its handle
            // rather than StopAllCoroutines here.
            swapRoutine = HouseController.Instance.StartCoroutine(SwapText(text));
        }
        else
        {
            // Reached when the banner is hidden or the text is unchanged. The tick is cleared, and
            // with showNow, Show replays Enter; for example, the same text while showing resets
            // the tick and enters again.
            reminderText.text = text;
            currentText = text;
            SetTick(false);

            if (showNow)
                Show();
        }
    }

    /// <summary>
    /// Triggers stay set until the Animator consumes them, so stale ones are cleared before a new
    /// one is set.
    /// </summary>
    void ResetAllTriggers()
    {
        animator.ResetTrigger("Exit");
        animator.ResetTrigger("Enter");
        animator.ResetTrigger("IdleOff");
    }

    public void SetTick(bool ticked)
    {
        tick.SetActive(ticked);
    }

    /// <summary>
    /// Waits 0.3 seconds of scaled time for the Exit animation, then swaps the text and plays
    /// Enter. Showing stays false during that gap.
    /// </summary>
    System.Collections.IEnumerator SwapText(string newText)
    {
        Showing = false;

        animator.SetTrigger("Exit");
        yield return new WaitForSeconds(0.3f);

        SetTick(false);

        reminderText.text = newText;
        currentText = newText;

        animator.ResetTrigger("Exit");
        animator.SetTrigger("Enter");

        Showing = true;
    }

    public void Hide()
    {
        ResetAllTriggers();
        animator.SetTrigger("Exit");
        Showing = false;
    }

    public void Show()
    {
        StopAllCoroutines();
        ResetAllTriggers();
        animator.SetTrigger("Enter");
        Showing = true;
    }




}
