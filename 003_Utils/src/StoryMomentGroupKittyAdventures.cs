/*
 * Registers a story moment group asset whose three overrides just call StoryMomentGroup, so it
 * prepares, records moments and completes exactly as its base does.
 */
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group Kitty Adventures.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupKittyAdventures")]
public class StoryMomentGroupKittyAdventures : StoryMomentGroup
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
