/*
 * Hooks a dialogue into the card reveal panel. PrepareMoment hands the panel a callback that plays
 * one dialogue, and the end of that dialogue completes the moment, which returns the panel to
 * normal. No events are subscribed, so completion only has to undo the panel configuration.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandCardRewards.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandCardRewards")]
public class StoryMomentMysteryIslandCardRewards : StoryMoment
{
    #region Exposed

    [Header("Details")]
    public DialogueComponent[] dialogueComponents;

    #endregion

    #region Getters

    DialoguePanel DialoguePanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<DialoguePanel>();
        }
    }

    CardRevealPanel CardRevealPanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<CardRevealPanel>();
        }
    }

    #endregion

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();
        
        // CardRevealPanel decides when to invoke this callback; the moment does nothing else until
        // then.
        CardRevealPanel.ConfigureForFTU(() =>
        {
            CardRevealDialogue();
        });
    }

    void CardRevealDialogue()
    {
        DialoguePanel.ShowDialogue(
            DialoguePanel.DialogueCharacters.FiskLofoten,
            dialogueComponents[0],
            delegate
            {
                TriggerComplete();
            });
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Restores the panel set up by ConfigureForFTU before reporting completion.
        CardRevealPanel.ReturnToNormal();
        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();
    }

    public override void SetReminder() { }
}
