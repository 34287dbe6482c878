/*
 * Story moment with no content of its own. Triggering it ticks the reminder when default reminder
 * text exists, then completes immediately.
 */
using UnityEngine;

[CreateAssetMenu(fileName="New Moment Complete On Trigger.asset", menuName="KittyKeeper/StoryMoments/MomentCompleteOnTrigger")]
public class StoryMomentCompleteOnTrigger : StoryMoment
{
	public override bool IsUIMoment()
	{
		return false;
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		// Returns early on repeat calls so the base preparation runs once.
		if (this.prepared)
		{
			return;
		}
		base.PrepareMoment(false);
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();
		if (!string.IsNullOrEmpty(this.DefaultReminderText))
		{
			this.SetReminderTick(true);
		}
		this.TriggerComplete();
	}

	protected override void TriggerComplete()
	{
		base.TriggerComplete();
	}
}
