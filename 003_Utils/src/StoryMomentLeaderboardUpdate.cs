/*
 * A story moment with no steps of its own: preparing it only runs the base preparation, and
 * completing it marks it done in its anytime group before the base completion.
 */
using UnityEngine;
using DG.Tweening;
using TorvaRa;

[CreateAssetMenu(fileName = "New StoryMomentLeaderboardUpdate.asset", menuName = "KittyKeeper/StoryMoments/MomentLeaderboardUpdate")]
public class StoryMomentLeaderboardUpdate : StoryMoment
{
    [SerializeField]
    [Header("Properties")]
    private DialogueComponent[] dialogueComponents;
	
	public override bool IsUIMoment ()
	{
		// Reported as a non-UI moment, since it opens no panels or dialogue here.
		return false;
	}
	
	public override void PrepareMoment ( bool firstMomentAfterRestart = false )
	{
		if(prepared)
			return;
			
		base.PrepareMoment(false);
	}
	
	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	protected override void TriggerComplete()
	{
		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		base.TriggerComplete();
	}

	public override void SetReminder () 
	{ 
	
	}
}
