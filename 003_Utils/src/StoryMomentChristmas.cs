/*
 * A Christmas UI story moment. It resets the candy count, shows the splash panel, and waits for
 * that panel to hide before playing the dialogue. Completion follows 0.1 s after the dialogue,
 * grants the introduction candy amount, unsubscribes, reports to the anytime group and opens the
 * event deal for SantaPaws. The panel-hidden handler is what links the splash panel to the
 * dialogue.
 */
using TorvaRa;
using System.Collections;
using UnityEngine;
using MKClassLibrary;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentChristmas", fileName = "New StoryMomentChristmas.asset")]
public class StoryMomentChristmas : StoryMoment
{
	[Header("Christmas")]
	public DialogueComponent[] dialogueComponents;

	#region Public
	DialoguePanel DialoguePanel
	{
		get
		{
			return PanelManager.Instance.GetPanel<DialoguePanel>();
		}
	}

	SplashPanel SplashPanel
	{
		get
		{
			return PanelManager.Instance.GetPanel<SplashPanel>();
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

		// Clean candy collection slate
		if(CandyManager.Instance != null)
			CandyManager.Instance.ResetCandyAmount();

		// The dialogue is not shown here; it starts from `OnPanelHidden` once this splash panel
		// closes.
		SplashPanel.Show();

		// Removing before adding prevents a duplicate handler, which would start the dialogue
		// twice.
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelHidden += OnPanelHidden;
	}

	/// <summary>
	/// Only the splash panel closing starts the introduction; other hidden panels are ignored.
	/// </summary>
	void OnPanelHidden(Panel panel)
	{
		if (panel is SplashPanel)
		{
			Introduction();
		}
	}

	public void Introduction()
	{
		DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents, () =>
		{
			HouseController.Instance.StartCoroutine(TriggerCompleteAfterDelay(0.1f));
		});
	}

	IEnumerator TriggerCompleteAfterDelay(float delay)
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
		// The intro amount is added on top of the count that `PrepareMoment` reset.
		CandyManager.Instance.CandyAmount.Value += PlayerDataManager.Instance.Candy.IntroductionAmount;

		PanelManager.Instance.onPanelHidden -= OnPanelHidden;

		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		base.TriggerComplete();

		// Runs after base completion, so the deal appears once the moment is finished.
		HouseController.Instance.ShowEventDeal(KittyManager.Instance.SantaPaws);
	}

	public override void SetReminder()
	{
	}
	#endregion
}
