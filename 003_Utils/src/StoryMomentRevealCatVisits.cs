/*
 * Reveals cat visits through a timed sequence. PrepareMoment opens the HUD drawer with an overlay
 * and a pulsing visit image, then starts WaitForUnlock. That coroutine sets the next spawn four
 * seconds ahead, unlocks cat visits, waits two real-time seconds, pauses spawning and shows
 * dialogue. When the dialogue ends, spawning resumes, kitty taps unlock and the moment triggers
 * two seconds later. Triggering undoes the HUD changes and locks cat visits again after
 * completing.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentRevealCatVisits", fileName = "New Moment Reveal Cat Visits.asset")]
public class StoryMomentRevealCatVisits : StoryMoment
{
	[SerializeField] DialogueComponent[] dialogueCatVisit;

	public override bool IsUIMoment()
	{
		return false;
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		if (prepared) return;
		base.PrepareMoment();

		StoryMomentManager.Instance.StartCoroutine(WaitForUnlock());

		HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

		hud.ShowOverlay();
		hud.SlidingDrawer.SetSlideState(SlidingDrawer.SlideState.Open);
		hud.PulseVisitImage(true);
	}

	IEnumerator WaitForUnlock()
	{
		yield return new WaitForEndOfFrame();
		// The spawn time is set once before and once after visits unlock, one frame apart, each
		// time four seconds from that point.
		KittySpawner.Instance.SetSpawnTimeExplicitly(System.DateTime.Now.AddSeconds(4));

		yield return new WaitForEndOfFrame();
		LockdownManager.Instance.LockCatVisits = false;
		KittySpawner.Instance.SetSpawnTimeExplicitly(System.DateTime.Now.AddSeconds(4));

		//Allow 2 seconds for a cat to arrive
		yield return new WaitForSecondsRealtime(2f);

		KittySpawner.Instance.PauseSpawnTimer();

		DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
		dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueCatVisit, DialogueComplete);
	}

	public void DialogueComplete()
	{
		KittySpawner.Instance.ResumeSpawnTimer();
		MasterCamera.Instance.LockKittyTap = false;

		StoryMomentManager.Instance.StartCoroutine(Trigger());
	}

	IEnumerator Trigger()
	{
		yield return new WaitForSecondsRealtime(2f);
		TriggerMoment();
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();

		HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

		hud.ShowOverlay(false);
		hud.PulseVisitImage(false);
		hud.SlidingDrawer.SetSlideState(SlidingDrawer.SlideState.Close);

		TriggerComplete();
		LockdownManager.Instance.LockCatVisits = true;
	}

	protected override void TriggerComplete()
	{
		base.TriggerComplete();
	}
}
