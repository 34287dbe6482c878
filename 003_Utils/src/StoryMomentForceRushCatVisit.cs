/*
 * Sets up a forced cat visit that the player is taught to hurry. PrepareMoment shows the HUD
 * overlay, pulses the hurry button and puts the visiting panel into its tutorial mode.
 * WaitForUnlock then unlocks cat visits, moves the next spawn an hour ahead, sets
 * lastWatchAdHudDate an hour back and shows Jude's dialogue after two seconds. TriggerMoment
 * completes at once, and TriggerComplete undoes the HUD changes and locks cat visits again.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "New Moment Rush Visit.asset", menuName = "KittyKeeper/StoryMoments/MomentRushVisit")]
public class StoryMomentForceRushCatVisit : StoryMoment
{
    #region Extras

    [SerializeField] private DialogueComponent[] dialogueRushVisit;

    #endregion

    #region Required Functions
    public override bool IsUIMoment()
    {
        //  HACK: WORKAROUND FOR DEATH CHECK
        return false;
    }

    public override void SetReminder()
    {
        //  Avoid triggering this one since this random cat would be on screen and not the expected cat
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) //  Causes issues if we are restarting a moment as opposed to progressing past it
        {
            return;
        }

        base.PrepareMoment(false);
        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

        hudPanel.ShowOverlay(true);
        hudPanel.PulseHurryButton(true);

        VisitingPanel panel = (VisitingPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(VisitingPanel));
        panel.PrepareForFTU();

        StoryMomentManager.Instance.StartCoroutine(WaitForUnlock());
    }

    IEnumerator WaitForUnlock()
    {
        // Visits are unlocked first; the spawn time is set one frame later.
        LockdownManager.Instance.LockCatVisits = false;
        yield return new WaitForEndOfFrame();

        // Both times come from the local clock, one hour ahead and one hour behind.
        KittySpawner.Instance.SetSpawnTimeExplicitly(System.DateTime.Now.AddMinutes(60));
        DataController.Instance.lastWatchAdHudDate.Value = System.DateTime.Now.AddMinutes(-60);
        yield return new WaitForSecondsRealtime(2f);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueRushVisit, DialogueComplete, false);
    }

    /// <summary>
    /// Dialogue callback: lets the skip buttons override the tutorial lock and shows the default
    /// reminder text.
    /// </summary>
    public void DialogueComplete()
    {
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().OverrideTutorialLockOnSkipButtons = true;
        
        SetReminderText(DefaultReminderText);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        // The reminder is ticked after the base completion runs.
        SetReminderTick(true);

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

        hudPanel.ShowOverlay(false);
        hudPanel.PulseHurryButton(false);

        // Reverses the skip override set in DialogueComplete.
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().OverrideTutorialLockOnSkipButtons = false;
        LockdownManager.Instance.LockCatVisits = true;
    }

    #endregion
}
