/*
 * Runs the Halloween story moment: it resets candy, shows the splash panel, plays Jude's dialogue
 * once the splash is hidden, and completes after a short real-time delay. On completion it
 * unsubscribes, marks the moment done in its anytime group and shows the event deal for
 * KittyManager's Nosfurratu.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentHalloween.asset", menuName = "KittyKeeper/StoryMoments/MomentHalloween")]
public class StoryMomentHalloween : StoryMoment
{
	[Header("Halloween")]
	public DialogueComponent[] dialogueComponents;

	/// <summary>
	/// These panel references are fetched from PanelManager on every access, not cached.
	/// </summary>
	private DialoguePanel DialoguePanel
	{
		get { return PanelManager.Instance.GetPanel<DialoguePanel>(); }
	}

	private SplashPanel SplashPanel 
	{ 
		get { return PanelManager.Instance.GetPanel<SplashPanel>(); } 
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

		if (CandyManager.Instance != null)
		{
			CandyManager.Instance.ResetCandyAmount();
		}

		SplashPanel.Show();

		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelHidden += OnPanelHidden;
	}

	private void OnPanelHidden(Panel panel)
	{
		if(panel is SplashPanel)
		{
			Introduction();
		}
	} 

	public void Introduction ()
	{
		DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents,
		() =>
		{
			// The delay runs on HouseController because this ScriptableObject asset cannot start
			// coroutines itself.
			HouseController.Instance.StartCoroutine(TriggerCompleteAfterDelay(0.1f));
		});
	}
	
	private IEnumerator TriggerCompleteAfterDelay(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		TriggerComplete();
	}

	public override void TriggerMoment ()
	{
		base.TriggerMoment();
	}

	protected override void TriggerComplete()
	{
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		
		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		
		base.TriggerComplete();
		
		// The deal is shown after base completion, once the moment has finished.
		HouseController.Instance.ShowEventDeal(KittyManager.Instance.Nosfurratu);
	}
	public override void SetReminder () 
	{

	}
}
