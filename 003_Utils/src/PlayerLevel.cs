/*
 * Tracks the player's level and XP against a list of per-level data and drives the effects of
 * levelling up. AddXP raises XP, capped below the next threshold while XP is locked, and then
 * CheckLevelProgress raises the level by at most one, subtracts the threshold, reports analytics
 * and sets a flag. Update waits on that flag and shows the level-up panel once no action has been
 * processing for 0.3 seconds, or at once if the map panel is open. The getters for the current
 * level read levelData at index level - 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerLevel : MonoBehaviour
{
    public static PlayerLevel Instance { get; private set; }

    /// <summary>
    /// Holds one row of level configuration. pointsNeeded is the XP threshold read by
    /// PointsForLevel, and roomUnlock names a room key in the house's renovation dictionaries.
    /// Empty strings in roomUnlock and lureUnlock mean that nothing unlocks.
    /// </summary>
    [System.Serializable]
    public struct LevelData
    {
        public int      level;
        public int      pointsNeeded;
        public string   roomUnlock;
        public int      coinReward;
        public int      gemReward;
        public ToyItem      toy;
        public LocationItem exploreLocation;
        public KeepsakeItem keepsake;
        public string   lureUnlock;
    }

    public enum XPSources
    {
        PassiveReward,
        QuestReward,
        Debug,
        XPReward,
        FurnitureInteraction,
        TutorialForceLevelUp,
    }

    /// <summary>
    /// Created in Awake as ObservablePrefInt values keyed by levelPref and xpPref, with defaults of
    /// level 1 and XP 0.
    /// </summary>
    private Observable<int> level;
    private Observable<int> xp;

    public Observable<int> Level { get { return level; } }
    public Observable<int> XP { get { return xp; } }
    public bool HasXPDoubler { get; set; }

    const string levelPref = "PlayerManager_Level";
    const string xpPref = "PlayerManager_XP";

    [SerializeField]
    private List<LevelData> levelData;
    public List<LevelData> AllLevelData { get { return levelData; } }

    private bool HasReachedMaxLevel { get { return level >= levelData.Count; } }
    public int MaxLevel { get { return levelData.Count; } }

    /// <summary>
    /// For level L these read index L-1 and index L. With level 1 they return the points of entry 0
    /// and entry 1. A missing entry gives -1.
    /// </summary>
    public int PointsForCurrentLevel { get { return PointsForLevel((int)level - 1); } }
    public int PointsForNextLevel { get { return PointsForLevel((int)level); } }
    /// <summary>
    /// Throws when the level is 0 or above the number of entries, because the list is indexed
    /// directly.
    /// </summary>
    public int CoinsReward { get { return levelData[(int)level - 1].coinReward; } }
    public int GemsReward { get { return levelData[(int)level - 1].gemReward; } }

    public bool LevelUpPanelShown { get; set; }
    
    private void Awake()
    {
        // A second instance returns here without initialising, so only the first object sets up
        // level, XP and the debug entries.
        if (Instance != null) return;
        Instance = this;

        level = new ObservablePrefInt(levelPref, 1);
        xp = new ObservablePrefInt(xpPref, 0);

        DebugMenu.Instance.SetFunction("LevelUp", "Level Up", DebugLevelUp);
        DebugMenu.Instance.SetFunction("LevelUpToMax", "Level Up To Max", DebugMaxLevelUp);

        // Starts out true, so no level-up panel is pending. CheckLevelProgress sets it to false on
        // each level gain.
        LevelUpPanelShown = true;
    }
    
    private void Start()
    {
        HasXPDoubler = TorvaRa.MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID);
    }

    /// <summary>
    /// Set when the level rises and cleared by ProcessLevelUp. cleanWaitTimePassed counts the
    /// seconds during which no action has been processing.
    /// </summary>
    private bool shouldLevel;
    private float cleanWaitTimePassed;
    private const float cleanWaitTimeRequired = 0.3f;

    private void Update()
    {
        if (shouldLevel)
        {
            Panel activePanel = PanelManager.Instance.GetActivePanel();
            // An open map panel skips the idle wait: the map is hidden and the level-up panel is
            // shown in the same frame.
            if (activePanel != null && activePanel is MapPanel)
            {
                PanelManager.Instance.HidePanel(typeof(MapPanel));
                ProcessLevelUp();
                return;
            }
        }
        CheckDelayedPanelEvent();

        // Requests the level-six story moment on every frame where the level is 6 and the house is
        // not processing an action.
        if(level == 6 && !HouseController.Instance.IsProcessingAction) StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ReachLevelSix);
    }

    #region Level Up

    private void ProcessLevelUp()
    {
        shouldLevel = false;
        cleanWaitTimePassed = 0;

        Singleton<PanelManager>.Instance.ShowPanel(typeof(LevelUpPanel), false);

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.PlayerLevelUp);

        // Level.Value has already been raised at this point, so this fires on the level-up that
        // reaches level 3.
        if (Level.Value == 3) FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.ReachLevelThree);
    }

    private void CheckDelayedPanelEvent()
    {
        if (!shouldLevel) return;

        // Any processing action resets the timer, so the panel waits for 0.3 seconds without a
        // break. For example, at 60 fps that is about 18 idle frames in a row.
        if (!Utils.General.IsProcessingAction())
        {
            if (cleanWaitTimePassed >= cleanWaitTimeRequired)
            {
                cleanWaitTimePassed = 0;
                ProcessLevelUp();
            }
            else
            {
                cleanWaitTimePassed += Time.deltaTime;
            }
        }
        else
        {
            cleanWaitTimePassed = 0;
        }
    }

    public void AddXP(int xpToAdd, XPSources source, bool overrideLock = false)
    {
        int currentXP = XP.Value;

        int newXP = currentXP + xpToAdd;

        // While XP is locked, the total is clamped just below the next threshold, so no level-up
        // can happen. For example, with a threshold of 100 and 90 XP, adding 50 stores 99.
        // overrideLock skips the clamp.
        if (LockdownManager.Instance.LockXP && !overrideLock)
        {
            newXP = Mathf.Clamp(newXP, 0, PointsForNextLevel - 1);
        }

        XP.Value = newXP;
        // Reports the requested amount, not the amount kept after clamping.
        PlayerSession.Instance.XPGained(source, xpToAdd);
        // Passes the XP from before the gain so that the HUD can animate from the old value.
        CheckLevelProgress(currentXP);
    }

    public void CheckLevelProgress(int currentXP)
    {
        // Beyond this point XP is no longer reduced and the HUD is not updated.
        if (level >= MaxLevel)
        {
            // Dont exceed max level points, or change level any values any longer
            return;
        }

        // Get the amount of points needed to level up
        int pointsForNextLevel = PointsForNextLevel;
        bool amountForNextLevel = XP.Value >= pointsForNextLevel;

        // Has points needed for next level and has not reached max yet
        if (amountForNextLevel && !HasReachedMaxLevel)
        {

            // Raises the level by at most one per call. Any XP past the threshold stays in XP
            // after the deduction.
            Level.Value = Level.Value + 1;           
            LevelUpPanelShown = false;

            CheckNewlyUnlockedRooms();

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "new_level_index", level.Value },
                { "total_coins", PlayerCurrency.Instance.Coins.Value },
                { "total_gems", PlayerCurrency.Instance.Gems.Value },
                { "total_furniture_owned", ItemManager.Instance.TotalItemsOwned() },
                { "total_cats", PlayerKitties.Instance.CatCollection.Count() }
            };

            TorvaRa.MKAnalytics.ReportKittyEvent("level_up", parameters);
            amountForNextLevel = true;
            // The panel is not shown here. Update and CheckDelayedPanelEvent pick this flag up on
            // later frames.
            shouldLevel = true;
        }

        // Now deduct the points to move to next level
        int newXP = XP.Value - pointsForNextLevel;
        if(newXP >= 0)
        {
            XP.Value = newXP;
        }

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        // Uses the panel returned by GetPanel without a null check, so a HUDPanel must be
        // available.
        hudPanel.UpdateLevelBarProgress(currentXP, XP.Value, amountForNextLevel);
    }

    void CheckNewlyUnlockedRooms()
    {
        // Compares each row's level with the level that was just raised, so only rooms assigned to
        // the new level are stamped. Both renovation dictionaries must already contain that room
        // key.
        foreach (LevelData level in levelData)
        {
            if (level.level == this.level && !string.IsNullOrEmpty(level.roomUnlock))
            {
				// Records the days played and the session count at the moment the room becomes
				// available for renovation.
				HouseController.Instance.RenovateStartPlayerAgeDict[level.roomUnlock].Value = TorvaRa.MKAnalytics.SessionManager.DaysPlayed;
				HouseController.Instance.RenovateStartPlayerSessionsDict[level.roomUnlock].Value = TorvaRa.MKAnalytics.SessionManager.SessionCount;

                Dictionary<string, object> parameters = new Dictionary<string, object>()
                {
                    { "hardware", AnalyticsUtils.DictionaryToJsonString(HardwareManager.Instance.GetHardwareDictionary()) },
                    { "level_index", this.level.Value },
                    { "room_name", level.roomUnlock }
                };
                
                TorvaRa.MKAnalytics.ReportKittyEvent("hardware_when_room_unlocked", parameters);
            }
        }
    }

    /// <summary>
    /// Returns null instead of throwing for an index outside the list.
    /// </summary>
    public LevelData? DataForLevel(int index)
    {
        if (index >= 0 && index < levelData.Count)
        {
            return levelData[index];
        }

        return null;
    }

    private int PointsForLevel(int index)
    {
        var sLevelData = DataForLevel(index);

        // Returns -1 when no entry exists, for example at the maximum level.
        return sLevelData != null ? sLevelData.Value.pointsNeeded : -1;
    }

    public string GetUnlockedRoom()
    {
        var sLevelData = DataForLevel((int)level - 1);

        return sLevelData != null ? sLevelData.Value.roomUnlock : null;
    }

    public RoomManager GetUnlockedRoomManager()
    {
        // GetUnlockedRoom can return null or an empty string for the current level; what happens
        // then depends on HouseController.GetRoom.
        return HouseController.Instance.GetRoom(GetUnlockedRoom());
    }

    public LocationItem GetUnlockedLocation()
    {
        var sLevelData = DataForLevel((int)level - 1);

        return sLevelData != null ? sLevelData.Value.exploreLocation : null;
    }

    public ToyItem GetUnlockedToy()
    {
        var sLevelData = DataForLevel((int)level - 1);
        return sLevelData != null ? sLevelData.Value.toy : null;
    }

    public KeepsakeItem GetUnlockedKeepsake()
    {
        var sLevelData = DataForLevel((int)level - 1);
        return sLevelData != null ? sLevelData.Value.keepsake : null;
    }

    public List<string> GetUnlockedLures()
    {
        List<string> lures = new List<string>();
        // Collects every lure unlocked at or below the current level, in list order, not only the
        // lure of the current level.
        List<LevelData> levelDataLures = AllLevelData.Where(x => !string.IsNullOrEmpty(x.lureUnlock) && x.level <= level).ToList<LevelData>();

        foreach (LevelData lure in levelDataLures)
        {
            lures.Add(lure.lureUnlock);
        }

        return lures;
    }

    /// <summary>
    /// Returns the level of the first row whose explore location matches, or -1 when location is
    /// null or no row uses it.
    /// </summary>
    public int GetLevelForLocation(LocationItem location)
    {
        if (location == null) return -1;

        if (levelData != null)
        {
            foreach (LevelData data in levelData)
            {
                if (data.exploreLocation == location)
                    return data.level;
            }
        }
        return -1;
    }

    #endregion
    #region Debug Level Up

    void DebugLevelUp()
    {
        // Looks up the next level's entry at index level. At the maximum level no entry exists,
        // and the method logs and stops.
        var currentLevelData = DataForLevel((int)level);
        if (currentLevelData == null)
        {
            TorvaRa.MKLog.Log("Not a valid level to level up to", "green");
            return;
        }

        // Resets XP so that the added amount alone decides the level-up.
        XP.Value = 0;

        // With the doubler, twice the threshold is added and the excess stays in XP after the
        // deduction.
        int xpToAdd = DataForLevel(Level).Value.pointsNeeded;
        if (HasXPDoubler)
        {
            xpToAdd *= 2;
        }

        AddXP(xpToAdd, XPSources.Debug, false);
        
        DebugMenu.Instance.Close();
    }

    void DebugMaxLevelUp()
    {
        var currentLevelData = DataForLevel((int)level);
        // Runs only when all tutorial groups are complete and another level exists.
        if (currentLevelData == null || !StoryMomentManager.Instance.AllTutorialGroupsCompleted()) return;

        // Each pass adds exactly one threshold's worth of XP, so every pass raises the level by
        // one until MaxLevel is reached.
        while(level < MaxLevel)
        {
            XP.Value = 0;

            int xpToAdd = DataForLevel(Level).Value.pointsNeeded;
            if (HasXPDoubler)
            {
                xpToAdd *= 2;
            }

            AddXP(xpToAdd, XPSources.Debug, false);

            DebugMenu.Instance.Close();
        }

        // Refreshes room statuses once at the end, after all the rooms for the new levels have
        // been stamped.
        HouseController.Instance.ConfigureRoomStatuses();
    }

    #endregion Debug Level Up
}
