/*
 * A UI story moment that introduces candy through a Jude dialogue, starting 0.2 s after
 * preparation. Finishing the dialogue completes the moment in the anytime group.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentCandy", fileName = "New StoryMomentCandy.asset")]
public class StoryMomentCandy : StoryMoment
{
	[Header("Introduce candy")]
	public DialogueComponent[] dialogueComponents;

	#region Public
	DialoguePanel DialoguePanel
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

		// This asset is not a MonoBehaviour, so the delay coroutine is hosted on
		// `HouseController`.
		HouseController.Instance.StartCoroutine(ShowCandyIntroduction(0.2f));
	}

	IEnumerator ShowCandyIntroduction(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);

		DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents, () =>
		{
			TriggerComplete();
		});
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	/// <summary>
	/// Reports to the anytime group before the base completion runs.
	/// </summary>
	protected override void TriggerComplete()
	{
		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		base.TriggerComplete();
	}
	#endregion
}
