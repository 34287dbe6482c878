/*
 * Panel that offers to turn on notifications. Showing it saves a prefs flag marking the offer as
 * introduced and reports an analytics event. Each button reports acceptance or refusal before
 * hiding the panel, and only Ok activates notifications. Hiding it fires the
 * NotificationsPanelShown trigger on the current story group.
 */
using UnityEngine;
using UnityEngine.UI;

using TorvaRa;

public class NotificationsPanel : Panel
{
    private const string SHOWN_PREFS_KEY = "Notifications_Introduced";
    /// <summary>
    /// True as soon as every tutorial group is completed, even if the prefs flag was never written;
    /// otherwise it reads the flag that OnShow sets.
    /// </summary>
    public static bool HaveNotificationsBeenIntroduced
    {
        get
        {
            if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
                return true;

            return MKPlayerPrefs.GetBool(SHOWN_PREFS_KEY);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        MKPlayerPrefs.SetBool(SHOWN_PREFS_KEY, true);
        MKAnalytics.ReportKittyEvent("enable_notifications_offer");
    }

    protected override void OnHide()
    {
        base.OnHide();
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.NotificationsPanelShown);
    }

    public void OnLaterPressed()
    {
        MKAnalytics.ReportKittyEvent("enable_notifications_declined");
        Hide();
    }

    public void OnOkPressed()
    {
        MKAnalytics.ReportKittyEvent("enable_notifications_accepted");
        Notifications.Instance.ActivateNotifications();
        Hide();
    }
    
    public override void OnBackPressed()
    {
        //can't be back pressed
    }
}
