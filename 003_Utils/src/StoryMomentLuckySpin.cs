/*
 * Walks the player through the lucky spin in three dialogue stages. First comes an introduction
 * followed by a forced reward spin, then a second dialogue followed by a forced winning spin, and
 * last a closing dialogue that opens the sliding drawer and pulses its lucky spin button. Two
 * player-prefs flags record which spins have finished, so PrepareMoment resumes at the right stage
 * after a restart. The moment completes two real-time seconds after the last dialogue.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentLuckySpin.asset", menuName = "KittyKeeper/StoryMoments/MomentLuckySpin")]
public class StoryMomentLuckySpin : StoryMoment
{
	[Header("Lucky Spin")]
	public DialogueComponent[] dialogueComponents;

	private const string PREFS_KEY_SO_CLOSE_TRY_AGAIN = "LuckySpinSoCloseTryAgain";
	private const string PREFS_KEY_HURRAY_YOU_WON = "LuckySpinHurrayYouWon";

	private SlidingDrawer SlidingDrawer
	{
		get { return PanelManager.Instance.GetPanel<HUDPanel>().SlidingDrawer; }
	}

	private LuckySpinPanel LuckySpinPanel
	{
		get { return PanelManager.Instance.GetPanel<LuckySpinPanel>(); }
	}
	private DialoguePanel DialoguePanel
	{
		get { return PanelManager.Instance.GetPanel<DialoguePanel>(); }
	}

	public override bool IsUIMoment ()
	{
		return true;
	}

	public override void PrepareMoment ( bool firstMomentAfterRestart = false )
	{
		if(prepared)
			return;

		base.PrepareMoment(false);

		// With neither flag set, it starts from the introduction; with only the first set, it
		// resumes at the second dialogue; with both set, it goes straight to the closing dialogue.
		if (!MKPlayerPrefs.GetBool(PREFS_KEY_SO_CLOSE_TRY_AGAIN, false))
		{
			Introduction();
		}
		else if (!MKPlayerPrefs.GetBool(PREFS_KEY_HURRAY_YOU_WON, false))
		{
			SoCloseTryAgain();
		}
		else
		{
			HurrayYouWon();
		}
	}

	private void Introduction()
	{
		DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0],
			() =>
			{
				LuckySpinPanel.ForcedFtuReward = true;
				LuckySpinPanel.ShowWithFtuDelegate(()=>
				{
					SoCloseTryAgain();
					// The flag is saved after the next dialogue has been started, when the spin
					// panel calls back.
					MKPlayerPrefs.SetBool(PREFS_KEY_SO_CLOSE_TRY_AGAIN, true);
				});
			});
	}

	private void SoCloseTryAgain()
	{
		DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[1],
			() =>
			{
				LuckySpinPanel.ForcedFtuRewardWin = true;
				LuckySpinPanel.ShowWithFtuDelegate(()=>
				{
					HurrayYouWon();
					MKPlayerPrefs.SetBool(PREFS_KEY_HURRAY_YOU_WON, true);
				});
			});
	}

	private void HurrayYouWon()
	{
		// dialogueComponents needs at least four entries, since indices 2 and 3 are played
		// together here.
		DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent[]{dialogueComponents[2], dialogueComponents[3]},
			() =>
			{
				LuckySpinPanel.Hide();
				SlidingDrawer.SetSlideState(SlidingDrawer.SlideState.Open);
				SlidingDrawer.LuckySpinButton.Pulsing = true;
				
				HouseController.Instance.StartCoroutine(TriggerCompleteAfterDelay(2));
			});
	}

	private IEnumerator TriggerCompleteAfterDelay(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		TriggerComplete();
	}
	
	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	protected override void TriggerComplete()
	{
		SlidingDrawer.LuckySpinButton.Pulsing = false;
		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		base.TriggerComplete();
	}

	public override void SetReminder () 
	{

	}
}
