/*
 * A UI story moment tied to the cat level-up panel. Triggering it shows a dialogue, and the moment
 * completes when a `CatLevelUpPanel` is hidden. Completion then triggers the next moment on the
 * Storage trigger.
 */
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandLevelUp", fileName = "New StoryMomentMysteryIslandLevelUp.asset")]
public class StoryMomentMysteryIslandLevelUp : StoryMoment
{
    public DialogueComponent[] dialogueComponents;

    #region Public
    private DialoguePanel DialoguePanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<DialoguePanel>();
        }
    }

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        // The subscription made here is what eventually completes the moment; removing before
        // adding avoids duplicates.
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;
    }

    /// <summary>
    /// The dialogue's callback is empty; completion comes only from the level-up panel closing.
    /// </summary>
    private void LevelUpDialogue()
    {
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[0], () =>
        {
        });
    }

    private void OnPanelHidden(Panel panel)
    {
        // Every other panel type that is hidden is ignored.
        if(panel is CatLevelUpPanel)
        {
            TriggerComplete();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        LevelUpDialogue();
    }

    protected override void TriggerComplete()
    {
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();

        // Runs after base completion so that the Storage moment starts once this one is finished.
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.Storage, true);
    }

    public override void SetReminder()
    {
    }
    #endregion
}
