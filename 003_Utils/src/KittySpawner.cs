using UnityEngine;
using System;
using TorvaRa;

/// <summary>
/// Times random cat visits: a persisted spawn time, a two-second quiet window before the timer is
/// rerolled, and a pause that freezes the remaining time while the visiting panel is open.
/// </summary>
public class KittySpawner : MonoBehaviour
{
    public static KittySpawner Instance { get; private set; }

    /// <summary>
    /// Gem cost is worked out from the remaining time in hours, so 90 minutes left passes 1.5 to
    /// the cost calculation.
    /// </summary>
    public int CurrentSkipCost { get { return Utils.Currency.CalculateGemCost((float)SpawnTimeSpan().TotalSeconds / 3600); } }

    /// <summary>
    /// Counts as paused either while the visiting panel holds a frozen remaining time or while cat
    /// visits are locked down.
    /// </summary>
    public bool IsPaused { get { return timeRemainingAtPause != null || LockdownManager.Instance.LockCatVisits; } }

    /// <summary>
    /// DateTime.MinValue in this pref means no visit is scheduled yet; the next Update in GameState
    /// then picks one.
    /// </summary>
    private ObservablePrefDateTime kittySpawnTime;
    private const string kittySpawnTimePref = "KittySpawner_SpawnTime";

    private float cleanWaitTimePassed = 0;
    /// <summary>
    /// Seconds the house must stay idle, with the timer expired, before a new visit time is rolled.
    /// </summary>
    private const float cleanWaitTimeRequired = 2;

    private TimeSpan? timeRemainingAtPause = null;

    private void Awake()
    {
        // A second spawner leaves the first one as Instance and does not register the debug
        // function again.
        if (Instance != null)
            return;

        Instance = this;

        kittySpawnTime = new ObservablePrefDateTime(kittySpawnTimePref, DateTime.MinValue);

        DebugMenu.Instance.SetFunction("KittySpawner_ShortSpawn", "Force visit timer", delegate ()
        {
            // Schedules the visit one hour and ten seconds from now, so it is only just past the
            // ten-minute notification cutoff.
            ForceSpawnTime(DateTime.Now.AddHours(1).AddSeconds(10));
        });
    }

    private void Start()
    {
        VisitingPanel visitingPanel = PanelManager.Instance.GetPanel<VisitingPanel>();
        if (visitingPanel != null)
        {
            // The timer is frozen while the visiting panel is open, so the visit being shown does
            // not run down the next countdown.
            visitingPanel.onPanelShown += PauseSpawnTimer;
            visitingPanel.onPanelHidden += ResumeSpawnTimer;
        }
    }

    private void OnDestroy()
    {
        // PanelManager may already be destroyed during teardown, so the handlers are removed only
        // while it exists.
        if (PanelManager.Instance != null)
        {
            VisitingPanel visitingPanel = PanelManager.Instance.GetPanel<VisitingPanel>();
            if (visitingPanel != null)
            {
                visitingPanel.onPanelShown -= PauseSpawnTimer;
                visitingPanel.onPanelHidden -= ResumeSpawnTimer;
            }
        }
    }

    public bool IsSpawnerActive()
    {
        return (DateTime)kittySpawnTime != DateTime.MinValue;
    }

    void Update()
    {
        if (HouseController.Instance.StateMachine.IsState(typeof(GameState)))
        {
            CheckDelayedPanelEvent();
        }
    }

    void CheckDelayedPanelEvent()
    {
        // MinValue is the marker for no visit scheduled yet.
        if ((DateTime)kittySpawnTime == DateTime.MinValue)
        {
            // When there is no spawn time yet, create one unless cat visits are locked.
            if (!LockdownManager.Instance.LockCatVisits)
            {
                cleanWaitTimePassed = 0;

                ChooseRandomVisitTime();
            }
        }
        else if (!HouseController.Instance.IsCollectingPassiveRewards && DateTime.Now > kittySpawnTime && !LockdownManager.Instance.LockCatVisits &&
                 PanelManager.Instance.GetActivePanel() == null && Time.timeScale > 0 && ItemPlacement.Instance.CurrentEditMode == ItemPlacement.EditModes.None &&
                 !RoomSelectionManager.Instance.IsSelectingRoom && timeRemainingAtPause == null)
        {
            // A story moment is active while this pref holds a non-empty group name; visits wait
            // until it clears.
            if (!MKPlayerPrefs.HasKey("Story_Moment_Current_AnyTime_Group") || string.IsNullOrEmpty(MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty)))
            {
                if (cleanWaitTimePassed >= cleanWaitTimeRequired)
                {
                    // Once the idle window is over, the next visit time is chosen and the due visit is shown,
                    // which freezes that new time while the panel is open.
                    ChooseRandomVisitTime();
                    PanelManager.Instance.ShowPanel(typeof(VisitingPanel), false);

                    cleanWaitTimePassed = 0;
                }
                else
                {
                    // Accumulates only over frames in which every idle condition holds, because
                    // any other branch resets it to zero.
                    cleanWaitTimePassed += Time.deltaTime;
                }
            }
            else
            {
                // Don't count clean time while a story moment is being displayed
                cleanWaitTimePassed = 0;
            }
        }
        else
        {
            // Don't count clean time if there is nothing to show
            cleanWaitTimePassed = 0;
        }
    }

    public void ForceCatVisit()
    {
        // The new time is chosen first, so showing the visiting panel freezes it and not the old
        // one.
        ChooseRandomVisitTime();
        PanelManager.Instance.ShowPanel(typeof(VisitingPanel), false);
    }

    void ChooseRandomVisitTime()
    {
        float waitTime = 0f;

        // Players with fewer than seven cats in their collection get the short wait, so early
        // visits come quickly.
        if (PlayerKitties.Instance.CatCollection.Count < 7)
        {
            waitTime = PlayerDataManager.Instance.KittySpawner.WaitTimeShort;
        }
        else
        {
            waitTime = UnityEngine.Random.Range(PlayerDataManager.Instance.KittySpawner.WaitTimeMin, PlayerDataManager.Instance.KittySpawner.WaitTimeMax);
        }

        // The wait values are in minutes.
        kittySpawnTime.Value = DateTime.Now.AddMinutes(waitTime);
    }

    public void SetSpawnTimeExplicitly(DateTime time)
    {
        kittySpawnTime.Value = time;
    }

    public void SetKittyNotification()
    {
        if (Notifications.Instance.Active && IsSpawnerActive() == true)
        {
            // Check to see time difference, don't schedule the notification if it is less than 10 minutes out
            if (((DateTime)kittySpawnTime - DateTime.Now).TotalMinutes > 10)
            {
                Notifications.Instance.CancelNotification(NotificationID.KittyVisiting);
                Notifications.Instance.ScheduleNotification((DateTime)kittySpawnTime, Translation.Get("Notifications/{0}/Text", NotificationID.KittyVisiting.ToString()), NotificationID.KittyVisiting, null, null, -1);
            }
            else
            {
                MKLog.Log("Not Scheduling kitty visit notification. Notification would be set for less than 10 minutes from now.", "red");
            }
        }
    }

    // returns string representation of our current time until spawning a kitty
    public string SpawnTimeRemaining()
    {
        if (LockdownManager.Instance.LockCatVisits)
            return Translation.Get("Panels/Common/Term/Paused");

        TimeSpan addTime = kittySpawnTime.Value.Subtract(DateTime.Now);

        // After the visit time has passed, the display shows zero instead of a negative time.
        if (addTime.TotalSeconds <= 0)
            return ("0:00:00");

        // Hours are not wrapped at 24, so 26.5 hours shows as 26:30:00.
        return string.Format("{0:D1}:{1:D2}:{2:D2}", (int)addTime.TotalHours, addTime.Minutes, addTime.Seconds);
    }

    // Gets time remaining to kitty visit
    public TimeSpan SpawnTimeSpan()
    {
        // While paused, the frozen value is returned so the countdown does not move.
        if (timeRemainingAtPause != null)
            return timeRemainingAtPause.Value;

        return kittySpawnTime.Value.Subtract(DateTime.Now);
    }

    // Iterates the renovated rooms working our way from top to bottom to find
    // the first room that has space, or null if there isn't room.
    public RoomManager FindNextRoomWithAvailableSpace()
    {
        foreach (RoomManager room in HouseController.Instance.RoomsRenovated)
        {
            // The first renovated room that is not full wins, so the order of RoomsRenovated
            // decides the placement.
            if (room.IsFullRoom == false)
            {
                return room;
            }
        }

        return null;
    }

    // instantiate a kitty randomly in the most recently opened room (or
    // another one if that room is full)
    public void AddCat(bool pulseAlert = false, bool isVisiting = false)
    {
        // Can happen if the user eats nip, then exits the game hurridly
        if (HouseController.Instance.LastVisitedRoom == null)
            HouseController.Instance.CurrentRoom = HouseController.Instance.DefaultRoom;

        // The room is looked up by the number of the last visited room.
        RoomManager currentRoom = HouseController.Instance.GetRoom(HouseController.Instance.LastVisitedRoom.RoomNumber);

        if (isVisiting == false && currentRoom.IsFullRoom)
        {
            // When visiting you can bring kitties into packed rooms
            currentRoom = FindNextRoomWithAvailableSpace();
            if (currentRoom == null)
            {
                // No rooms with vacancy found and we are not allowed to add to a full room
                return;
            }
        }

        Array genderValues = Enum.GetValues(typeof(KittyController.Gender));
        KittyController.Gender randomGender  = (KittyController.Gender)genderValues.GetValue(UnityEngine.Random.Range(0, genderValues.Length));

        CustomKittyAttributes attributes = KittyGenerator.Instance.GenerateNewKittyAttributes(randomGender, currentRoom.RoomNumber, true);

        // Every cat added here is marked as visiting in its attributes; the controller flag below
        // follows the argument instead.
        attributes.SetVisiting(true);

        attributes.roomNumber = currentRoom.RoomNumber;

        // The cats are saved before the kitty object is loaded.
        PlayerKitties.Instance.SaveCats(false);

        GameObject newKitty = KittyGenerator.Instance.LoadKitty(attributes, false);

        HouseController.Instance.AddCat(newKitty, currentRoom, null);

        KittyController controller = newKitty.GetComponent<KittyController>();
        if (controller != null)
        {
            controller.ShowAlert(pulseAlert);

            controller.IsVisiting = isVisiting;

            if (isVisiting)
            {
                // Don't start with a sleeping kitty
                controller.DelayIdleSleep();
            }
        }

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement)
        {
            // Runs on the camera so the coroutine does not depend on this component.
            MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
        }

        MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);
    }

    System.Collections.IEnumerator SetCamNode(GameObject newKitty)
    {
        // Waits one frame so the new kitty is fully set up before the camera targets it.
        yield return new WaitForEndOfFrame();

        // Now show the kitty object and focus the camera on it
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false);

        MasterCamera.Instance.LockCamera = true;

        // Lock the HUD (until the systems below it is initiated and finished)
        HUDPanel huPanel = PanelManager.Instance.GetPanel<HUDPanel>();
        huPanel.LockButtons(huPanel.AllButtons());

        // The profile panel is asked to unlock visits on hide only if they are not locked already,
        // so an existing lockdown is kept.
        if (LockdownManager.Instance.LockCatVisits == false)
        {
            // Queue unlock on profile panel, or it will be unlocked to late
            PanelManager.Instance.GetPanel<ProfilePanel>().UnlockCatVisitsOnHide();
        }

        // Blocks further visits until the new cat has been handled.
        LockdownManager.Instance.LockCatVisits = true;

        QuestPopupPanel questPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPanel.HideDetails(true);
        questPanel.LockCells();
    }

    public void PauseSpawnTimer()
    {
        // Pausing again overwrites the frozen value with SpawnTimeSpan, which returns the frozen
        // value, so a second pause changes nothing.
        timeRemainingAtPause = SpawnTimeSpan();
    }

    public void ResumeSpawnTimer()
    {
        if (timeRemainingAtPause != null)
        {
            // Rebuilds the absolute spawn time from the frozen remainder, so time spent paused is
            // not counted.
            kittySpawnTime.Value = DateTime.Now.Add(timeRemainingAtPause.Value);
            timeRemainingAtPause = null;
        }
    }

    public void ForceSpawnTime(DateTime time)
    {
        kittySpawnTime.Value = time;
    }

    /// <summary>
    /// Undoes the camera, HUD and quest locks set up in SetCamNode; the arguments are not used.
    /// </summary>
    public void LiftVisitingKittyUILocks(CustomKittyAttributes cat, bool addedToHouseOrCollection)
    {
        MasterCamera.Instance.LockCamera = false;

        HUDPanel huPanel = PanelManager.Instance.GetPanel<HUDPanel>();
        huPanel.UnlockButtons(huPanel.AllButtons());

        QuestPopupPanel questPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPanel.UnlockCells();
    }
}
