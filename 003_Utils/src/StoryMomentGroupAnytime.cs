/*
 * Runs on demand the first incomplete moment in this group whose anytime trigger matches the given
 * one. It prepares that moment and triggers it one frame-end later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupAnyTime")]
public class StoryMomentGroupAnyTime : StoryMomentGroupBase
{
	[SerializeField]
	private List<StoryMomentGroup> storyMomentGroups;

	public List<StoryMomentGroup> StoryMomentGroups
	{
		get 
		{
			return this.storyMomentGroups;
		}
	}

	public void TriggerMoment(StoryMomentManager.AnytimeMomentTriggers trigger)
	{
		foreach (StoryMoment moment in this.storyMoments) {
			// Null entries and completed moments are skipped, and the break limits each call to a
			// single moment.
			if (moment != null && moment.AnytimeTrigger == trigger) {
				if (!GetMomentComplete(moment)) {
					StoryMomentManager.Instance.StartCoroutine (RunMoment (moment));	
					break;
				} 
			} 
		} 
	} 

	private IEnumerator RunMoment(StoryMoment moment)
	{
		// Runs on StoryMomentManager because this asset cannot host coroutines itself.
		moment.PrepareMoment ();

		yield return new WaitForEndOfFrame ();

		moment.TriggerMoment ();
	} 
} 
