/*
 * Keeps a serialized list of configured seasonal events and picks the current one by server time,
 * unless a debug-menu title forces a named event. Static gates combine the disabled flag, the
 * player's level and the current or pending event to decide which event features show. Reward
 * helpers apply, filter and convert event rewards, while completion and start flags live as keys
 * in MKPlayerPrefs. Server-supplied event dates are fetched through MKConfig with a request guard
 * and a failure backoff. Themes are loaded from Resources and cached for the current event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using EnhancedUI;
using EnhancedUI.EnhancedScroller;

using TorvaRa;
using TorvaRa.Utils;

using UnityEngine;
using UnityEngine.UI;

public class SpecialEventManager : BetterSingleton<SpecialEventManager>
{
    /// <summary>
    /// When not empty, GetCurrentEvent looks up an event with this asset name before any date
    /// search; the debug-menu functions registered in Initialize set and clear it.
    /// </summary>
    private string currentDebugEventTitle = string.Empty;
    /// <summary>
    /// When ticked, IsSpecialEventManagerDisabled becomes true, so most static queries return null
    /// or false.
    /// </summary>
    [SerializeField]
    private bool disableSpecialEventManager;
    /// <summary>
    /// Fetched lazily from PanelManager by the EventEndedPanel property and then reused.
    /// </summary>
    private EventEndedPanel eventEndedPanel;
    private SplashPanel splashPanel;
    /// <summary>
    /// Cache behind CurrentTheme; LoadCurrentTheme replaces it when the current event's ThemeName
    /// differs from the cached asset's name.
    /// </summary>
    private SpecialEventTheme currentTheme;

    /// <summary>
    /// Groups events for lookups and picks the currency name; only None, Halloween, Christmas and
    /// Easter have their own branch in GetCurrencyName.
    /// </summary>
    public enum EventCategory
    {
        None,
        Halloween,
        Christmas,
        Easter,
        LunarNewYear,
        ReleaseDayAnniversary,
        Summer,
        InternationalCatDay,
    }
    /// <summary>
    /// Search modes for GetEventForCategoryAt; None returns the first event of the category that
    /// reports itself active at the given time.
    /// </summary>
    public enum EventCategorySearchAtCategory
    {
        None,
        Closest,
        Last,
        Next,
    }
    /// <summary>
    /// Search modes for GetEventForCategory: first in list, by index, earliest StartDate or latest
    /// EndDate.
    /// </summary>
    public enum EventCategorySearchCategory
    {
        None,
        Index,
        Earliest,
        Latest,
    }
    /// <summary>
    /// Compared against SpecialEventRewardGiver.Type; GetRewardsForGiver filters only for
    /// Exploration.
    /// </summary>
    public enum RewardGiverType
    {
        None,
        Exploration,
        Purchase,
    }

    /// <summary>
    /// Callback that ApplyWithDelegate invokes with the same reward after the reward has been
    /// applied.
    /// </summary>
    public delegate void SpecialEventRewardDelegate(SpecialEventReward specialEventReward);

    public static bool IsSpecialEventManagerDisabled
    {
        // A missing instance counts as disabled, so static callers need no separate null check.
        get { return BetterSingleton<SpecialEventManager>.Instance == null || BetterSingleton<SpecialEventManager>.Instance.disableSpecialEventManager; }
    }

    public static SpecialEvent CurrentSpecialEvent
    {
        // Gives null when disabled; otherwise the debug-forced event or the first active,
        // uncompleted event at server time, as chosen by GetCurrentEvent.
        get {
            if(IsSpecialEventManagerDisabled == true)
            {
                return null;
            }

            if(BetterSingleton<SpecialEventManager>.Instance == null)
            {
                return null;
            }

            SpecialEvent returnVal = BetterSingleton<SpecialEventManager>.Instance.GetCurrentEvent();

            return returnVal;
        }
    }

    public static SpecialEvent GetPendingSpecialEvent
    {
        // Prefers any event that has started but is not complete, with no date check, so an event
        // can stay pending after its dates pass; only then falls back to CurrentSpecialEvent. The
        // disabled flag is not checked before the uncompleted lookup.
        get {
            if(BetterSingleton<SpecialEventManager>.Instance == null)
            {
                return null;
            }

            SpecialEvent returnEvent = BetterSingleton<SpecialEventManager>.Instance.GetUncompletedEvent();
            if(returnEvent == null)
            {
                returnEvent = CurrentSpecialEvent;
            }

            return returnEvent;
        }
    }

    /// <summary>
    /// Same condition as CanGiveSpecialEventRewards: manager enabled and a current event present.
    /// </summary>
    public static bool CanShowHouseDecorations
    {
        get { return IsSpecialEventManagerDisabled == false && CurrentSpecialEvent != null; }
    }

    public static bool CanGiveSpecialEventRewards
    {
        get { return IsSpecialEventManagerDisabled == false && CurrentSpecialEvent != null; }
    }

    /// <summary>
    /// Decided only by the disabled flag and the passed event's minimum level.
    /// </summary>
    public static bool CanShowSpecialEventCatOffer(SpecialEvent currentSpecialEvent)
    {
        return SpecialEventHasReachedMinimumLevelRequirements(currentSpecialEvent);
    }

    /// <summary>
    /// False on a null event, a missing PlayerLevel, a null Level or a level below MinimumLevel.
    /// Example: MinimumLevel 5 with player level 4 gives false; level 5 gives true.
    /// </summary>
    private static bool PlayerMeetsSpecialEventMinimumLevelRequirements(SpecialEvent currentSpecialEvent)
    {
        if(currentSpecialEvent == null || PlayerLevel.Instance == null || PlayerLevel.Instance.Level == null || PlayerLevel.Instance.Level.Value < currentSpecialEvent.MinimumLevel)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Adds the disabled flag in front of the level check.
    /// </summary>
    public static bool SpecialEventHasReachedMinimumLevelRequirements(SpecialEvent currentSpecialEvent)
    {
        if(IsSpecialEventManagerDisabled == true)
        {
            return false;
        }

        return PlayerMeetsSpecialEventMinimumLevelRequirements(currentSpecialEvent);
    }

    /// <summary>
    /// Uses the pending event, so the currency can still show for a started but unfinished event
    /// whose dates have passed.
    /// </summary>
    public static bool CanShowSpecialEventCurrency
    {
        get { return SpecialEventHasReachedMinimumLevelRequirements(GetPendingSpecialEvent); }
    }

    public static bool CurrentSpecialEventStarted
    {
        get {
            SpecialEvent specialEvent = CurrentSpecialEvent;
            // Null-safe: without a current event the result is false.
            return specialEvent != null && specialEvent.IsStarted();
        }
    }

    public static bool CanShowGiftBoxProgressBar
    {
        get {
            // A null event fails the level check first, so the short-circuit keeps EventCategory
            // from being read on null; only Christmas events pass.
            SpecialEvent specialEvent = CurrentSpecialEvent;
            return SpecialEventHasReachedMinimumLevelRequirements(specialEvent) && specialEvent.EventCategory == EventCategory.Christmas;
        }
    }

    /// <summary>
    /// None and Halloween map to "Candy". Categories without a case reach the default and recurse
    /// with Halloween, so Summer, for example, also gives "Candy"; the recursion ends because
    /// Halloween has its own case.
    /// </summary>
    public static string GetCurrencyName(EventCategory eventCategory)
    {
        switch (eventCategory)
        {
            case EventCategory.None:
            case EventCategory.Halloween:
                return "Candy";
            case EventCategory.Christmas:
                return "CandyCane";
            case EventCategory.Easter:
                return "Egg";
            default:
                break;
        }

        return GetCurrencyName(EventCategory.Halloween);
    }

    private EventEndedPanel EventEndedPanel
    {
        get {
            // Stays null while PanelManager is missing, and the lookup is retried on the next
            // access.
            if (eventEndedPanel == null && Singleton<PanelManager>.Instance != null)
            {
                eventEndedPanel = Singleton<PanelManager>.Instance.GetPanel<EventEndedPanel>();
            }

            return eventEndedPanel;
        }
    }

    private SplashPanel SplashPanel
    {
        get {
            // Same lazy lookup as EventEndedPanel, here for the splash panel.
            if (splashPanel == null && Singleton<PanelManager>.Instance != null)
            {
                splashPanel = Singleton<PanelManager>.Instance.GetPanel<SplashPanel>();
            }

            return splashPanel;
        }
    }

    public SpecialEventTheme CurrentTheme
    {
        // Refreshes the cache on every read; when disabled or with no current event, it returns
        // whatever theme was cached last.
        get
        {
            LoadCurrentTheme();
            return currentTheme;
        }
    }

    public static SpecialEventTheme GetTheme(SpecialEvent specialEvent)
    {
        // The current event goes through the cached theme; any other event loads its theme from
        // Resources on each call.
        if(specialEvent == null)
        {
            return null;
        }

        if(specialEvent == CurrentSpecialEvent)
        {
            return BetterSingleton<SpecialEventManager>.Instance.CurrentTheme;
        }

        return GetSpecialEventTheme(specialEvent);
    }

    /// <summary>
    /// Filled in the inspector; it may hold null entries until CleanList removes them in
    /// Initialize.
    /// </summary>
    [SerializeField]
    private List<SpecialEvent> specialEvents;

    public static string GetCurrencyName(SpecialEvent specialEvent)
    {
        // A null event maps to the None category's currency name, "Candy".
        if(specialEvent == null)
        {
            return GetCurrencyName(EventCategory.None);
        }

        return GetCurrencyName(specialEvent.EventCategory);
    }

    /// <summary>
    /// Seconds after a config request during which RequestedServerDates still reports a request in
    /// flight.
    /// </summary>
    int secondsBetweenRequests = 10;
    /// <summary>
    /// Set to local time when a config request starts; cleared by its callback or once it is older
    /// than secondsBetweenRequests.
    /// </summary>
    private DateTime? serverConfigRequestDateTime;

    /// <summary>
    /// Consecutive failed server date lookups; reset to 0 on the next success.
    /// </summary>
    private int failedServerCheckSpecialEventDatesAttempts = 0;
    /// <summary>
    /// Server time of the last failed lookup; DateTime.MaxValue means no failure is recorded.
    /// </summary>
    private DateTime lastFailedServerCheckSpecialEventDates = DateTime.MaxValue;
    /// <summary>
    /// Wait after a failure before GetServerDateTime asks the server again.
    /// </summary>
    private int lastFailedServerCheckSpecialEventDatesDelayInSeconds = 10;
    /// <summary>
    /// Once the failure count reaches this value, CurrentlyDelayingServerCheck stops delaying.
    /// </summary>
    private int failedServerCheckSpecialEventDatesMaxAttempts = 5;

    private List<SpecialEvent> SpecialEvents
    {
        // Never returns null: a missing list is replaced by an empty one.
        get
        {
            if(specialEvents == null)
            {
                specialEvents = new List<SpecialEvent>();
            }

            return specialEvents;
        }
    }

    private static Transform ScalarParent
    {
        get {
            // Parent transform for panels and rewards created here; it assumes PanelManager has an
            // instance.
            return Singleton<PanelManager>.Instance.ScalarParent;
        }
    }

    private bool RequestedServerDates
    {
        // Reading this has a side effect: a timestamp older than secondsBetweenRequests is
        // cleared. Example: a request at 12:00:00 still blocks at 12:00:09 but not at 12:00:11, so
        // a callback that never arrives stops blocking new requests.
        get {
            if(serverConfigRequestDateTime != null)
            {
                if (serverConfigRequestDateTime + new TimeSpan(0, 0, secondsBetweenRequests) < DateTime.Now)
                {
                    serverConfigRequestDateTime = null;
                }
            }

            return serverConfigRequestDateTime != null;
        }
    }

    protected override void Initialize()
    {
        // CleanList runs before the disabled check, so the list is free of nulls even when the
        // manager is disabled.
        base.Initialize();

        CleanList();

        if(IsSpecialEventManagerDisabled == true)
        {
            return;
        }

        // The toggle is registered only when an event is current at startup; its callback looks up
        // the current event again each time it fires.
        if(GetCurrentEvent() != null)
        {
            DebugMenu.Instance.SetToggle("LocalTimeToggle", "ForceLocalTime", GetCurrentEvent().EditorDate,
            delegate(bool value)
            {
                if(GetCurrentEvent() != null)
                {
                    GetCurrentEvent().EditorDate = value;
                }
            });
        }

        // Forces the event named "Halloween2018" through currentDebugEventTitle, but only when
        // CanShowSpecialEvents passes; otherwise it explains why in a dialogue.
        DebugMenu.Instance.SetFunction("SpecialEventManager_ForceEvent_Halloween2018_Enable", "Enable Halloween 2018", delegate()
        {
            if(CanShowSpecialEvents() == true)
            {
                currentDebugEventTitle = "Halloween2018";
                DebugMenu.Instance.Close();
            }
            else
            {
                ShowSpecialEventsNotAvailableDebugDialogue();
            }
        });

        // Clearing the title lets GetCurrentEvent fall back to the date search; when
        // CanShowSpecialEvents fails, nothing happens.
        DebugMenu.Instance.SetFunction("SpecialEventManager_ForceEvent_Halloween2018_Disable", "Disable Halloween 2018", delegate()
        {
            if(CanShowSpecialEvents() == true)
            {
                currentDebugEventTitle = string.Empty;
                DebugMenu.Instance.Close();
            }
        });

        // Fetches server-supplied dates for every event once setup is done.
        RequestServerDates();
    }

    /// <summary>
    /// Needs the manager enabled, a current event, the player at its minimum level and the FTU
    /// groups completed in StoryMomentManager.
    /// </summary>
    public bool CanIntroduceSpecialEvent()
    {
        if(IsSpecialEventManagerDisabled == true)
        {
            return false;
        }

        SpecialEvent specialEvent = CurrentSpecialEvent;
        if (specialEvent == null)
        {
            return false;
        }

        return PlayerMeetsSpecialEventMinimumLevelRequirements(specialEvent) && StoryMomentManager.Instance.HasCompletedFtuGroups;
    }

    private void ShowSpecialEventsNotAvailableDebugDialogue()
    {
        // The dialogue shows only when the story state allows one; otherwise an error is logged.
        if (StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() == true)
        {
            DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            DialogueComponent dialoguePanelComponent = new DialogueComponent();
            dialoguePanelComponent.expression = DialoguePanel.Expressions.Neutral;
            dialoguePanelComponent.text = "DEBUG: Special Events not available at this part of teh tutorial";
            dialoguePanelComponent.term = string.Empty;

            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Nosfurratu, dialoguePanelComponent);
        }
        else
        {
            Debug.LogError("Unable to show dialogue at the moment");
        }
    }

    /// <summary>
    /// Gives false without a current event, otherwise the CanIntroduceSpecialEvent result.
    /// </summary>
    public bool CanShowSpecialEvents()
    {
        if(CurrentSpecialEvent == null)
        {
            return false;
        }

        return CanIntroduceSpecialEvent();
    }

    /// <summary>
    /// Replaces the field with a new list of the non-null entries, keeping their order.
    /// </summary>
    private void CleanList()
    {
        IEnumerable<SpecialEvent> validEvents = SpecialEvents.Where(x => x != null);
        specialEvents = validEvents.ToList();
    }

    /// <summary>
    /// Every date check here goes through server time, not the device clock.
    /// </summary>
    private static DateTime GetServerTime()
    {
        return Utils.Date.GetServerTime();
    }

    public static TimeSpan SpecialEventTimeRemaining(SpecialEvent specialEvent)
    {
        DateTime currentTime = GetServerTime();
        return SpecialEventTimeRemaining(specialEvent, currentTime);
    }

    /// <summary>
    /// A null event gives a zero span. The value turns negative after the end: EndDate 10:00
    /// checked at 11:00 gives -1 hour.
    /// </summary>
    public static TimeSpan SpecialEventTimeRemaining(SpecialEvent specialEvent, DateTime dateTime)
    {
        if(specialEvent == null)
        {
            return new TimeSpan();
        }

        return specialEvent.EndDate - dateTime;
    }

    /// <summary>
    /// Halloween check at the current server time.
    /// </summary>
    private bool IsHalloween()
    {
        return IsEventActive(EventCategory.Halloween);
    }

    public bool IsEventActive(EventCategory eventCategory)
    {
        DateTime currentTime = GetServerTime();
        return IsEventActive(eventCategory, currentTime);
    }

    /// <summary>
    /// Keeps list order; the lambda reads EventCategory on every entry, so it relies on the list
    /// being free of nulls.
    /// </summary>
    public List<SpecialEvent> GetEventsOfCategory(EventCategory eventCategory)
    {
        IEnumerable<SpecialEvent> specialEvents = SpecialEvents.Where(x => x.EventCategory == eventCategory);
        return specialEvents.ToList();
    }

    /// <summary>
    /// An empty category gives null. None takes the first entry; Index gives null outside
    /// 0..Count-1; Earliest and Latest use strict comparisons, so ties keep the earlier list entry.
    /// Example: A starting Dec 1 and B starting Nov 20 gives B for Earliest.
    /// </summary>
    public SpecialEvent GetEventForCategory(EventCategory eventCategory, EventCategorySearchCategory searchCategory, int searchIndex = 0)
    {
        List<SpecialEvent> specialEvents = GetEventsOfCategory(eventCategory);
        if(specialEvents.Count < 1)
        {
            return null;
        }

        SpecialEvent returnEvent = null;
        switch (searchCategory)
        {
            case EventCategorySearchCategory.None:
                returnEvent = specialEvents[0];
                break;
            case EventCategorySearchCategory.Index:
                if(searchIndex >= 0 && searchIndex < specialEvents.Count)
                {
                    returnEvent = specialEvents[searchIndex];
                }
                break;
            case EventCategorySearchCategory.Earliest:
                foreach (SpecialEvent specialEvent in specialEvents)
                {
                    if(specialEvent == null)
                    {
                        continue;
                    }

                    if(returnEvent == null || returnEvent.StartDate > specialEvent.StartDate)
                    {
                        returnEvent = specialEvent;
                    }
                }
                break;
            case EventCategorySearchCategory.Latest:
                foreach (SpecialEvent specialEvent in specialEvents)
                {
                    if(specialEvent == null)
                    {
                        continue;
                    }

                    if(returnEvent == null || returnEvent.EndDate < specialEvent.EndDate)
                    {
                        returnEvent = specialEvent;
                    }
                }
                break;
            default:
                break;
        }

        return returnEvent;
    }

    /// <summary>
    /// Only the None mode searches, using the event's own IsActiveAt; the other modes log an error
    /// and return null.
    /// </summary>
    private SpecialEvent GetEventForCategoryAt(EventCategory eventCategory, EventCategorySearchAtCategory searchCategory, DateTime dateTime)
    {
        List<SpecialEvent> specialEvents = GetEventsOfCategory(eventCategory);
        if (specialEvents.Count < 1)
        {
            return null;
        }

        SpecialEvent returnEvent = null;
        switch (searchCategory)
        {
            case EventCategorySearchAtCategory.None:
                return specialEvents.FirstOrDefault(x => x.IsActiveAt(dateTime));
            case EventCategorySearchAtCategory.Closest:
            case EventCategorySearchAtCategory.Last:
            case EventCategorySearchAtCategory.Next:
                Debug.LogError("Not Yet Implemented");
                break;
            default:
                Debug.LogError("UnknownSearch");
                break;
        }

        return returnEvent;
    }

    /// <summary>
    /// Uses EventIsActive, with both bounds inclusive, rather than IsActiveAt, and ignores
    /// completion; the ToList call iterates over a snapshot of the filtered list.
    /// </summary>
    public bool IsEventActive(EventCategory eventCategory, DateTime dateTime)
    {
        IEnumerable<SpecialEvent> specialEvents = SpecialEvents.Where(x => x.EventCategory == eventCategory);
        foreach (SpecialEvent specialEvent in specialEvents.ToList())
        {
            if(specialEvent == null)
            {
                continue;
            }

            if(EventIsActive(specialEvent, dateTime))
            {
                return true;
            }
        }

        return false;
    }

    public static bool EventIsActive(SpecialEvent specialEvent)
    {
        return EventIsActive(specialEvent, GetServerTime());
    }

    /// <summary>
    /// Inclusive on both ends, so a time equal to EndDate still counts as active.
    /// </summary>
    public static bool EventIsActive(SpecialEvent specialEvent, DateTime dateTime)
    {
        return dateTime >= specialEvent.StartDate && dateTime <= specialEvent.EndDate;
    }

    /// <summary>
    /// Server-time form of SearchForEventAt.
    /// </summary>
    private SpecialEvent SearchForCurrentEvent(bool ignoreCompleted = false)
    {
        return SearchForEventAt(GetServerTime(), ignoreCompleted);
    }

    /// <summary>
    /// Server-time form of SearchForEventsAt.
    /// </summary>
    private List<SpecialEvent> SearchForCurrentEvents(bool ignoreCompleted = false)
    {
        return SearchForEventsAt(GetServerTime(), ignoreCompleted);
    }

    /// <summary>
    /// A null event logs and counts as inactive. With ignoreCompleted, an event that is active but
    /// complete counts as inactive.
    /// </summary>
    private static bool SpecialEventIsActive(SpecialEvent specialEvent, DateTime dateTime, bool ignoreCompleted = false)
    {
        if(specialEvent == null)
        {
            Debug.LogError("special event is null therefore not active");
            return false;
        }

        bool isActive = specialEvent.IsActiveAt(dateTime);
        if(isActive == true && ignoreCompleted == true)
        {
            return !specialEvent.IsComplete();
        }

        return isActive;
    }

    /// <summary>
    /// First event in list order that has started and is not complete; its dates are not checked.
    /// </summary>
    public SpecialEvent GetUncompletedEvent()
    {
        return SpecialEvents.FirstOrDefault(SpecialEventStartedButNotCompleted);
    }

    public List<SpecialEvent> GetUncompletedEvents()
    {
        return SpecialEvents.Where(SpecialEventStartedButNotCompleted).ToList();
    }

    /// <summary>
    /// Reads no dates, only the event's own started and complete flags.
    /// </summary>
    private static bool SpecialEventStartedButNotCompleted(SpecialEvent specialEvent)
    {
        return specialEvent.IsStarted() && specialEvent.IsComplete() == false;
    }

    /// <summary>
    /// First event in list order that is active at dateTime, with the same completion rule as
    /// SpecialEventIsActive.
    /// </summary>
    private SpecialEvent SearchForEventAt(DateTime dateTime, bool ignoreCompleted = false)
    {
        return SpecialEvents.FirstOrDefault(x => SpecialEventIsActive(x, dateTime, ignoreCompleted));
    }

    private List<SpecialEvent> SearchForEventsAt(DateTime dateTime, bool ignoreCompleted = false)
    {
        return SpecialEvents.Where(x => SpecialEventIsActive(x, dateTime, ignoreCompleted)).ToList();
    }

    /// <summary>
    /// Matches the Unity object name of the event asset; the first match wins.
    /// </summary>
    public SpecialEvent GetSpecialEvent(string name)
    {
        return SpecialEvents.FirstOrDefault(x => x.name == name);
    }

    /// <summary>
    /// A debug title that matches no event falls through to the date search. That search skips
    /// completed events, so a finished event stops being current even inside its dates.
    /// </summary>
    private SpecialEvent GetCurrentEvent()
    {
        SpecialEvent debugEvent = null;
        if(string.IsNullOrEmpty(currentDebugEventTitle) == false)
        {
            debugEvent = GetDebugEvent(currentDebugEventTitle);
        }

        if (debugEvent != null)
        {
            return debugEvent;
        }

        return SearchForCurrentEvent(true);
    }

    /// <summary>
    /// Gives null for an empty title or an unknown name.
    /// </summary>
    private SpecialEvent GetDebugEvent(string debugEvent)
    {
        if (string.IsNullOrEmpty(debugEvent) == false)
        {
            SpecialEvent specialEvent = GetSpecialEvent(debugEvent);
            if(specialEvent != null)
            {
                return specialEvent;
            }
        }

        return null;
    }

    /// <summary>
    /// The branch follows specialEventReward.Type, while amount and source come from GetReward().
    /// Coins and gems go in as Soft currency tagged "Reward_" plus the source, e.g.
    /// "Reward_Exploration". XP is doubled with the doubler: 50 becomes 100. Chest and unlisted
    /// types grant nothing here.
    /// </summary>
    public static void ApplyReward(SpecialEventReward specialEventReward)
    {
        PlayerReward reward = specialEventReward.GetReward();
        switch (specialEventReward.Type)
        {
            case PlayerReward.Reward.Coins:
                PlayerCurrency.Instance.AddCoins(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_" + reward.source);
                break;
            case PlayerReward.Reward.Gems:
                PlayerCurrency.Instance.AddGems(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_" + reward.source);
                break;
            case PlayerReward.Reward.XP:
                int finalAmount = reward.amount;
                if (PlayerLevel.Instance.HasXPDoubler == true)
                {
                    finalAmount *= 2;
                }

                PlayerLevel.Instance.AddXP(finalAmount, PlayerLevel.XPSources.XPReward);
                break;
            case PlayerReward.Reward.Cat:
                ApplyCatReward(specialEventReward);
                break;
            case PlayerReward.Reward.Furniture:
                ApplyFurnitureReward(specialEventReward);
                break;
            case PlayerReward.Reward.Hat:
                ApplyHatReward(specialEventReward);
                break;
            case PlayerReward.Reward.Chest:
                default:
                    break;
        }
    }

    public static void ApplyWithParticles(SpecialEventReward specialEventReward, Vector3 originScreenPos)
    {
        // The reward is applied before the particles spawn; the XP storm size uses the undoubled
        // amount.
        ApplyReward(specialEventReward);

        PlayerReward reward = specialEventReward.GetReward();
        switch (specialEventReward.Type)
        {
            case PlayerReward.Reward.Coins:
            Singleton<ParticleStorms>.Instance.SpawnCoinStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
                break;
            case PlayerReward.Reward.Gems:
                Singleton<ParticleStorms>.Instance.SpawnGemStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
                break;
            case PlayerReward.Reward.XP:
                Singleton<ParticleStorms>.Instance.SpawnXPStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
                break;
            case PlayerReward.Reward.Cat:
                break;
            case PlayerReward.Reward.Furniture:
                break;
            case PlayerReward.Reward.Hat:
                break;
            case PlayerReward.Reward.Chest:
            default:
                break;
        }
    }

    /// <summary>
    /// The delegate is optional and runs only after ApplyReward has finished.
    /// </summary>
    public static void ApplyWithDelegate(SpecialEventReward specialEventReward, SpecialEventRewardDelegate specialEventRewardDelegate = null)
    {
        ApplyReward(specialEventReward);

        if(specialEventRewardDelegate != null)
        {
            specialEventRewardDelegate(specialEventReward);
        }
    }

    /// <summary>
    /// Starts from the last visited or default room. If that room is full, it asks KittySpawner for
    /// another; status turns false when none is found or its renovation is not Ready, and the panel
    /// receives that status. A null RewardItem means a new random cat.
    /// </summary>
    private static void ApplyCatReward(SpecialEventReward specialEventReward)
    {
        KittyItem kittyItem = (KittyItem)specialEventReward.RewardItem;
        CustomKittyAttributes kittyAttributes = null;
        bool status = true;
        
        RoomManager nextRoom = HouseController.Instance.LastVisitedRoom ?? HouseController.Instance.DefaultRoom;
        if(nextRoom.IsFullRoom)
        {
            nextRoom = KittySpawner.Instance.FindNextRoomWithAvailableSpace();
            if(nextRoom == null || nextRoom.RenovateInfo.CurrentStatus != RenovateInfo.RenovateStatus.Ready)
            {
                status = false;
            }
        }
        
        bool generateNewKitty = kittyItem == null;
        if (generateNewKitty == true)
        {
            Array values = Enum.GetValues(typeof(KittyController.Gender));
            // Random.Range with int bounds excludes the maximum, so any index from 0 to Length-1
            // can be picked.
            KittyController.Gender selectedGender = (KittyController.Gender)values.GetValue(UnityEngine.Random.Range(0, values.Length));
            kittyAttributes = KittyGenerator.Instance.GenerateNewKittyAttributes(selectedGender, string.Empty);

        }
        else
        {
            // A cat whose catId is already in the collection ends the method without any panel.
            CustomKittyAttributes attributes = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kittyItem.Attributes.catId);
            if(attributes != null)
            {
                return;
            }
        }

        // A cat that failed to generate gives nothing.
        if (generateNewKitty == true && kittyAttributes == null)
        {
            Debug.Log("not cats to give");
            return;
        }

        // Clones the panel template under ScalarParent rather than showing the shared instance.
        UnlockSpecialPanel unlockSpecialPanel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), ScalarParent);
        if (generateNewKitty == true)
        {
            unlockSpecialPanel.ConfigureKitty(kittyAttributes, status, false);
        }
        else
        {
            unlockSpecialPanel.ConfigureKitty(kittyItem, status, false);
        }

        unlockSpecialPanel.Show();
        // ExplorationManager keeps a reference to this cloned panel.
        ExplorationManager.Instance.CatUnlockSpecialPanel = unlockSpecialPanel;
    }

    /// <summary>
    /// Returns the event's Identifier, not its asset name; null without a current event.
    /// </summary>
    private static string GetCurrentEventName()
    {
        SpecialEvent specialEvent = CurrentSpecialEvent;
        if(specialEvent == null)
        {
            return null;
        }

        return specialEvent.Identifier;
    }

    private static void ApplyFurnitureReward(SpecialEventReward specialEventReward)
    {
        ShopItem shopItem = (ShopItem)specialEventReward.RewardItem;
        Debug.Log("test........");
        Debug.Log(shopItem.ItemName);
        Debug.Log("test........");
        // Only rewards whose source equals "Exploration" show the unlock panel, with placement
        // allowed; other sources do nothing in this method.
        if (CompareSource(specialEventReward, "Exploration") == true)
        {
            UnlockSpecialPanel unlockSpecialPanel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), ScalarParent);
            if (unlockSpecialPanel != null)
            {
                unlockSpecialPanel.ConfigureShopItem(shopItem, canPlace: true);
                unlockSpecialPanel.Show();
            }
        }
    }

    private static void ApplyHatReward(SpecialEventReward specialEventReward)
    {
        ShopHatItem shopHatItem = (ShopHatItem)specialEventReward.RewardItem;
        // Same source rule as the furniture reward; the hat panel is configured with false as its
        // second argument.
        if (CompareSource(specialEventReward, "Exploration") == true)
        {
            UnlockSpecialPanel unlockSpecialPanel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), ScalarParent);
            if (unlockSpecialPanel != null)
            {
                unlockSpecialPanel.ConfigureHatItem(shopHatItem, false);
                unlockSpecialPanel.Show();
            }
        }
    }

    private static bool CompareSource(SpecialEventReward specialEventReward, string source = "")
    {
        // string.Compare is case-sensitive and culture-sensitive; a null source compared with
        // "Exploration" is non-zero, so it gives false.
        return string.Compare(specialEventReward.GetReward().source, source) == 0;
    }

    public static List<IReward<PlayerReward>> GetRewardsOfType(List<IReward<PlayerReward>> rewards, PlayerReward.Reward type)
    {
        // Filters on GetReward().type and returns a new list.
        return rewards.Where(x => x.GetReward().type == type).ToList();
    }

    public static List<IReward<PlayerReward>> GetPlayerRewardsFromRewardGivers(List<SpecialEventRewardGiver> rewardGivers)
    {
        List<IReward<PlayerReward>> finalRewards = new List<IReward<PlayerReward>>();
        // A null list gives an empty list; null givers and givers without a reward are skipped.
        if(rewardGivers == null)
        {
            return finalRewards;
        }

        foreach (SpecialEventRewardGiver rewardGiver in rewardGivers)
        {
            if(rewardGiver != null && rewardGiver.SpecialEventReward != null)
            {
                finalRewards.Add(rewardGiver.SpecialEventReward);
            }
        }

        return finalRewards;
    }

    public static List<IReward<PlayerReward>> GetRewardsForGiver(List<SpecialEventRewardGiver> rewardGivers, RewardGiverType giverType = RewardGiverType.None, ScriptableObject rewardGiver = null)
    {
        // Null givers are dropped first. Only Exploration narrows by type, so None and Purchase
        // return every giver's reward.
        List<SpecialEventRewardGiver> finalRewardGivers = rewardGivers.Where(x => x != null).ToList();

        switch (giverType)
        {
            case RewardGiverType.Exploration:
                finalRewardGivers = finalRewardGivers.Where(x => x.Type == giverType).ToList();
                break;
            case RewardGiverType.None:
            default:
                break;
        }

        // A specific giver narrows only in Exploration mode, where it must be a LocationItem for
        // the cast; in other modes it is ignored.
        if(rewardGiver != null)
        {
            switch (giverType)
            {
                case RewardGiverType.Exploration:
                    finalRewardGivers = finalRewardGivers.Where(x => x.RewardGiver == (LocationItem)rewardGiver).ToList();
                    break;
                case RewardGiverType.None:
                default:
                    break;
            }
        }

        List<IReward<PlayerReward>> specialEventRewards = GetPlayerRewardsFromRewardGivers(finalRewardGivers);
        return specialEventRewards;
    }

    public SpecialEvent GetEventForGiver(SpecialEventReward specialEventReward)
    {
        // Linear scan; the first event whose HasReward accepts the reward wins, otherwise null.
        for(int i = 0; i < SpecialEvents.Count; i++)
        {
            SpecialEvent specialEvent = SpecialEvents[i];
            if(specialEvent.HasReward(specialEventReward) == true)
            {
                return specialEvent;
            }
        }

        return null;
    }

    /// <summary>
    /// Filters by giver first, then by reward type.
    /// </summary>
    public static List<IReward<PlayerReward>> GetRewardsOfType(List<SpecialEventRewardGiver> rewardGivers, PlayerReward.Reward type, RewardGiverType giverType = RewardGiverType.None, ScriptableObject rewardGiver = null)
    {
        List<IReward<PlayerReward>> specialEventRewards = GetRewardsForGiver(rewardGivers, giverType, rewardGiver);
        return GetRewardsOfType(specialEventRewards, type);
    }

    /// <summary>
    /// Null when the reward is null, no event is current or the current event has no giver for the
    /// reward, so only rewards of the current event convert.
    /// </summary>
    public static FurnitureReward GenerateFurnitureReward(SpecialEventReward specialEventReward)
    {
        if(specialEventReward == null)
        {
            return null;
        }

        SpecialEvent currentSpecialEvent = CurrentSpecialEvent;
        if(currentSpecialEvent == null)
        {
            return null;
        }

        SpecialEventRewardGiver rewardGiver = currentSpecialEvent.GetRewardGiver(specialEventReward);
        if(rewardGiver == null)
        {
            return null;
        }

        // The last argument is true for Exploration givers; the chance is copied from the giver.
        FurnitureReward returnFurnitureReward = new FurnitureReward(CopyPlayerReward(specialEventReward), specialEventReward.RewardItem as ShopItem, rewardGiver.Type == RewardGiverType.Exploration);
        returnFurnitureReward.Parent = ScalarParent;
        returnFurnitureReward.Chance = rewardGiver.Chance;
        return returnFurnitureReward;
    }

    /// <summary>
    /// Same lookup rules as GenerateFurnitureReward, building a HatReward.
    /// </summary>
    public static HatReward GenerateHatReward(SpecialEventReward specialEventReward)
    {
        if(specialEventReward == null)
        {
            return null;
        }

        SpecialEvent currentSpecialEvent = CurrentSpecialEvent;
        if(currentSpecialEvent == null)
        {
            return null;
        }

        SpecialEventRewardGiver rewardGiver = currentSpecialEvent.GetRewardGiver(specialEventReward);
        if(rewardGiver == null)
        {
            return null;
        }

        HatReward returnHatReward = new HatReward(CopyPlayerReward(specialEventReward), specialEventReward.RewardItem as ShopHatItem, rewardGiver.Type == RewardGiverType.Exploration);
        returnHatReward.Parent = ScalarParent;
        returnHatReward.Chance = rewardGiver.Chance;
        return returnHatReward;
    }

    /// <summary>
    /// Same lookup rules; CatReward takes its parent through the constructor rather than a
    /// property.
    /// </summary>
    public static CatReward GenerateCatReward(SpecialEventReward specialEventReward)
    {
        if(specialEventReward == null)
        {
            return null;
        }

        SpecialEvent currentSpecialEvent = CurrentSpecialEvent;
        if(currentSpecialEvent == null)
        {
            return null;
        }

        SpecialEventRewardGiver rewardGiver = currentSpecialEvent.GetRewardGiver(specialEventReward);
        if(rewardGiver == null)
        {
            return null;
        }

        CatReward returnCatReward = new CatReward(CopyPlayerReward(specialEventReward), specialEventReward.RewardItem as KittyItem, ScalarParent);
        returnCatReward.Chance = rewardGiver.Chance;
        return returnCatReward;
    }


    /// <summary>
    /// Output keeps the count and order of the input. Rewards that are not SpecialEventReward pass
    /// through unchanged; Cat, Hat and Furniture are converted; other types are logged and kept. A
    /// null from a Generate method is added as null.
    /// </summary>
    public static List<IReward<PlayerReward>> ConvertFromSpecialEventRewards(List<IReward<PlayerReward>> specialEventRewards)
    {
        List<IReward<PlayerReward>> returnRewards = new List<IReward<PlayerReward>>();
        foreach (IReward<PlayerReward> specialEventReward in specialEventRewards)
        {
            IReward<PlayerReward> finalReward = specialEventReward;
            if(specialEventReward is SpecialEventReward)
            {
                SpecialEventReward convertedReward = specialEventReward as SpecialEventReward;
                switch (convertedReward.Type)
                {
                    case PlayerReward.Reward.Cat:
                        finalReward = GenerateCatReward(convertedReward);
                        break;
                    case PlayerReward.Reward.Hat:
                        finalReward = GenerateHatReward(convertedReward);
                        break;
                    case PlayerReward.Reward.Furniture:
                        finalReward = GenerateFurnitureReward(convertedReward);
                        break;
                    case PlayerReward.Reward.Coins:
                    case PlayerReward.Reward.Gems:
                    case PlayerReward.Reward.Chest:
                        default:
                        Debug.Log("Casting Not Yet Implemented");
                        break;
                }
            }

            returnRewards.Add(finalReward);
        }

        return returnRewards;
    }

    /// <summary>
    /// Builds a new PlayerReward from the type, amount and source of the reward's data.
    /// </summary>
    private static PlayerReward CopyPlayerReward(SpecialEventReward specialEventReward)
    {
        PlayerReward reward = specialEventReward.GetReward();
        return new PlayerReward(reward.type, reward.amount, reward.source);
    }

    /// <summary>
    /// Key built from the asset name: an event named "Halloween2018" gives
    /// "Completed_SpecialEvent_Halloween2018". A null event logs and gives an empty key.
    /// </summary>
    public static string GenerateSpecialEventCompleteKey(SpecialEvent specialEvent)
    {
        if(specialEvent == null)
        {
            Debug.LogError("Event is null and can not be completed");
            return string.Empty;
        }

        return string.Format("Completed_SpecialEvent_{0}", specialEvent.name);
    }

    /// <summary>
    /// Built from AnyTimeMomentTrigger, not the name: trigger "X" gives "Completed_Moments_X".
    /// </summary>
    public static string GenerateSpecialEventStoryMomentKey(SpecialEvent specialEvent)
    {
        if(specialEvent == null)
        {
            Debug.LogError("Event is null and can not be completed");
            return string.Empty;
        }

        return string.Format("Completed_Moments_{0}", specialEvent.AnyTimeMomentTrigger);
    }

    /// <summary>
    /// Checks the same key as IsSpecialEventStoryMomentComplete, so the two always agree.
    /// </summary>
    public static bool IsSpecialEventStarted(SpecialEvent specialEvent)
    {
        string momentName = GenerateSpecialEventStoryMomentKey(specialEvent);
        if (string.IsNullOrEmpty(momentName) == true)
        {
            return false;
        }

        return MKPlayerPrefs.HasKey(momentName);
    }

    /// <summary>
    /// False for a null event, since its key is empty.
    /// </summary>
    public static bool IsSpecialEventComplete(SpecialEvent specialEvent)
    {
        string completeKeyName = GenerateSpecialEventCompleteKey(specialEvent);
        if(string.IsNullOrEmpty(completeKeyName) == true)
        {
            return false;
        }

        return MKPlayerPrefs.HasKey(completeKeyName);
    }

    public static bool IsSpecialEventStoryMomentComplete(SpecialEvent specialEvent)
    {
        string storyMomentKeyName = GenerateSpecialEventStoryMomentKey(specialEvent);
        if (string.IsNullOrEmpty(storyMomentKeyName) == true)
        {
            return false;
        }

        return MKPlayerPrefs.HasKey(storyMomentKeyName);
    }

    /// <summary>
    /// Writes true under the completion key and saves at once with Save(true).
    /// </summary>
    public static void CompleteSpecialEvent(SpecialEvent specialEvent)
    {
        if(specialEvent == null)
        {
            Debug.LogError("Unable to complete event");
            return;
        }

        string eventKeyName = GenerateSpecialEventCompleteKey(specialEvent);
        if (string.IsNullOrEmpty(eventKeyName) == true)
        {
            Debug.LogError("Unable to generate complete event key");
            return;
        }

        MKPlayerPrefs.SetBool(eventKeyName, true);
        MKPlayerPrefs.Save(true);
    }

    /// <summary>
    /// Key "&lt;name&gt;_EventStartDate". The result is null for a null event, during the failure
    /// backoff or when the server has no value.
    /// </summary>
    public static DateTime? GetSpecialEventStartDateTimeFromServer(SpecialEvent specialEvent)
    {
        string key = GenerateSpecialEventStartDateKey(specialEvent);
        if (string.IsNullOrEmpty(key) == true)
        {
            return null;
        }

        return BetterSingleton<SpecialEventManager>.Instance.GetServerDateTime(key);
    }

    private static string GenerateSpecialEventStartDateKey(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            Debug.LogError("Event is null and can not get server start date key");
            return string.Empty;
        }

        return string.Format("{0}_EventStartDate", specialEvent.name);
    }

    /// <summary>
    /// Key "&lt;name&gt;_EventEndDate", with the same null cases as the start date.
    /// </summary>
    public static DateTime? GetSpecialEventEndDateTimeFromServer(SpecialEvent specialEvent)
    {
        string key = GenerateSpecialEventEndDateKey(specialEvent);
        if (string.IsNullOrEmpty(key) == true)
        {
            return null;
        }

        return BetterSingleton<SpecialEventManager>.Instance.GetServerDateTime(key);
    }

    private static string GenerateSpecialEventEndDateKey(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            Debug.LogError("Event is null and can not get server end date key");
            return string.Empty;
        }

        return string.Format("{0}_EventEndDate", specialEvent.name);
    }

    /// <summary>
    /// Called after a successful lookup: the count goes back to 0 and MaxValue marks no recorded
    /// failure.
    /// </summary>
    private void ResetLastFailedServerCheckSpecialEventDates()
    {
        failedServerCheckSpecialEventDatesAttempts = 0;
        lastFailedServerCheckSpecialEventDates = DateTime.MaxValue;
    }

    /// <summary>
    /// Records the failure in server time, the clock
    /// TimeSinceLastFailedServerCheckSpecialEventDates compares against.
    /// </summary>
    private void SetLastFailedServerCheckSpecialEventDates()
    {
        failedServerCheckSpecialEventDatesAttempts += 1;
        lastFailedServerCheckSpecialEventDates = Utils.Date.GetServerTime();
    }

    /// <summary>
    /// Empty key or an active backoff gives null without asking the server. A null answer is
    /// recorded as a failure; any value resets the failure state.
    /// </summary>
    private DateTime? GetServerDateTime(string key)
    {
        if(string.IsNullOrEmpty(key) == true)
        {
            return null;
        }

        if(CurrentlyDelayingServerCheck() == true)
        {
            return null;
        }

        DateTime? time = Utils.Date.ServerDateTime(key);
        if(time == null)
        {
            SetLastFailedServerCheckSpecialEventDates();
            return null;
        }

        ResetLastFailedServerCheckSpecialEventDates();
        return time;
    }

    /// <summary>
    /// Meaningful only after a failure is recorded; CurrentlyDelayingServerCheck tests for MaxValue
    /// before calling this.
    /// </summary>
    private TimeSpan TimeSinceLastFailedServerCheckSpecialEventDates()
    {
        // The failure time is stored as server time, the clock it is compared against.
        return Utils.Date.GetServerTime() - lastFailedServerCheckSpecialEventDates;
    }

    /// <summary>
    /// Below the maximum count, lookups pause for the delay after each failure. Example: a failure
    /// at 12:00:00 makes calls before 12:00:10 return null. At 5 recorded failures this gives
    /// false, so every call asks the server again until one succeeds.
    /// </summary>
    private bool CurrentlyDelayingServerCheck()
    {
        if(failedServerCheckSpecialEventDatesAttempts >= failedServerCheckSpecialEventDatesMaxAttempts)
        {
            return false;
        }

        return lastFailedServerCheckSpecialEventDates < DateTime.MaxValue && TimeSinceLastFailedServerCheckSpecialEventDates() < new TimeSpan(0, 0, lastFailedServerCheckSpecialEventDatesDelayInSeconds);
    }

    /// <summary>
    /// A request still within its window is skipped. The start is stamped in local time, unlike the
    /// server time used elsewhere. A null config or a finished update clears the stamp so a new
    /// request can go out; every non-null event receives the config data.
    /// </summary>
    public void RequestServerDates()
    {
        if(RequestedServerDates == true)
        {
            return;
        }

        serverConfigRequestDateTime = DateTime.Now;
        TorvaRa.Networking.MKConfig.GetConfig(delegate(TorvaRa.Networking.MKConfig.ConfigData configData)
        {
            if(configData == null)
            {
                serverConfigRequestDateTime = null;
                return;
            }

            SpecialEvent specialEvent = null;
            for(int i = 0; i < SpecialEvents.Count; i++)
            {
                specialEvent = SpecialEvents[i];
                if(specialEvent != null)
                {
                    specialEvent.UpdateWithServerDates(configData);
                }
            }

            serverConfigRequestDateTime = null;
        });
    }

    /// <summary>
    /// Null rewards, missing items and types other than cat, furniture and hat get a preloaded
    /// wrapper built from the safe fallback and the transparent sprite.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetSpecialEventRewardSprite(SpecialEventReward reward, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = ManagedSprite.GetSafeFallback(fallbackSprite);
        if(reward != null && reward.RewardItem != null)
        {
            switch (reward.GetReward().type)
            {
                case PlayerReward.Reward.Cat:
                    return ManagedSprite.GetParameterWrapper((KittyItem)reward.RewardItem, true, safeFallback);
                case PlayerReward.Reward.Furniture:
                    return ManagedSprite.GetParameterWrapper((ShopItem)reward.RewardItem, true, safeFallback);
                case PlayerReward.Reward.Hat:
                    return ManagedSprite.GetParameterWrapper((ShopHatItem)reward.RewardItem, true, safeFallback);
                default:
                    break;
            }
        }

        return new ManagedSprite.ParameterWrapper(safeFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    /// <summary>
    /// A missing RewardItem gives false. Cats are checked by catId, furniture by ItemId and hats
    /// through HatManager; any other type gives false.
    /// </summary>
    public static bool SpecialEventRewardWasCollected(SpecialEventReward reward)
    {
        bool unlocked = false;

        if(reward.RewardItem == null)
        {
            return false;
        }

        switch (reward.GetReward().type)
        {
            case PlayerReward.Reward.Cat:
                unlocked = PlayerKitties.Instance.ContainsKittyId(((KittyItem)reward.RewardItem).Attributes.catId);
                break;
            case PlayerReward.Reward.Furniture:
                unlocked = ItemManager.Instance.GetItemOwned(((ShopItem)reward.RewardItem).ItemId);
                break;
            case PlayerReward.Reward.Hat:
                unlocked = HatManager.Instance.IsHatUnlocked((ShopHatItem)reward.RewardItem);
                break;
            default:
                break;
        }

        return unlocked;
    }

    /// <summary>
    /// True only when an introduction is allowed and the event has not started yet.
    /// </summary>
    private bool CanSpecialEventBeIntroduced(SpecialEvent specialEvent)
    {
        if(specialEvent == null)
        {
            return false;
        }

        return BetterSingleton<SpecialEventManager>.Instance.CanIntroduceSpecialEvent() == true && specialEvent.IsStarted() == false;
    }

    /// <summary>
    /// Return values of both callbacks are not read by CheckEvents.
    /// </summary>
    public delegate bool OnSpecialEventIntroducted(SpecialEvent specialEvent);
    public delegate bool OnSpecialEventConcluded(SpecialEvent specialEvent);

    /// <summary>
    /// Returns true while the ended or splash panel is visible, with no other work. A started,
    /// unfinished event that is not the current one takes priority: its ended panel is shown and
    /// the conclusion callback fires. Otherwise a current event that can be introduced returns
    /// true, with or without a callback. Example: A unfinished, B current shows A's panel and
    /// leaves B for a later call.
    /// </summary>
    public bool CheckEvents(OnSpecialEventIntroducted onSpecialEventIntroduced = null, OnSpecialEventConcluded onSpecialEventConcluded = null)
    {
        if(PanelIsActiveInHieracrhy(EventEndedPanel) == true)
        {
            return true;
        }

        if(PanelIsActiveInHieracrhy(SplashPanel) == true)
        {
            return true;
        }

        SpecialEvent specialEvent = CurrentSpecialEvent;
        SpecialEvent uncompletedEvent = BetterSingleton<SpecialEventManager>.Instance.GetUncompletedEvent();
        if(uncompletedEvent != null && uncompletedEvent != specialEvent)
        {
            EventEndedPanel.Configure(uncompletedEvent);
            EventEndedPanel.Show();

            if(onSpecialEventConcluded != null)
            {
                onSpecialEventConcluded(uncompletedEvent);
            }

            return true;
        }

        if(specialEvent != null)
        {
            if(CanSpecialEventBeIntroduced(specialEvent) == true)
            {
                if(onSpecialEventIntroduced != null)
                {
                    onSpecialEventIntroduced(specialEvent);
                }
                
                return true;
            }
        }

        return false;
    }

    private static bool PanelIsActiveInHieracrhy(Panel panel)
    {
        // A null panel counts as not showing.
        return panel != null && panel.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Loads from "SpecialEvents/Themes/" plus ThemeName; an empty ThemeName gives null, as does a
    /// path where Resources.Load finds no asset.
    /// </summary>
    public static SpecialEventTheme GetSpecialEventTheme(SpecialEvent specialEvent)
    {
        if(specialEvent == null)
        {
            return null;
        }

        SpecialEventTheme theme = null;
        if(string.IsNullOrEmpty(specialEvent.ThemeName) == false)
        {
            theme = Resources.Load<SpecialEventTheme>("SpecialEvents/Themes/" + specialEvent.ThemeName);
        }
        else
        {
            theme = null;
        }

        return theme;
    }

    /// <summary>
    /// Does nothing when disabled or with no current event, which keeps the old cache. It reloads
    /// only when the cache is empty or its asset name differs: a cached "Halloween" theme with
    /// ThemeName "Christmas" triggers a load.
    /// </summary>
    private void LoadCurrentTheme()
    {
        if (IsSpecialEventManagerDisabled)
        {
            return;
        }

        SpecialEvent currentSpecialEvent = CurrentSpecialEvent;
        if(currentSpecialEvent != null)
        {
            if(currentTheme == null || (currentTheme != null && currentTheme.name != currentSpecialEvent.ThemeName))
            {
                currentTheme = GetSpecialEventTheme(currentSpecialEvent);
            }
        }
    }
}
