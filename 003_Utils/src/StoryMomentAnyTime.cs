/*
 * A story moment asset that shows a non-modal dialogue from the chosen character through the
 * DialoguePanel. When the dialogue ends, TriggerComplete marks the moment ticked, reports it to
 * the StoryMomentManager's anytime group, releases the lock-down and kills the UI tap. It does
 * this without calling base.TriggerComplete.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment AnyTime.asset", menuName = "KittyKeeper/StoryMoments/MomentAnyTime")]
public class StoryMomentAnyTime : StoryMoment
{
    [Header("Dialogue")]
    [SerializeField] private DialoguePanel.DialogueCharacters dialogueCharacter;

    [SerializeField]
    private DialogueComponent[] dialogueComponents;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        base.PrepareMoment(firstMomentAfterRestart);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        DialoguePanel dialogueBox = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        // Without a DialoguePanel nothing calls TriggerComplete, so the moment stays open.
        if (dialogueBox != null)
        {
            dialogueBox.ShowDialogue(dialogueCharacter, dialogueComponents, TriggerComplete, false);
        }
    }

    protected override void TriggerComplete()
    {
        SetTick();
        StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
        ReleaseLockDown();
        KillUITap();
    }

    /// <summary>
    /// Left empty, so this moment sets no reminder.
    /// </summary>
    public override void SetReminder()
    {
    }
}
