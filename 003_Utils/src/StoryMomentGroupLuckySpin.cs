/*
 * Registers a story moment group asset whose overrides only forward to StoryMomentGroup, so
 * preparation, moment completion and group completion match the base.
 */
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group Lucky Spin.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupLuckySpin")]
public class StoryMomentGroupLuckySpin : StoryMomentGroup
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
