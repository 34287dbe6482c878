/*
 * A UI story moment that plays an introduction dialogue and completes itself when the dialogue
 * finishes.
 */
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentAdditionalSlots", fileName = "New StoryMomentAdditionalSlots.asset")]
public class StoryMomentAdditionalSlots : StoryMoment
{
    [Header("Additional slots")]
    public DialogueComponent[] dialogueIntroduction;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool prepared = false)
    {
        // The parameter shares the field's name, so `this.prepared` is needed to read the field;
        // the parameter's value is not used.
        if (this.prepared)
            return;

        base.PrepareMoment(false);

        // The final `false` argument is passed to `ShowDialogue` as given; the completion callback
        // is what ends the moment.
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueIntroduction, () =>
        {
            TriggerComplete();
        }, false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
    }
}
