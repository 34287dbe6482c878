/*
 * Holds an ordered list of story moments, with completion flags stored in player prefs under keys
 * prefixed Completed_Moments_ that default to false. MomentComplete shows the HUD buttons, records
 * the moment as done and reports an analytics tutorial step. GetMomentComplete reads the flag
 * back.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

public abstract class StoryMomentGroupBase : ScriptableObject 
{
	[SerializeField]
	protected string groupId;

	[SerializeField]
	protected int versionNumber;

	[SerializeField]
	protected int forceResetIfBelowVersionNumber;

	[SerializeField]
	protected List<StoryMoment> storyMoments;

	protected const string completedMomentsPref = "Completed_Moments_";

	protected readonly ObservablePrefDictionary<ObservablePrefBool, bool> completedMoments = new ObservablePrefDictionary<ObservablePrefBool, bool>(completedMomentsPref, false);

	public string GroupId
	{
		get 
		{
			return this.groupId;
		}
	}

	public List<StoryMoment> StoryMoments
	{
		get 
		{
			return this.storyMoments;
		}
	}

	public virtual void MomentComplete(StoryMoment moment)
	{
		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowButtons();

		MKLog.Log("Moment Complete: " + moment);

		// Keyed by MomentId, so moments that share an id also share one completion flag.
		this.completedMoments [moment.MomentId].Value = true;

		// step_index is the moment's position in storyMoments, or -1 if the moment is not in this
		// group's list.
		Dictionary<string, object> eventParams = new Dictionary<string, object>()
			{ 
				{ "tutorial_name", this.groupId }, 
				{ "tutorial_version", this.versionNumber }, 
				{ "step_index", this.storyMoments.IndexOf(moment) },
				{ "step_name", moment.MomentId }, 
			};
		
		MKAnalytics.ReportKittyEvent ("tutorial_step", eventParams);
	} 

	public bool GetMomentComplete(StoryMoment moment)
	{
		return this.completedMoments [moment.MomentId];
	} 
} 
