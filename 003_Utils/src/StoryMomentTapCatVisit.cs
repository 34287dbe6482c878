/*
 * Non-UI moment that opens the visiting panel in its first-time mode on preparation. TriggerMoment
 * completes it after half a second of real time, hosted on StoryMomentManager, and completion
 * returns the visiting panel to normal. The empty SetReminder override means this moment sets no
 * reminder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentCatVisit")]
public class StoryMomentTapCatVisit : StoryMoment
{
    private RoomManager targetRoom;
    private KittyController targetCat;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        VisitingPanel vPanel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
        vPanel.PrepareForFTU();
        vPanel.Show();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        StoryMomentManager.Instance.StartCoroutine(DelayCompleteIE());
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        VisitingPanel vPanel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
        vPanel.ReturnToNormal();
    }

    private IEnumerator DelayCompleteIE()
    {
        //give player some time to tap cat
        yield return new WaitForSecondsRealtime(0.5f);
        TriggerComplete();
    }

    public override void SetReminder()
    {
    }
}
