/*
 * Runs one group of story moments in list order, tracking each moment's completion flag and a
 * stored last-run version for the group. ContinueGroup loads that version and, when the group's
 * version number is higher, either wipes all saved data or fills in skipped completions before
 * triggering the next Instant moment. The current moment is the first incomplete one; once none
 * are left, the manager is told the group is complete. MomentComplete marks a moment done, reports
 * analytics and starts coroutines that lock input and trigger the next Instant moment after half a
 * second.
 */
using System;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

public abstract class StoryMomentGroup : StoryMomentGroupBase
{

    /// <summary>
    /// Stored under the prefix plus groupId; -99 means the group has never run.
    /// </summary>
    private ObservablePrefInt lastRunGroupVersion;
    private const string lastRunGroupVersionPref = "Story_Moment_Group_Version_";

    [SerializeField]
    private StoryMomentManager.MomentGroupTriggers trigger;
    public StoryMomentManager.MomentGroupTriggers Trigger { get { return trigger; } }

    private bool prepared;

    public bool IsAnyTimeMoment = false;

    public void ContinueGroup(bool firstMomentAfterRestart = false)
    {
        MKLog.Log("Continue Moment Group: " + groupId);

        lastRunGroupVersion = new ObservablePrefInt(lastRunGroupVersionPref + groupId, -99);

        // A first run also takes this path, since -99 is lower than any real version number.
        if (versionNumber > lastRunGroupVersion)
        {
            PrepareVersionUpgrade();
        }

        PrepareGroup();

        TriggerMoment(StoryMomentManager.MomentTriggers.Instant, firstMomentAfterRestart);
    }

    private void PrepareVersionUpgrade()
    {
        MKLog.Log("Current story moment group is upgrading to version : " + versionNumber);

        // Wipes all prefs only when an earlier version was stored, it is below the minimum and the
        // group is unfinished; the new version is saved again after the wipe before the reset
        // scene loads.
        if (lastRunGroupVersion != -99 && (int) lastRunGroupVersion < forceResetIfBelowVersionNumber && !StoryMomentManager.Instance.IsGroupComplete(this))
        {
            MKLog.Log("DELETING ALL DATA. VERSION BELOW MIN VERSION NUMBER", "purple");
            MKPlayerPrefs.ClearPrefs();
            lastRunGroupVersion.Value = versionNumber;
            MKPlayerPrefs.Save(true);
            UnityEngine.SceneManagement.SceneManager.LoadScene("DeleteDataScene");

        } else {
            bool behindMomentFound = false;

            // Walks backward from the last moment, and once a completed one is found, marks every
            // earlier moment complete; for moments A, B, C, D with only C complete, A and B become
            // complete and D is untouched.
            for (int i = storyMoments.Count - 1; i >= 0; i--) {
                if (behindMomentFound) {
                    completedMoments[storyMoments[i].MomentId].Value = true;
                } else {
                    if (GetMomentComplete(storyMoments[i])) {
                        behindMomentFound = true;
                    }
                }
            }

            lastRunGroupVersion.Value = versionNumber;
        }
    }

    /// <summary>
    /// Runs its body only on the first call for this instance.
    /// </summary>
    protected virtual void PrepareGroup()
    {
        if (prepared)
        {
            return;
        }

        prepared = true;
    }

    public virtual void GroupComplete()
    {
        Dictionary<string, object> analyticsParameters = new Dictionary<string, object>
        {
            { "tutorial_name", groupId },
            { "tutorial_version", versionNumber }
        };
        MKAnalytics.ReportKittyEvent("tutorial_complete", analyticsParameters);
    }

    /// <summary>
    /// Returns the first moment not yet complete; when all are complete, each call reports the
    /// group complete to the manager and returns null.
    /// </summary>
    public StoryMoment GetCurrentMoment()
    {
        for (int i = 0; i < storyMoments.Count; i++)
        {
            if (!GetMomentComplete(storyMoments[i]))
            {
                return storyMoments[i];
            }
        }

        StoryMomentManager.Instance.GroupComplete(this, IsAnyTimeMoment);
        MKLog.Log("Completed Moment Group: " + groupId);
        return null;
    }

    public void TriggerMoment(StoryMomentManager.MomentTriggers trigger, bool firstMomentAfterRestart = false)
    {
        // this one could be null if we run out of tutorial moments during a tutorial run
        StoryMoment moment = GetCurrentMoment();

        if (moment != null)
        {
            // Prepared even when the trigger does not match, so the moment is ready before its own
            // trigger arrives.
            moment.PrepareMoment(firstMomentAfterRestart);
        }
        
        if (moment != null && moment.MomentTrigger == trigger)
        {
            // HUD buttons are hidden only for UI moments while no item is being placed.
            if(moment != null && moment.IsUIMoment() && ItemPlacement.Instance.CurrentEditMode == ItemPlacement.EditModes.None)
            {
                PanelManager.Instance.GetPanel<HUDPanel>().HideButtons(false);
            }

            moment.TriggerMoment();

            // The start event is reported each time the first moment is triggered, including after
            // a restart.
            if (MomentIsFirstMoment(moment))
            {
                Dictionary<string, object> analyticsParameters = new Dictionary<string, object>
                {
                    { "tutorial_name", groupId },
                    { "tutorial_version", versionNumber }
                };
                MKAnalytics.ReportKittyEvent("tutorial_start", analyticsParameters);
            }

        }
    }

    public override void MomentComplete(StoryMoment moment)
    {
        if (ItemPlacement.Instance.CurrentEditMode == ItemPlacement.EditModes.None)
        {
            PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons(false);
        }
        MarkMomentComplete(moment);

        //Display every 5th or latest step
        int currentStep = storyMoments.IndexOf(moment);

        Dictionary<string, object> analyticsParameters = new Dictionary<string, object>
        {
            { "tutorial_name", groupId },
            { "tutorial_version", versionNumber },
            { "step_index", currentStep },
            { "step_name", moment.MomentId }
        };

        // Reports step indexes divisible by five plus the last one; with twelve moments that is 0,
        // 5, 10 and 11.
        if((currentStep % 5 == 0) || (storyMoments.Count-1 == currentStep))
        {
            MKAnalytics.ReportKittyEvent("tutorial_step", analyticsParameters);
        }

        // Stops coroutines from the previous completion so that completions close together
        // schedule only one auto-trigger and one input lock.
        if (autoTriggerIE != null)
        {
            StoryMomentManager.Instance.StopCoroutine(autoTriggerIE);
        }

        if (disableTouchIE != null)
        {
            StoryMomentManager.Instance.StopCoroutine(disableTouchIE);
        }

        // The auto-trigger uses scaled time and skips its wait when the moment asks for it, while
        // the input lock always lasts half a second of real time.
        autoTriggerIE = StoryMomentManager.Instance.StartCoroutine(AutoTriggerNextInstant(.5f, moment.SkipWaitBeforeNextState));
        disableTouchIE = StoryMomentManager.Instance.StartCoroutine(DisableTouchBetweenStatesIE());
    }

    public void MarkMomentComplete(StoryMoment moment)
    {
        MKLog.Log("Moment Complete: (" + Time.frameCount + ")" + moment.ToString());

        completedMoments[moment.MomentId].Value = true;
    }

    private Coroutine autoTriggerIE;
    private Coroutine disableTouchIE;

    private System.Collections.IEnumerator DisableTouchBetweenStatesIE()
    {
        LockdownManager.Instance.LockEventSystem(true);
        yield return new WaitForSecondsRealtime(.5f);
        LockdownManager.Instance.LockEventSystem(false);
    }

    private System.Collections.IEnumerator AutoTriggerNextInstant(float wait = 0.5f, bool instant = false)
    {
        if (!instant)
        {
            yield return new WaitForSeconds(wait);
        }
        TriggerMoment(StoryMomentManager.MomentTriggers.Instant);
    }

    /// <summary>
    /// Compares by MomentId rather than by reference.
    /// </summary>
    private bool MomentIsFirstMoment(StoryMoment moment)
    {
        if (moment != null && storyMoments.Count > 0 && moment.MomentId == storyMoments[0].MomentId)
        {
            return true;
        }

        return false;
    }

}
