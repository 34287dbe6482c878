/*
 * Registers a story moment group asset whose overrides only forward to StoryMomentGroup, so it
 * prepares, records moments and completes exactly as its base does.
 */
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group Introduce Hats.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupIntroduceHats")]
public class StoryMomentGroupIntroduceHat : StoryMomentGroup
{
	protected override void PrepareGroup()
	{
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
