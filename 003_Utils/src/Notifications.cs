using TorvaRa;
using TorvaRa.Image;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Parse;

/// <summary>
/// Class to Manage our Notification System.
/// </summary>
public class Notifications : MonoBehaviour
{
    [SerializeField]
    private string gcmSenderId = string.Empty;

    /// <summary>
    /// Our singleton instance.
    /// </summary>
    public static Notifications Instance { get; private set; }

    public string DeviceToken = string.Empty;

    const string infoShownPrefsKey = "Notifications_Info_Shown";

    //variables
    private bool initialised = false;

    /// <summary>
    /// Are we initialised.
    /// </summary>
    public bool Initialised 
    { 
        get { return initialised; }
    }

    /// <summary>
    /// Are we active AND initialised.
    /// </summary>
    public bool ActiveAndInitialised
    {
        get
        {
            return Active && Initialised;
        }
    }

    private Observable<bool> infoShown;

    public Observable<bool> InfoShown
    {
        get { return infoShown; }
    }

    private string Title
    {
        get
        {
            return Translation.Get("Game/ShortTitle");
        }
    }

    private UTNotifications.Manager ut;

    private ParseInstallation parse;

    //// notifications to schedule

    [SerializeField]
    private List<Notification> dailyNotifications;

    [SerializeField]
    private Notification dayEightNotification;

    [SerializeField]
    private Notification dayThirtyNotification;

    private Observable<bool> firstPlay;

    private Observable<bool> active;

    /// <summary>
    /// Are we active
    /// </summary>
    public bool Active
    {
        get { return active; }
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // The last instance to wake wins; OnDestroy clears the reference only if it is still this
        // object.
        Instance = this;

        // Stored in player prefs, so opting in persists across launches; the default is inactive.
        active = new ObservablePrefBool("Notifications_Active", false);
        infoShown = new ObservablePrefBool(infoShownPrefsKey, false);
        

        if (active)
        {
            Initialise();
        }
    }

    /// <summary>
    /// Start is called on the frame when a script is enabled.
    /// </summary>
    private void Start()
    {
        /// always set the notifications on start since the player may have changed
        /// languages.
        if (active)
        {
            SetNotifications();
        }
    }

    /// <summary>
    /// Reschedules notifications when the app is paused.
    /// </summary>
    /// <param name="paused"></param>
    private void OnApplicationPause(bool paused)
    {
        if (paused && active)
        {
            SetNotifications();
        }
    }

    /// <summary>
    /// Reschedules notifications when the app loses focus.
    /// </summary>
    /// <param name="focus"></param>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus && active)
        {
            SetNotifications();
        }
    }

    public void ActivateNotifications()
    {
        Initialise();
        active.Value = true;
        SetNotifications();
    }

    public void DeactivateNotifications()
    {
        MKLog.Log("Notifications are deactivated");
        active.Value = false;
        CancelAllNotifications();
    }

    // call in awake
    public void Initialise()
    {
        MKLog.Log("Initialising Notifications", "green");
        if (initialised)
        {
            return;
        }

        //initialise notification manager
        ut = UTNotifications.Manager.Instance;
        // Handlers attach before Initialize so a registration ID raised during initialisation is
        // not missed; the initialised guard stops them attaching twice.
        ut.OnSendRegistrationId += OnRegistrationID;
        ut.OnNotificationClicked += OnNotificationOpen;
        // If Initialize returns false, initialised stays false and every later call retries the
        // setup, adding the handlers again.
        initialised = ut.Initialize(true, 0, false);

        MKLog.Log("Notifications are active");
    }

    private void OnDestroy()
    {
        //// clear our out singletonish object on destroy
        if (Instance == this)
        {
            Instance = null;
        }      
    }

    // exposed function to schedule a notification
    // can include userdata - an easy way to allow parse to switch on the notification payload
    // and do specialist tracking
    public void ScheduleNotification(DateTime dateTime, string text, NotificationID id, Dictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
    {
        if (!initialised)
        {
            return;
        }

        //schedule notifications with UTNotifications
        ut.ScheduleNotification(dateTime, Title, text, (int)id, userData, notificationProfile, badgeNumber);

        MKLog.Log("Scheduled notification: " + text + " for " + dateTime.ToString(), "green");
    }

    // exposed function to schedule a notification from a notification
    public void ScheduleNotification(Notification notification)
    {
        if (!initialised)
        {
            return;
        }

        if (notification == null)
        {
            MKLog.Log("Notification is null in ScheduleNotification");
            return;
        }

        // The clock time at which the app launched; notifications fire at that time of day,
        // DaysTrigger days from today.
        TimeSpan time = DateTime.Now.AddSeconds(-Time.realtimeSinceStartup).TimeOfDay;

        // For example, a launch at 18:30 with DaysTrigger 1 schedules tomorrow at 18:30.
        DateTime futureDateTime = DateTime.Today.Add(time).AddDays(notification.DaysTrigger);

        ScheduleNotification(futureDateTime, notification.Text, notification.ID);
    }   

    private void OnNotificationOpen(UTNotifications.ReceivedNotification notification)
    {
        
    }

    // based on ID cancel notification
    public void CancelNotification(NotificationID id)
    {
        if (!initialised)
        {
            return;
        }

        ut.CancelNotification((int)id);
    }

    // just cancel all notifications
    public void CancelAllNotifications()
    {
        if (!initialised)
        {
            return;
        }

        ut.CancelAllNotifications();
    }

    //cancel all old notifications and then set new ones based on user progress
    public void SetNotifications()
    {
        if (!initialised)
        {
            return;
        }

        if (!active)
        {
            return;
        }

        // Everything is cancelled and then rescheduled, so repeated calls on pause or focus loss
        // never stack duplicates.
        CancelAllNotifications();

        //let the daily notifications be the default
        if (dailyNotifications != null)
        {
            foreach (Notification notification in dailyNotifications)
            {
                ScheduleNotification(notification);
            }
        }
        else
        {
            MKLog.Log("Daily Notifications was null");
        }

        // Passing null here only logs, so these fields may be left empty in the inspector.
        ScheduleNotification(dayEightNotification);
        ScheduleNotification(dayThirtyNotification);

        // The next cat visit's reminder, at the visit timer's time, was cancelled with the rest.
        if (KittySpawner.Instance != null)
        {
            KittySpawner.Instance.SetKittyNotification();
        }
    }

    /// <summary>
    /// Called by UTNotifications when a device token has been returned by the OS.
    /// </summary>
    /// <param name="providerName">Provider name</param>
    /// <param name="registrationID">Registration Token</param>
    private void OnRegistrationID(string providerName, string registrationID)
    {
        this.DeviceToken = registrationID;
        // Needs AppsFlyerController.Instance to exist when the OS returns the token.
        AppsFlyerController.Instance.RegisterUninstallToken(DeviceToken);
    }
}
