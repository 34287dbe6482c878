/*
 * Non-UI moment that opens the notifications offer panel on preparation and sets Notifications
 * InfoShown to true; TriggerMoment completes it straight away, while the panel fires its own
 * trigger when it hides.
 */
using UnityEngine;

using TorvaRa;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentShowNotifications")]
public class StoryMomentShowNotifications : StoryMoment
{
    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);
        ShowPanel();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    private void ShowPanel()
    {
        MKLog.Log("======= SHOW THE NOTIFICATIONS PANEL");
        Singleton<PanelManager>.Instance.ShowPanel(typeof(NotificationsPanel), false);
        Notifications.Instance.InfoShown.Value = true;
    }
}
