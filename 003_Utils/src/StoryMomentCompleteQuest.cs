/*
 * A tutorial step that walks the player through finishing one quest from the quest popup.
 * PrepareMoment flags the looked-up quest with ForceComplete and starts a coroutine that, after
 * overlayDelay real seconds, shows the HUD overlay, unlocks the quest panel, and loops a tap hand
 * on the quest's cell. Once the details of a complete quest are shown, OnDetailsShown moves that
 * hand to the popup's action button. TriggerMoment listens for the details popup closing and
 * starts a short failsafe. TriggerComplete removes both panel subscriptions, the hands and the
 * overlay, stops any tracked coroutines, and applies the optional clean-up flags.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/StoryMomentCompleteQuest", fileName = "New Moment Complete Quest.asset")]
public class StoryMomentCompleteQuest : StoryMoment
{
    [SerializeField] private bool clearPendingOnComplete;
    [SerializeField] private bool clearActiveOnComplete;

    /// <summary>
    /// The one key used to look up the quest, to find its cell in the popup, and, when
    /// clearActiveOnComplete is set, to remove it.
    /// </summary>
    [SerializeField] private long questID;
    [SerializeField] private float overlayDelay;

    private KittyQuest targetQuest;
    private Coroutine bailRoutine;
    private Coroutine delayRoutine;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();

        // If no quest matches questID, targetQuest stays null and nothing is forced, but the
        // overlay coroutine still starts.
        var q = KittyQuestManager.Instance.Quests.GetQuest(questID);

        if (q != null)
        {
            targetQuest = q as KittyQuest;
            targetQuest.ForceComplete = true;
        }

        // The handle is kept so that TriggerComplete can stop the delayed setup if the moment ends
        // before overlayDelay has passed.
        delayRoutine = StoryMomentManager.Instance.StartCoroutine(OverlayDelay(overlayDelay));
    }

    private IEnumerator OverlayDelay(float delay)
    {
        // A delay of zero or less skips the wait, so the overlay appears on the coroutine's first
        // run. WaitForSecondsRealtime ignores timeScale.
        if (delay > 0f)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        var hud = PanelManager.Instance.GetPanel(typeof(HUDPanel)) as HUDPanel;
        hud.ShowOverlay();
        var questPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPanel.UnlockCells();
        questPanel.UnlockDetails();
        // TriggerComplete removes this handler again, so it is live only while the moment runs.
        questPanel.onDetailsShown += OnDetailsShown;
        StoryMomentManager.Instance.StartCoroutine(TapOnCell());
        delayRoutine = null;
    }

    private IEnumerator TapOnCell()
    {
        var questPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        QuestPopupCell cell = null;

        // Polls once per frame, with no timeout, until the popup has built a cell for questID.
        while (cell == null)
        {
            cell = questPanel.GetQuestCell(questID);
            if (cell != null)
            {
                break;
            }

            yield return null;
        }

        // Waits until the end of the current frame before anchoring the hand to the cell's
        // RectTransform.
        yield return new WaitForEndOfFrame();

        var hand = PawManager.Instance.PlayTapHandOnUI(cell.transform as RectTransform);
        hand.LoopDelay = 1.5f;
    }

    private void OnDetailsShown(TorvaRa.Quests.IQuest quest)
    {
        QuestPopupPanel panel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        if (panel == null)
        {
            return;
        }

        // For a quest that is not yet complete, the hand stays on the cell. For a complete one,
        // all UI hands are cleared and one is placed on the details popup's action button.
        if (quest.IsComplete)
        {
            PawManager.Instance.CleanupUIHands(true);
            
            var hand = PawManager.Instance.PlayTapHandOnUI(panel.ActiveQuestDetailsPopup.ActionButton.transform as RectTransform);
            hand.LoopDelay = 1.5f;
        }
    }

    public override void TriggerMoment()
    {
        PanelManager.Instance.GetPanel<QuestPopupPanel>().onDetailsHidden += OnDetailsClosed;
        // The failsafe waits at most two frames. With frames = 2, the loop checks and yields,
        // checks and yields again, then exits when the post-decrement reaches 0.
        bailRoutine = StoryMomentManager.Instance.StartCoroutine(BailIfNoNextQuestStarted(2));
    }

    /// <summary>
    /// Failsafe for if the next ftu moment fails to start
    /// </summary>
    private IEnumerator BailIfNoNextQuestStarted(int frames)
    {
        while (frames-- > 0)
        {
            if (KittyQuestManager.Instance.Quests.CurrentActive > 0)
            {
                break;
            }
            
            yield return null;
        }

        // If no quest has become active, the moment completes at once. Otherwise hands are cleared
        // and it completes after 3 seconds of scaled time.
        if (KittyQuestManager.Instance.Quests.CurrentActive == 0)
        {
            TriggerComplete();
        }
        else
        {
            PawManager.Instance.CleanupUIHands(true);
            yield return new WaitForSeconds(3f);
            TriggerComplete();
        }

        bailRoutine = null;
    }

    private void OnDetailsClosed(TorvaRa.Quests.IQuest quest)
    {
        // Closing the details of targetQuest itself is ignored. Closing any other quest's details
        // ends the moment.
        if (quest != targetQuest)
        {
            TriggerComplete();
        }
    }

    protected override void TriggerComplete()
    {
        var questPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPanel.UnlockDetails();
        questPanel.UnlockCells();
        // Removing both handlers here stops later popup events from reaching a finished moment.
        questPanel.onDetailsHidden -= OnDetailsClosed;
        questPanel.onDetailsShown -= OnDetailsShown;
        PawManager.Instance.CleanupUIHands(true);

        var hud = PanelManager.Instance.GetPanel(typeof(HUDPanel)) as HUDPanel;
        hud.UnlockButtons(hud.AllButtons());

        hud.ShowOverlay(false);

        // Running coroutines are stopped so that they cannot place hands or call TriggerComplete
        // after clean-up.
        if (bailRoutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(bailRoutine);
            bailRoutine = null;
        }

        if (delayRoutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(delayRoutine);
            delayRoutine = null;
        }

        if (clearPendingOnComplete)
        {
            KittyQuestManager.Instance.ClearPending();
        }

        if (clearActiveOnComplete)
        {
            // The second argument is passed as false; what it controls is not shown here.
            KittyQuestManager.Instance.Quests.RemoveQuest(questID, false);
        }

        base.TriggerComplete();
    }
    
    public override void SetReminder()
    {
        SetReminderText(TapQuestButtonReminderText);
    }
}
