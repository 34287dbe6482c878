/*
 * Story moment group that behaves like StoryMomentGroup, except that preparation is skipped
 * entirely while no cats are available for exploration.
 */
using System;
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group Mystery Island.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupMysteryIsland")]
public class StoryMomentGroupMysteryIsland : StoryMomentGroup
{
	protected override void PrepareGroup()
	{
		// A count below one means an empty list, and then base.PrepareGroup never runs.
		if(PlayerKitties.Instance.CatsAvailableForExploration.Count < 1)
			return;

		base.PrepareGroup ();
	} 

	public override void MomentComplete(StoryMoment moment)
	{
		base.MomentComplete (moment);
	} 

	public override void GroupComplete()
	{
		base.GroupComplete ();
	} 
}
