/*
 * Shows a single Jude dialogue when a challenge item is found, and completes the moment when the
 * dialogue ends. Before showing it, the first ExplorationPanel among the active panels supplies
 * the kitty name that fills the "[Cat name]" keyword.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TorvaRa;

[CreateAssetMenu(fileName = "New StoryMomentFoundChallengeItem.asset", menuName = "KittyKeeper/StoryMoments/MomentFoundChallengeItem")]
public class StoryMomentFoundChallengeItem : StoryMoment
{
    [Header("Properties")]
    [SerializeField]
    private DialogueComponent dialogueComponent;
	
	public override bool IsUIMoment ()
	{
		return true;
	}
	
	public override void PrepareMoment ( bool firstMomentAfterRestart = false )
	{
		if(prepared)
			return;

		base.PrepareMoment(false);

        Introduction();
	}
	
	private void Introduction()
	{
        List<Panel> panels = PanelManager.Instance.ActivePanels;
        ExplorationPanel explorationPanel = null;
        // Stops at the first match in ActivePanels order.
        foreach (Panel panel in panels)
        {
            if (panel is ExplorationPanel)
            {
                explorationPanel = panel as ExplorationPanel;
                break;
            }
        }

        if (explorationPanel)
        {
            // The replacement is written onto the serialized dialogue component itself; with no
            // ExplorationPanel active, the keywords keep whatever value they held before.
            dialogueComponent.keywords = new Translation.KeyWordReplacement[]
            {
                new Translation.KeyWordReplacement
                {
                    key = "[Cat name]",
                    value = explorationPanel.Kitty.GeneratedOrUserDefinedName
                }
            };
        }

        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent,
        () =>
        {
            TriggerComplete();
        }, true);
    }
	
	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	protected override void TriggerComplete()
	{
		// Marks the moment done in its anytime group before the base completion runs.
		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		base.TriggerComplete();
	}

	public override void SetReminder () 
	{

	}
}
