/*
 * Runs a timed leaderboard adventure event for the player. It keeps one current event and persists
 * that event, the ribbon balance, the item count and the league values in MKPlayerPrefs. It counts
 * challenge items, submits that count as a leaderboard score, caches the sorted leaderboard rows,
 * turns the final rank into a reward tier and gift box, and moves the player one league up or
 * down. Initialize restores the saved event through SetCurrentAdventure, which rewires the
 * item-count observer, the theme and server validation. Server work goes through ServerQuery, one
 * pending request at a time, and a state machine advances every frame once the feature is
 * unlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TorvaRa.Financial;
using TorvaRa.Networking;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Static members reach the live component through the BetterSingleton Instance.
/// IsKittyAdventuresDisabled, CurrentChallenge and GetGiftBoxForRank fall back to disabled or null
/// when no instance exists, while GetLeagueData and the DebugLog helpers read Instance directly.
/// </summary>
public class KittyAdventuresManager : BetterSingleton<KittyAdventuresManager>
{
    /// <summary>
    /// Inspector switch: when set, IsKittyAdventuresDisabled is true, UpdateChallengeStateMachine
    /// does nothing and CanGiveChallengeRewards is false.
    /// </summary>
    [SerializeField] private bool disableKittyAdventures;

    /// <summary>
    /// A missing manager counts as disabled, so callers can use this static check before the
    /// singleton exists.
    /// </summary>
    public static bool IsKittyAdventuresDisabled
    {
        get
        {
            return BetterSingleton<KittyAdventuresManager>.Instance == null || BetterSingleton<KittyAdventuresManager>.Instance.disableKittyAdventures;
        }
    }

    /// <summary>
    /// Together with MaxLeaderboardRank this bounds ValidateRank. Ranks outside 1 to 50 are
    /// clamped, and callers compare the clamped value with the original to spot off-board ranks.
    /// </summary>
    public const int MinLeaderboardRank = 1;

    public const int MaxLeaderboardRank = 50;

    [Header("Player Rewards")]
    const string prefsKey = "KittyAdventures_RibbonAmount";
    /// <summary>
    /// Ribbon balance stored under prefsKey with a default of 0. Initialize replaces it with a
    /// fresh ObservablePrefInt on the same key, and the lazy getter covers any read that comes
    /// earlier.
    /// </summary>
    ObservablePrefInt ribbonAmount;
    public ObservablePrefInt RibbonAmount
    {
        get
        {
            if (ribbonAmount == null)
            {
                ribbonAmount = new ObservablePrefInt(prefsKey, 0);
            }
            return ribbonAmount;
        }
    }

    const string prefsChallengeItemCountKey = "KittyAdventures_CurrentEvent_ChallengeItemCount";
    /// <summary>
    /// Items gathered during the current event, persisted under their own key.
    /// UpdateChallengeItemSubscription attaches ChallengeItemLeaderboardUpdater to this value while
    /// an event is held, and ResetChallengeItems sets it back to 0 when a new server event is
    /// adopted.
    /// </summary>
    ObservablePrefInt challengeItemCount;
    private ObservablePrefInt ChallengeItemCount
    {
        get
        {
            if (challengeItemCount == null)
            {
                challengeItemCount = new ObservablePrefInt(prefsChallengeItemCountKey, 0);
            }
            return challengeItemCount;
        }
    }

    const string prefsPlayersLeagueKey = "KittyAdventures_PlayersLeague";
    /// <summary>
    /// Created lazily by PlayersLeague with BottomLeague as the default, so a fresh install starts
    /// in the bottom league.
    /// </summary>
    ObservablePrefInt playersLeague;

    const string prefsPlayersPreviousLeagueKey = "KittyAdventures_PlayersPreviousLeague";
    /// <summary>
    /// Compared with PlayersLeague by HasChangedLeague. RunLeagueChangeSequence sets it equal to
    /// the current league after asking for the change message.
    /// </summary>
    [SerializeField] private ObservablePrefInt playersPreviousLeague;

    /// <summary>
    /// IntroduceEvent, ClaimAdventureReward and RunUsernameCheck use this as a gate. Panels are
    /// refused when there is no PanelManager or while a ConflictResolverPanel is among the active
    /// panels.
    /// </summary>
    public bool CanShowPanels
    {
        get
        {
            if (Singleton<PanelManager>.Instance == null)
            {
                return false;
            }
            if (Singleton<PanelManager>.Instance.ActivePanels != null && Singleton<PanelManager>.Instance.ActivePanels.Count > 0 && Singleton<PanelManager>.Instance.IsPanelActive<ConflictResolverPanel>())
            {
                return false;
            }
            return true;
        }
    }

    [Header("Current Kitty Adventure Details")]
    const string prefsEventKey = "KittyAdventures_CurrentEvent";
    /// <summary>
    /// Exposes the prefs key of the saved event so other code can look up or remove the same entry.
    /// </summary>
    public static string CurrentAdventureEventString { get { return prefsEventKey; } }
    /// <summary>
    /// Null means no event is held. Only SetCurrentAdventure assigns it, and most getters below
    /// return false, zero or null while it is null.
    /// </summary>
    protected KittyAdventureEvent CurrentAdventureEvent { get; private set; }
    public static KittyAdventureEvent CurrentChallenge
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return null;
            }
            return BetterSingleton<KittyAdventuresManager>.Instance.CurrentAdventureEvent;
        }
    }
    /// <summary>
    /// True when the feature is enabled and an event is held. It does not check whether that event
    /// has started or ended.
    /// </summary>
    public static bool CanGiveChallengeRewards
    {
        get
        {
            return !IsKittyAdventuresDisabled && CurrentChallenge != null;
        }
    }
    /// <summary>
    /// Filled by CheckAdventureStarted when ServerQuery runs CheckChallengeStarted. It keeps the
    /// last result.
    /// </summary>
    private bool currentChallengeStarted;
    public bool CurrentChallengeStarted
    {
        get
        {
            // Offline, the answer comes from the event's own dates. With MinoLio it is the value
            // stored by the last CheckChallengeStarted query.
            if (!IsMinoLioAvailable && CurrentAdventureEvent != null)
            {
                return CurrentAdventureEvent.ChallengeStarted;
            }
            return currentChallengeStarted;
        }
    }
    /// <summary>
    /// The end-side counterpart of currentChallengeStarted, filled by CheckAdventureEnded through
    /// the CheckChallengeEnded query.
    /// </summary>
    private bool currentChallengeEnded;
    public bool CurrentChallengeEnded
    {
        get
        {
            if (!IsMinoLioAvailable && CurrentAdventureEvent != null)
            {
                return CurrentAdventureEvent.ChallengeEnded;
            }
            return currentChallengeEnded;
        }
    }

    /// <summary>
    /// Unlocked once the player level reaches kittyAdventuresIntroductionLevel; for example, level
    /// 12 against an introduction level of 12 unlocks it. Returns false while PlayerLevel or
    /// PlayerDataManager does not exist yet.
    /// </summary>
    public bool KittyAdventuresUnlocked
    {
        get
        {
            if (PlayerLevel.Instance == null || PlayerDataManager.Instance == null)
            {
                return false;
            }
            return (int)PlayerLevel.Instance.Level >= PlayerDataManager.Instance.kittyAdventures.kittyAdventuresIntroductionLevel;
        }
    }

    /// <summary>
    /// Notifications also need the feature unlocked, so ScheduleChallengeNotifications does nothing
    /// for players below the introduction level.
    /// </summary>
    private bool CanSendPlayerNotifications
    {
        get
        {
            return KittyAdventuresUnlocked && Notifications.Instance != null && Notifications.Instance.ActiveAndInitialised;
        }
    }

    public bool CanShowKittyAdventures
    {
        get
        {
            return KittyAdventuresUnlocked;
        }
    }
    /// <summary>
    /// These gates build on one another. Queued needs an event and the feature unlocked, Ready adds
    /// a started event, and Active adds an entered event. The AndAvailable forms also need a
    /// signed-in user. A started event whose leaderboard has not been joined yet is Ready but not
    /// Active.
    /// </summary>
    public bool IsChallengeQueued
    {
        get
        {
            return CurrentAdventureEvent != null && CanShowKittyAdventures;
        }
    }
    public bool IsChallengeReady
    {
        get
        {
            return IsChallengeQueued && CurrentChallengeStarted;
        }
    }
    public bool IsChallengeReadyAndAvailable
    {
        get
        {
            return IsMinoLioAvailable && IsChallengeReady;
        }
    }

    public bool IsChallengeActive
    {
        get
        {
            return IsChallengeReady && ChallengeHasBeenEntered;
        }
    }
    public bool IsChallengeActiveAndAvailable
    {
        get
        {
            return IsMinoLioAvailable && IsChallengeActive;
        }
    }

    public bool CanKittyAdventuresBeIntroduced
    {
        get
        {
            return KittyAdventuresUnlocked && IsChallengeReadyAndAvailable;
        }
    }

    /// <summary>
    /// Zero when no event is held; otherwise the event's own countdown to its end.
    /// TimeRemainingUntilAdventureStarts below does the same for the start.
    /// </summary>
    public TimeSpan AdventureTimeRemaining
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return new TimeSpan();
            }
            return CurrentAdventureEvent.TimeRemainingUntilEnd;
        }
    }

    public TimeSpan TimeRemainingUntilAdventureStarts
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return new TimeSpan();
            }
            return CurrentAdventureEvent.TimeRemainingUntilStart;
        }
    }

    [Header("Server Settings")]
    [SerializeField] private int delayBetweenCheckingForNewEventsInHours = 1;
    private int delayBetweenCheckingForLeaderboardUpdatesInHours = 1;
    public TimeSpan DelayBetweenCheckingForNewEventsInHours
    {
        get
        {
            return new TimeSpan(delayBetweenCheckingForNewEventsInHours, 0, 0);
        }
    }
    public TimeSpan DelayBetweenCheckingForLeaderboardUpdatesInHours
    {
        get
        {
            return new TimeSpan(delayBetweenCheckingForLeaderboardUpdatesInHours, 0, 0);
        }
    }

    /// <summary>
    /// Candidate polling delays, from one day down to one second. CalculateDelay passes them, with
    /// a target date and the server time, to Utils.Date.SelectDelayBasedOnDateTime, which picks
    /// one.
    /// </summary>
    private List<TimeSpan> delayBetweenCheckingForEventTimesList = new List<TimeSpan>
    {
        new TimeSpan(1, 0, 0, 0),
        new TimeSpan(1, 0, 0),
        new TimeSpan(0, 15, 0),
        new TimeSpan(0, 1, 0),
        new TimeSpan(0, 0, 1),
    };
    /// <summary>
    /// Delay before the next start check, derived from the event's start date, and zero when no
    /// event is held. DelayBetweenCheckingForEventEnd does the same from the end date.
    /// </summary>
    public TimeSpan DelayBetweenCheckingForEventStart
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return new TimeSpan();
            }
            return CalculateDelay(CurrentAdventureEvent.StartDate);
        }
    }
    public TimeSpan DelayBetweenCheckingForEventEnd
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return new TimeSpan();
            }
            return CalculateDelay(CurrentAdventureEvent.EndDate);
        }
    }
    const int lookForwardHours = 96;
    /// <summary>
    /// Hours ahead passed to MKEvents.GetActiveEvents, both when adopting an event and when
    /// scheduling notifications: 96 in release builds, 24 in debug builds.
    /// </summary>
    private int LookForwardHours
    {
        get
        {
            if (Debug.isDebugBuild)
            {
                return 24;
            }
            return lookForwardHours;
        }
    }

    /// <summary>
    /// Built lazily by UpdateChallengeStateMachine on the first frame the feature is both enabled
    /// and unlocked, starting in IdleKittyAdventuresState.
    /// </summary>
    private StateMachine challengeStateMachine;

    /// <summary>
    /// "None" until the state machine exists; after that, whatever StateMachine.ToString reports.
    /// </summary>
    public string CurrentEventState
    {
        get
        {
            if (challengeStateMachine == null)
            {
                return "None";
            }
            return challengeStateMachine.ToString();
        }
    }
    private TimeSpan stateMachineDelay = new TimeSpan(0, 0, 1);
    private DateTime lastStateMachineUpdateTime;

    [Header("Challenges")]
    [SerializeField] private KittyAdventuresChallengeTheme defaultChallengeTheme;
    /// <summary>
    /// Matched by ThemeId against the event's ChallengeItem. defaultChallengeTheme covers the case
    /// of no event or no match.
    /// </summary>
    [SerializeField] private List<KittyAdventuresChallengeTheme> challengeThemes;
    private KittyAdventuresChallengeTheme currentChallengeTheme;
    /// <summary>
    /// Recomputed on every SetCurrentAdventure. The getter fills it only when it is still null.
    /// </summary>
    public KittyAdventuresChallengeTheme CurrentChallengeTheme
    {
        get
        {
            if (currentChallengeTheme == null)
            {
                UpdateChallengeTheme();
            }
            return currentChallengeTheme;
        }
    }

    /// <summary>
    /// Feature-wide introduction from the story flow. It is separate from
    /// ChallengeHasBeenIntroduced, which is stored per event.
    /// </summary>
    private bool KittyAdventuresIntroduced
    {
        get
        {
            return StoryMomentManager.Instance.HasCompletedKittyAdventures;
        }
    }

    [Header("Challenge Rewards")]
    [SerializeField] private RewardTierRange defaultRewardTier;
    public RewardTierRange DefaultRewardTier
    {
        get
        {
            return defaultRewardTier;
        }
    }
    [SerializeField] private List<RewardTierRange> rewardTiers;
    /// <summary>
    /// Used when the inspector list is empty. Each rank is an upper bound that
    /// DetermineChallengeReward checks in order: rank 1 gives TierOne, 2 to 3 TierTwo, 4 to 10
    /// TierThree, and 11 to 50 Participation. These entries carry no gift boxes.
    /// </summary>
    private List<RewardTierRange> fallbackRewardTiers = new List<RewardTierRange>
    {
        new RewardTierRange{ tier = RewardGoal.TierOne, rank = 1, giftBox = null },
        new RewardTierRange{ tier = RewardGoal.TierTwo, rank = 3, giftBox = null },
        new RewardTierRange{ tier = RewardGoal.TierThree, rank = 10, giftBox = null },
        new RewardTierRange{ tier = RewardGoal.Participation, rank = KittyAdventuresManager.MaxLeaderboardRank, giftBox = null },
    };

    /// <summary>
    /// Logs an error and returns the fallback tiers whenever rewardTiers is null or has no entries.
    /// </summary>
    private List<RewardTierRange> RewardTiers
    {
        get
        {
            if (rewardTiers == null || rewardTiers.Count < 1)
            {
                DebugLogError("returning fallback reward tiers");
                return fallbackRewardTiers;
            }
            return rewardTiers;
        }
    }

    /// <summary>
    /// A signed-in MKUserID user is what allows the leaderboard, event-list and notification
    /// queries; IsUserCheck lists which queries need one.
    /// </summary>
    public bool IsMinoLioAvailable
    {
        get
        {
            return MKUserID.CurrentUser != null;
        }
    }

    private string playerName = string.Empty;
    /// <summary>
    /// The default server name is returned but never cached, so a real MinoLio name can still be
    /// picked up later.
    /// </summary>
    public string PlayerName
    {
        get
        {
            if (string.IsNullOrEmpty(playerName))
            {
                if (IsMinoLioAvailable)
                {
                    if (string.IsNullOrEmpty(MKUserID.CurrentUser.name))
                    {
                        return PlayerDataManager.Instance.ServerDetails.defaultMinoLioUserName;
                    }
                    playerName = MKUserID.CurrentUser.name;
                }
                else
                {
                    return PlayerDataManager.Instance.ServerDetails.defaultMinoLioUserName;
                }
            }
            return playerName;
        }
    }

    /// <summary>
    /// PlayerName returns playerName whenever it is non-empty, so the comparison holds in that
    /// case. The result therefore depends on whether a local name is cached.
    /// </summary>
    public bool IsPlayerNameValid
    {
        get
        {
            return !string.IsNullOrEmpty(playerName) && string.Compare(playerName, PlayerName) == 0;
        }
    }

    private NameSelectionPanel nameSelectionPanel;
    public NameSelectionPanel NameSelectionPanel
    {
        get
        {
            if (nameSelectionPanel == null)
            {
                nameSelectionPanel = Singleton<PanelManager>.Instance.GetPanel<NameSelectionPanel>();
            }
            return nameSelectionPanel;
        }
    }

    /// <summary>
    /// Starts true and becomes false only once both the game and the current event are marked
    /// introduced. It never goes back to true.
    /// </summary>
    private bool introducingChallenge = true;
    public bool IntroducingChallenge
    {
        get
        {
            if (KittyAdventuresIntroduced && ChallengeHasBeenIntroduced)
            {
                introducingChallenge = false;
            }
            return introducingChallenge;
        }
    }

    [SerializeField]
    [Header("Purchasable Ribbon Rewards")]
    private List<KittyAdventuresReward> adventuresKittyRewards;
    public List<KittyAdventuresReward> AdventuresKittyRewards
    {
        get { return adventuresKittyRewards; }
    }
    [SerializeField] private List<KittyAdventuresReward> adventuresHatRewards;
    public List<KittyAdventuresReward> AdventuresHatRewards
    {
        get { return adventuresHatRewards; }
    }

    /// <summary>
    /// Kitty count persisted under its own key. Initialize loads it, and every assignment through
    /// CurrentKittyCount writes the new value to MKPlayerPrefs at once.
    /// </summary>
    const string prefsKittyCountKey = "KittyAdventures_CurrentKittyCount";
    int currentKittyCount = 0;
    public int CurrentKittyCount
    {
        get { return currentKittyCount; }
        set { currentKittyCount = value; MKPlayerPrefs.SetInt(prefsKittyCountKey, currentKittyCount); }
    }

    [Header("League Management")]
    [SerializeField] AdventureLeagues bottomLeague;
    [SerializeField] AdventureLeagues topLeague = AdventureLeagues.League6;
    [SerializeField] private KittyAdventuresLeague defaultKittyAdventuresLeague;

    AdventureLeagues BottomLeague { get { return bottomLeague; } }
    AdventureLeagues TopLeague { get { return topLeague; } }

    /// <summary>
    /// Stored as the enum's int value, so the order of the AdventureLeagues members decides what a
    /// saved number means. The setter is private, and only Promote and Demote change it.
    /// </summary>
    public AdventureLeagues PlayersLeague
    {
        get
        {
            if (playersLeague == null)
            {
                playersLeague = new ObservablePrefInt(prefsPlayersLeagueKey, (int)BottomLeague);
            }
            return (AdventureLeagues)playersLeague.Value;
        }
        private set
        {
            if (playersLeague == null)
            {
                playersLeague = new ObservablePrefInt(prefsPlayersLeagueKey, (int)BottomLeague);
            }
            playersLeague.Value = (int)value;
        }
    }

    /// <summary>
    /// Same storage pattern as PlayersLeague under its own key, and both default to BottomLeague.
    /// HasChangedLeague is therefore false until the first promotion or demotion.
    /// </summary>
    public AdventureLeagues PlayersPreviousLeague
    {
        get
        {
            if (playersPreviousLeague == null)
            {
                playersPreviousLeague = new ObservablePrefInt(prefsPlayersPreviousLeagueKey, (int)BottomLeague);
            }
            return (AdventureLeagues)playersPreviousLeague.Value;
        }
        private set
        {
            if (playersPreviousLeague == null)
            {
                playersPreviousLeague = new ObservablePrefInt(prefsPlayersPreviousLeagueKey, (int)BottomLeague);
            }
            playersPreviousLeague.Value = (int)value;
        }
    }

    public bool HasChangedLeague { get { return PlayersLeague != PlayersPreviousLeague; } }

    [SerializeField] private List<KittyAdventuresLeague> kittyAdventuresLeagues;
    /// <summary>
    /// Never returns null, so GetLeagueData can search it directly.
    /// </summary>
    private List<KittyAdventuresLeague> KittyAdventuresLeagues
    {
        get
        {
            if (kittyAdventuresLeagues == null)
            {
                kittyAdventuresLeagues = new List<KittyAdventuresLeague>();
            }
            return kittyAdventuresLeagues;
        }
    }

    /// <summary>
    /// Copies the configured bounds from PlayerDataManager on every read. SetLeague uses the
    /// promotion max and the demotion min below.
    /// </summary>
    private MinMaxPair<int> LeaguePromotionRange
    {
        get
        {
            return new MinMaxPair<int>(
                PlayerDataManager.Instance.LeaderboardRanges.PromotionRange.min,
                PlayerDataManager.Instance.LeaderboardRanges.PromotionRange.max
            );
        }
    }

    private MinMaxPair<int> LeagueDemotionRange
    {
        get
        {
            return new MinMaxPair<int>(
                PlayerDataManager.Instance.LeaderboardRanges.DemotionRange.min,
                PlayerDataManager.Instance.LeaderboardRanges.DemotionRange.max
            );
        }
    }

    /// <summary>
    /// Built from MinLeaderboardRank and MaxLeaderboardRank, giving the clamp range 1 to 50 that
    /// ValidateRank uses.
    /// </summary>
    private MinMaxPair<int> LeaderBoardRange
    {
        get
        {
            return new MinMaxPair<int>(
                MinLeaderboardRank,
                MaxLeaderboardRank
            );
        }
    }

    /// <summary>
    /// A reward waits once the event has ended and its RewardClaimed flag is still false. The end
    /// test follows CurrentChallengeEnded, so it uses the event's dates offline and the cached
    /// query result when a user is signed in.
    /// </summary>
    public bool ChallengeRewardAvailableForCollection
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return false;
            }
            return CurrentChallengeEnded && !ChallengeRewardCollected;
        }
    }
    /// <summary>
    /// These per-event flags live on KittyAdventureEvent and reach prefs through
    /// SaveCurrentEventData. Each reads as false when no event is held.
    /// </summary>
    public bool ChallengeRewardCollected
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return false;
            }
            return CurrentAdventureEvent.RewardClaimed;
        }
    }
    public bool ChallengeHasBeenEntered
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return false;
            }
            return CurrentAdventureEvent.EventEntered;
        }
    }
    public bool ChallengeFirstScoreSubmitted
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return false;
            }
            return CurrentAdventureEvent.FirstScoreSubmitted;
        }
    }
    public bool ChallengeHasBeenIntroduced
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return false;
            }
            return CurrentAdventureEvent.EventIntroduced;
        }
    }

    private GiftBoxRevealPanel giftBoxRewardPanel;
    /// <summary>
    /// Fetched from PanelManager on first use and kept. It stays null, and is asked for again,
    /// while no PanelManager exists. KittyAdventuresInfoPanel below follows the same pattern.
    /// </summary>
    private GiftBoxRevealPanel GiftBoxRewardPanel
    {
        get
        {
            if (giftBoxRewardPanel == null && Singleton<PanelManager>.Instance != null)
            {
                giftBoxRewardPanel = Singleton<PanelManager>.Instance.GetPanel<GiftBoxRevealPanel>();
            }
            return giftBoxRewardPanel;
        }
    }

    private KittyAdventuresInfoPanel kittyAdventuresInfoPanel;
    private KittyAdventuresInfoPanel KittyAdventuresInfoPanel
    {
        get
        {
            if (kittyAdventuresInfoPanel == null && Singleton<PanelManager>.Instance != null)
            {
                kittyAdventuresInfoPanel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresInfoPanel>();
            }
            return kittyAdventuresInfoPanel;
        }
    }

    #region Initialization

    protected override bool DestroyGameObject
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Order matters here. ClearAdventureEvent without clearSave detaches the item observer, resets
    /// the theme and clears the validation flags without deleting the save. Then a saved event, if
    /// there is one, is restored through SetCurrentAdventure, which also writes it back and starts
    /// server validation.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        ribbonAmount = new ObservablePrefInt(prefsKey, 0);
        currentKittyCount = MKPlayerPrefs.GetInt(prefsKittyCountKey, 0);

        ClearAdventureEvent();

        AdventureEventData? maybeEvent = LoadCurrentEventData();
        if (maybeEvent.HasValue)
        {
            SetCurrentAdventure(maybeEvent);
        }

        ConfigureDebugOptions();
    }

    /// <summary>
    /// Records a start time and runs the state machine once right away, before the first Update.
    /// </summary>
    private void Start()
    {
        lastStateMachineUpdateTime = DateTime.Now;
        UpdateChallengeStateMachine();
    }

    private void Update()
    {
        UpdateChallengeStateMachine();
    }

    /// <summary>
    /// SaveCurrentEventData writes a one-element JSON array, so element 0 is the saved event.
    /// Returns null when the key is absent.
    /// </summary>
    public AdventureEventData? LoadCurrentEventData()
    {
        if (!MKPlayerPrefs.HasKey(prefsEventKey))
        {
            return null;
        }
        string json = MKPlayerPrefs.GetString(prefsEventKey, string.Empty);
        return JsonHelper.FromJson<AdventureEventData>(json).ToList()[0];
    }
    /// <summary>
    /// Does nothing when no event is held, leaving any earlier save in place. Dates are written
    /// with DateTime.ToString(), so the text follows the current culture's format, and the progress
    /// flags are saved with them.
    /// </summary>
    public void SaveCurrentEventData()
    {
        if (CurrentAdventureEvent == null)
        {
            return;
        }
        string json = JsonHelper.ToJson(
            new AdventureEventData[]
            {
                new AdventureEventData {
                    eventId = CurrentAdventureEvent.EventID,
                    minoLioEventInstanceId = CurrentAdventureEvent.MinoLioEventInstanceId,
                    startDate = CurrentAdventureEvent.StartDate.ToString(),
                    endDate = CurrentAdventureEvent.EndDate.ToString(),
                    challengeItem = CurrentAdventureEvent.ChallengeItem,
                    rewardClaimed = CurrentAdventureEvent.RewardClaimed,
                    eventEntered = CurrentAdventureEvent.EventEntered,
                    firstScoreSubmitted = CurrentAdventureEvent.FirstScoreSubmitted,
                    eventIntroduced = CurrentAdventureEvent.EventIntroduced,
                }
            }
        );
        MKPlayerPrefs.SetString(prefsEventKey, json);
        MKPlayerPrefs.Save(true);
    }

    /// <summary>
    /// Asks for events only when none is held. The answer arrives in SetNextEvent, which clears the
    /// pending request, and returning false lets ServerQuery clear it straight away.
    /// </summary>
    private bool RequestCurrentEventsList()
    {
        if (CurrentAdventureEvent == null)
        {
            MKEvents.GetActiveEvents(LookForwardHours, SetNextEvent);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Caps how many start notifications one scheduling pass sets; the switch below has slots for
    /// three.
    /// </summary>
    [SerializeField]
    private int MaxEventNotificationsCount
    {
        get
        {
            return 3;
        }
    }

    /// <summary>
    /// Set when a scheduling pass sets any notification. After that,
    /// ScheduleChallengeNotificationsServerRequest skips further passes unless it is forced or
    /// MarkNotificationsAsUnscheduled resets this flag.
    /// </summary>
    private bool notificationsScheduled;
    public bool NotificationsScheduled
    {
        get
        {
            return notificationsScheduled;
        }
    }

    public void MarkNotificationsAsUnscheduled()
    {
        notificationsScheduled = false;
    }

    /// <summary>
    /// Callback for MKEvents.GetActiveEvents. It clears the pending request first so later queries
    /// are not blocked, even when it returns early for an empty list or when notifications are
    /// unavailable.
    /// </summary>
    private void ScheduleNotificationsForActiveEvents(List<MKEvent> events)
    {
        ClearPendingServerRequest();
        if (events == null || events.Count < 1)
        {
            return;
        }
        if (!CanSendPlayerNotifications)
        {
            return;
        }
        // The five fixed IDs are cancelled before rescheduling, so a repeated pass replaces the
        // start and end notices rather than adding to them.
        Notifications.Instance.CancelNotification(NotificationID.KittyAdventureChallenge1_Starting);
        Notifications.Instance.CancelNotification(NotificationID.KittyAdventureChallenge1_Ending);
        Notifications.Instance.CancelNotification(NotificationID.KittyAdventureChallenge1_Ended);
        Notifications.Instance.CancelNotification(NotificationID.KittyAdventureChallenge2_Starting);
        Notifications.Instance.CancelNotification(NotificationID.KittyAdventureChallenge3_Starting);
        // Debug builds queue four test notices five minutes out, on IDs that are not cancelled
        // above. ScheduleTestNotification cancels each one before scheduling it.
        if (Debug.isDebugBuild)
        {
            DateTime b = System.DateTime.Now + new TimeSpan(0, 5, 0);
            ScheduleTestNotification(b, "U+1F63B", NotificationID.KittyAdventureChallenge2_Ending);
            ScheduleTestNotification(b, "U+1F49D", NotificationID.KittyAdventureChallenge2_Ended);
			ScheduleTestNotification(b, "U+1F380", NotificationID.KittyAdventureChallenge3_Ending);
            ScheduleTestNotification(b, "U+1F381", NotificationID.KittyAdventureChallenge3_Ended);
        }
        int notificationCount = 0;
        bool scheduledCurrentEventEnd = false;
        foreach (MKEvent e in events)
        {
            if (e == null)
            {
                continue;
            }
            // While an event is held, each pass of the loop schedules that event's end notices
            // again under the same IDs. A server event with the same leaderboard takes the first
            // start slot.
            if (CurrentAdventureEvent != null)
            {
                // The four-hour warning is set only for events longer than four hours, and only if
                // that moment is still ahead. An event ending at 18:00 warns at 14:00, and nothing
                // is set if it is already 15:00.
                if ((CurrentAdventureEvent.EndDate - CurrentAdventureEvent.StartDate).TotalHours > 4)
                {
                    DateTime notificationTime = CurrentAdventureEvent.EndDate - new TimeSpan(4, 0, 0);
                    if (notificationTime > DateTime.Now)
                    {
                        SheduleNotificationWrapper(notificationTime, NotificationID.KittyAdventureChallenge1_Ending);
                        scheduledCurrentEventEnd = true;
                    }
                }

                // The end notice needs more than ten minutes still remaining.
                if ((CurrentAdventureEvent.EndDate - DateTime.Now).TotalMinutes > 10)
                {
                    SheduleNotificationWrapper(CurrentAdventureEvent.EndDate, NotificationID.KittyAdventureChallenge1_Ended);
                    scheduledCurrentEventEnd = true;
                }

                // The server copy of the held event uses Challenge1_Starting. It counts toward the
                // cap when it is more than ten minutes away, and it skips the numbered slots
                // below.
                if (e.leaderboardId == CurrentAdventureEvent.LeaderboardId)
                {
                    DateTime notificationTime = e.start;
                    if ((notificationTime - System.DateTime.Now).TotalMinutes > 10)
                    {
                        SheduleNotificationWrapper(notificationTime, NotificationID.KittyAdventureChallenge1_Starting);
                        notificationCount += 1;
                    }
                    continue;
                }
            }

            // The cap is checked before each further event, and the loop stops once three start
            // notices are set.
            if (notificationCount >= MaxEventNotificationsCount)
            {
                break;
            }
            DateTime nextNotificationTime = e.start;
            // notificationCount picks the slot: the first future event gets Challenge1_Starting,
            // the second Challenge2 and the third Challenge3. If the held event already took slot
            // 1, the next event starts at Challenge2. Events starting within ten minutes are
            // logged and take no slot.
            if ((nextNotificationTime - System.DateTime.Now).TotalMinutes > 10)
            {
                switch (notificationCount)
                {
                    case 0:
                        SheduleNotificationWrapper(nextNotificationTime, NotificationID.KittyAdventureChallenge1_Starting);
                        break;
                    case 1:
                        SheduleNotificationWrapper(nextNotificationTime, NotificationID.KittyAdventureChallenge2_Starting);
                        break;
                    case 2:
                        SheduleNotificationWrapper(nextNotificationTime, NotificationID.KittyAdventureChallenge3_Starting);
                        break;
                    default:
                        break;
                }
                notificationCount += 1;
            }
            else
            {
                MKLog.Log("Not Scheduling kitty adventure challenge notification. Notification would be set for less than 10 minutes from now.", "red");
            }
        }
        // Any start notice or end notice scheduled marks the pass as done.
        if (notificationCount > 0 || scheduledCurrentEventEnd)
        {
            notificationsScheduled = true;
        }
    }

    /// <summary>
    /// The notice text comes from a translation key built from the enum name, for example
    /// Notifications/KittyAdventureChallenge1_Ending/Text.
    /// </summary>
    private void SheduleNotificationWrapper(DateTime dateTime, NotificationID notificationID)
    {
        Notifications.Instance.ScheduleNotification(
            dateTime,
            Translation.Get("Notifications/{0}/Text", notificationID.ToString()),
            notificationID,
            null,
            null,
            -1
        );
    }
    /// <summary>
    /// Acts only in debug builds. It cancels the same ID before scheduling, so repeated passes
    /// replace the test notice.
    /// </summary>
    private void ScheduleTestNotification(DateTime dateTime, string message, NotificationID notificationID)
    {
        if (Debug.isDebugBuild)
        {
            Notifications.Instance.CancelNotification(notificationID);
            Notifications.Instance.ScheduleNotification(
                dateTime,
                string.Format(" TESTING {0} : {1}", notificationID.ToString(), message),
                notificationID
            );
        }
    }

    /// <summary>
    /// Returns false without any query once a pass has succeeded, unless force is set; otherwise it
    /// returns ServerQuery's answer.
    /// </summary>
    public bool ScheduleChallengeNotificationsServerRequest(bool force = false)
    {
        if (!force && notificationsScheduled)
        {
            return false;
        }
        return ServerQuery(ServerQueryCalls.RequestEventsListForNotifications);
    }

    /// <summary>
    /// Issues the asynchronous fetch. Returning false when notifications cannot be sent lets
    /// ServerQuery release the pending request.
    /// </summary>
    private bool ScheduleChallengeNotifications()
    {
        if (CanSendPlayerNotifications)
        {
            MKEvents.GetActiveEvents(LookForwardHours, ScheduleNotificationsForActiveEvents);
            return true;
        }
        return false;
    }

    private void LogPendingServerEvents(List<MKEvent> events)
    {
        if (events == null)
        {
            DebugLogError("No Events");
            return;
        }
        DebugLogErrorFormat("Events count: {0}", events.Count);
        foreach (MKEvent e in events)
        {
            DebugLogErrorFormat("EVENT: {0}", e);
        }
    }

    private void SetNextEvent(List<MKEvent> events)
    {
        SetNextEvent(events, 0);
    }
    /// <summary>
    /// Clears the pending request first, since this is the callback that ends a RequestEventList
    /// query. An active event whose reward is unclaimed is kept. A null list, or an index past its
    /// end, drops the held event, and a negative leaderboardId leaves everything as it is.
    /// </summary>
    private void SetNextEvent(List<MKEvent> events, int index = 0)
    {
        ClearPendingServerRequest();
        if (IsChallengeActive && !CurrentAdventureEvent.RewardClaimed)
        {
            DebugLog("Cancelling Query for new events as still processing current Kitty Adventure");
            return;
        }
        if (events == null || index < 0 || events.Count < index + 1)
        {
            if (events != null)
            {
                DebugLogErrorFormat("No events match the provided index: {0}", index);
            }
            SetCurrentAdventure(null);
            return;
        }
        // Handling the index any different probably means reworking server setup/testing of events
        if (events.Count > index)
        {
            if (events[index].leaderboardId < 0)
            {
                DebugLogError("Invalid Leaderboard Index. Check MinoLio Event is configured as a Leaderboard Event");
                return;
            }
            // The item count goes back to 0 before the new event is set, so the score for the new
            // leaderboard starts from nothing.
            ResetChallenge();
            SetCurrentAdventure(GetAdventureEventData(events[index]));
        }
    }

    /// <return> string eventId, string startDate, string endDate.... </return>
    private AdventureEventData? GetAdventureEventData(MKEvent mkEvent)
    {
        if (mkEvent == null)
        {
            return null;
        }
        return new AdventureEventData
        {
            eventId = mkEvent.name,
            minoLioEventInstanceId = mkEvent.leaderboardId,
            startDate = mkEvent.start.ToString(),
            endDate = mkEvent.end.ToString(),
            challengeItem = mkEvent.TryGetValue("AdventureItem", "Socks"),
            rewardClaimed = false,
            eventEntered = false,
            firstScoreSubmitted = false,
            eventIntroduced = false,
        };
    }

    /// <summary>
    /// Null only clears the in-memory event; the saved copy is removed only by
    /// ClearAdventureEvent(true). A non-null event is saved at once. In both cases the item
    /// observer and theme are updated, both validation flags are reset, and validation runs again
    /// for the new state.
    /// </summary>
    private void SetCurrentAdventure(AdventureEventData? adventureEventData)
    {
        if (adventureEventData == null)
        {
            CurrentAdventureEvent = null;
        }
        else
        {
            CurrentAdventureEvent = new KittyAdventureEvent(adventureEventData);
            SaveCurrentEventData();
        }
        UpdateChallengeItemSubscription(CurrentAdventureEvent != null);
        UpdateChallengeTheme();

        serverValidationOfChallengeCompleted = false;
        serverValidationOfTimeCompleted = false;
        RunChallengeServerValidation();
    }

    /// <summary>
    /// True only after a validation run that had a signed-in user and had LeaderboardUpdate
    /// accepted by ServerQuery.
    /// </summary>
    private bool serverValidationOfChallengeCompleted;
    public bool ServerValidationOfChallengeCompleted
    {
        get
        {
            return serverValidationOfChallengeCompleted;
        }
    }

    private bool serverValidationOfTimeCompleted;
    /// <summary>
    /// The time checks run first and complete synchronously. Because of &amp;&amp;, the end check
    /// runs only if the start check was accepted. A request already pending makes both checks
    /// return false, so the flag stays false for a later run. Returns true only once the
    /// leaderboard step is accepted.
    /// </summary>
    public bool RunChallengeServerValidation()
    {
        if (CurrentAdventureEvent == null)
        {
            DebugLog("ChallengeServerValidation: Manager does not have a Kitty Adventure Cache. Validation not required.");
            return false;
        }
        DebugLog("ChallengeServerValidation: Manager attempting to validate cached Kitty Adventure");

        if (!serverValidationOfTimeCompleted
            && ServerQuery(ServerQueryCalls.CheckChallengeStarted)
            && ServerQuery(ServerQueryCalls.CheckChallengeEnded))
        {
            serverValidationOfTimeCompleted = true;
        }

        // Time validation runs even offline, but leaderboard validation waits for a user.
        // ServerValidationOfChallengeCompleted stays false until a run with MinoLio available
        // succeeds.
        if (!IsMinoLioAvailable)
        {
            DebugLog("ChallengeServerValidation: Delaying Challenge Server Validation until IsMinoLioAvailable");
            return false;
        }

        if (ServerQuery(ServerQueryCalls.LeaderboardUpdate))
        {
            DebugLogFormat("ChallengeServerValidation: Showing {0} Leaderboard", LeaderboardType());
        }
        else
        {
            DebugLogError("ChallengeServerValidation: Unable to update Leaderboard / No Leaderboard to update");
            return false;
        }
        serverValidationOfChallengeCompleted = true;
        return true;
    }

    /// <summary>
    /// A label for logs only; which view applies depends on whether an event is held.
    /// </summary>
    private string LeaderboardType()
    {
        if (CurrentLeaderboard != null)
        {
            return "Current";
        }
        if (PreviousLeaderboard != null)
        {
            return "Previous";
        }
        return "No";
    }

    private void ResetChallenge()
    {
        ResetChallengeItems();
    }

    /// <summary>
    /// Builds a fixed local event with leaderboard 0 and sends it through SetCurrentAdventure, so
    /// it is saved and validated like a real one.
    /// </summary>
    public void CreateFakeAdventureEvent(KittyAdventureEvent adventureEvent = null)
    {
        DebugLogError("No kitty adventures available to start.");
        SetCurrentAdventure(
            new AdventureEventData
            {
                eventId = "fakeEventId",
                minoLioEventInstanceId = 0,
                startDate = "1/10/2019 12:00:00 PM",
                endDate = "1/24/2019 12:00:00 PM",
                challengeItem = "Socks",
                rewardClaimed = false,
                eventEntered = false,
                firstScoreSubmitted = false,
                eventIntroduced = false,
            }
        );
    }

    /// <summary>
    /// Without clearSave the save stays, so the next Initialize restores the event. The debug menu
    /// entry passes true.
    /// </summary>
    public void ClearAdventureEvent(bool clearSave = false)
    {
        if (MKPlayerPrefs.HasKey(prefsEventKey) && clearSave)
        {
            MKPlayerPrefs.DeleteKey(prefsEventKey);
        }
        SetCurrentAdventure(null);
    }

    /// <summary>
    /// Copies the event's own started flag into the cached field that CurrentChallengeStarted reads
    /// while a user is signed in; false when no event is held. CheckAdventureEnded does the same
    /// for the end.
    /// </summary>
    private void CheckAdventureStarted()
    {
        if (CurrentAdventureEvent == null)
        {
            currentChallengeStarted = false;
            return;
        }
        currentChallengeStarted = CurrentAdventureEvent.ChallengeStarted;
    }

    public void CheckAdventureEnded()
    {
        if (CurrentAdventureEvent == null)
        {
            currentChallengeEnded = false;
            return;
        }
        currentChallengeEnded = CurrentAdventureEvent.ChallengeEnded;
    }

    /// <summary>
    /// Called from Start and from every Update. Nothing happens while the feature is disabled or
    /// the player is below the introduction level, so the machine first appears on the frame the
    /// player unlocks the feature.
    /// </summary>
    public void UpdateChallengeStateMachine()
    {
        if (IsKittyAdventuresDisabled || !KittyAdventuresUnlocked)
        {
            return;
        }

        if (challengeStateMachine == null)
        {
            challengeStateMachine = new StateMachine();
            challengeStateMachine.ChangeState(new IdleKittyAdventuresState());
        }
        if (challengeStateMachine != null)
        {
            challengeStateMachine.Update();
        }
    }
    /// <summary>
    /// Ignores null states. The machine must already exist, which takes one
    /// UpdateChallengeStateMachine call after unlock.
    /// </summary>
    public void ChangeChallengeState(KittyAdventuresState state)
    {
        if (state == null)
        {
            return;
        }
        challengeStateMachine.ChangeState(state);
    }

    #endregion

    /// <summary>
    /// A null event and an event whose ChallengeItem matches no ThemeId both get
    /// defaultChallengeTheme.
    /// </summary>
    private KittyAdventuresChallengeTheme GetChallengeTheme(KittyAdventureEvent challenge)
    {
        if (challenge == null)
        {
            return defaultChallengeTheme;
        }
        KittyAdventuresChallengeTheme result = challengeThemes.FirstOrDefault(x => x.ThemeId == challenge.ChallengeItem);

        if (result != null)
        {
            return result;
        }

        return defaultChallengeTheme;
	}
	
    private void UpdateChallengeTheme()
    {
        currentChallengeTheme = GetChallengeTheme(CurrentAdventureEvent);
    }

    /// <summary>
    /// Public setters. Within this class only GivePlayerReward writes them, resetting both to false
    /// when a reward is given.
    /// </summary>
    public bool IsChestRewardClaimed { get; set; }
    public bool IsHatRewardClaimed { get; set; }
    /// <summary>
    /// Set by GivePlayerReward from the tier won; None until a reward is given.
    /// </summary>
    private ClaimableRewardTypes claimableRewardType = ClaimableRewardTypes.None;
    private ClaimableRewardTypes ClaimableRewardType
    {
        get
        {
            return claimableRewardType;
        }
    }

    /// <summary>
    /// True at once for tiers with nothing sequenced, so a Participation reward needs nothing more.
    /// TierOne needs both chest and hat claimed, while TierTwo and TierThree need only the chest.
    /// </summary>
    public bool SequencedPlayerRewardsClaimed
    {
        get
        {
            return HavePlayerRewardsBeenClaimed(claimableRewardType);
        }
    }

    /// <summary>
    /// What must be claimed before SequencedPlayerRewardsClaimed turns true.
    /// </summary>
    public enum ClaimableRewardTypes
    {
        None,
        Chest,
        ChestAndHat
    }

    /// <summary>
    /// Multiple rewards equal multiple gift boxes. Training steps in these will not be honoured if not the first gift box.
    /// </summary>
    private bool HavePlayerRewardsBeenClaimed(ClaimableRewardTypes claimableRewardType)
    {
        if (!HasSequencedPlayerReward(claimableRewardType))
        {
            return true;
        }
        switch (claimableRewardType)
        {
            case ClaimableRewardTypes.Chest:
                return IsChestRewardClaimed;
            case ClaimableRewardTypes.ChestAndHat:
                return IsChestRewardClaimed && IsHatRewardClaimed;
            default:
                DebugLog("Unknown Player Reward Type");
                return false;
        }
    }

    /// <summary>
    /// Only Chest and ChestAndHat carry a sequence to wait for.
    /// </summary>
    private bool HasSequencedPlayerReward(ClaimableRewardTypes claimableRewardType)
    {
        switch (claimableRewardType)
        {
            case ClaimableRewardTypes.Chest:
            case ClaimableRewardTypes.ChestAndHat:
                return true;
            case ClaimableRewardTypes.None:
            default:
                return false;
        }
    }

    /// <summary>
    /// Takes the tier's first gift box, or null if it has none, and maps the tier to a box size and
    /// claim type. TierOne gives Large with chest and hat, TierTwo gives Medium and TierThree gives
    /// Small with a chest, and Participation or any other tier gives a participation box with
    /// nothing to claim.
    /// </summary>
    private bool GivePlayerReward(RewardTierRange rewardTier, int rank)
    {

        DebugLogErrorFormat("Player was awarded the {0} tier giftbox", rewardTier.tier.ToString());
        KittyAdventuresGiftBox giftBox = null;
        if (rewardTier.giftBox != null && rewardTier.giftBox.Count > 0)
        {
            giftBox = rewardTier.giftBox[0];
        }

        IsChestRewardClaimed = false;
        IsHatRewardClaimed = false;

        GiftBoxRevealPanel.GiftBoxType giftBoxType;
        switch (rewardTier.tier)
        {
            case RewardGoal.Participation:
                giftBoxType = GiftBoxRevealPanel.GiftBoxType.Participation;
                claimableRewardType = ClaimableRewardTypes.None;
                break;
            case RewardGoal.TierOne:
                giftBoxType = GiftBoxRevealPanel.GiftBoxType.Large;
                claimableRewardType = ClaimableRewardTypes.ChestAndHat;
                break;
            case RewardGoal.TierTwo:
                giftBoxType = GiftBoxRevealPanel.GiftBoxType.Medium;
                claimableRewardType = ClaimableRewardTypes.Chest;
                break;
            case RewardGoal.TierThree:
                giftBoxType = GiftBoxRevealPanel.GiftBoxType.Small;
                claimableRewardType = ClaimableRewardTypes.Chest;
                break;
            default:
                giftBoxType = GiftBoxRevealPanel.GiftBoxType.Participation;
                claimableRewardType = ClaimableRewardTypes.None;
                break;
        }

        // League and claim state change only inside the callback given to
        // ConfigureWithGiftBoxType. SetLeague runs before RunLeagueChangeSequence, so the message
        // compares the new league with the recorded previous one. With no panel the method returns
        // false, and only the claim flags and type have changed.
        if (GiftBoxRewardPanel != null)
        {
            GiftBoxRewardPanel.ConfigureWithGiftBoxType(giftBox, giftBoxType, () =>
            {
                SetLeague(rank);
                if (CurrentAdventureEvent != null)
                {
                    CurrentAdventureEvent.MarkRewardAsClaimed();
                }
                RunLeagueChangeSequence();

            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Normally shows the info panel once per event, and only after the feature itself has been
    /// introduced. forceIntroduction skips both tests but not CanShowPanels. Marking the event
    /// introduced lets IntroducingChallenge and RunUsernameCheck move on.
    /// </summary>
    public void IntroduceEvent(bool forceIntroduction = false)
    {
        if (!CanShowPanels)
        {
            return;
        }
        if (!forceIntroduction)
        {
            if (ChallengeHasBeenIntroduced)
            {
                return;
            }
            if (!KittyAdventuresIntroduced)
            {
                return;
            }
        }
        DebugLog("Introduce Event");

        DebugLog("Event Introduced");
        if (CurrentAdventureEvent != null)
        {
            KittyAdventuresInfoPanel.ShowWithAdventureEvent(CurrentAdventureEvent);
            CurrentAdventureEvent.MarkAsEventIntroduced();
        }
    }

    /// <summary>
    /// The preloaded sprite's name is the ChallengeItem string itself. A null event or an empty
    /// item gives null.
    /// </summary>
    public static Sprite GetChallengeItemSprite(KittyAdventureEvent kittyAdventureEvent)
    {
        if (kittyAdventureEvent == null)
        {
            return null;
        }
        string challengeItem = kittyAdventureEvent.ChallengeItem;
        if (string.IsNullOrEmpty(challengeItem))
        {
            return null;
        }

        return SpriteManager.GetPreloadedSprite(challengeItem);
    }

    /// <summary>
    /// With an event, the item sprite is used with the given or safe fallback. Without one, the
    /// fallback becomes the main sprite and the transparent sprite becomes its fallback.
    /// </summary>
    public ManagedSprite.ParameterWrapper GetChallengeItemSpriteParameterWrapper(Sprite fallbackSprite = null)
    {
        Sprite fallback = ManagedSprite.GetSafeFallback(fallbackSprite);
        if (CurrentAdventureEvent != null)
        {
            return new ManagedSprite.ParameterWrapper(GetChallengeItemSprite(CurrentAdventureEvent), ManagedSprite.LoadOrigins.Preloaded, fallback);
        }
        return new ManagedSprite.ParameterWrapper(fallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    #region Leaderboard validation

    private DateTime lastLeaderboardJoinRequest = DateTime.MinValue;
    private TimeSpan delaybetweenLeaderboardJoinRequests = new TimeSpan(0, 5, 0);
    /// <summary>
    /// True when at least five minutes have passed since lastLeaderboardJoinRequest; starting from
    /// DateTime.MinValue makes the first test true.
    /// </summary>
    private bool CanCheckLeaderboardJoined
    {
        get
        {
            return System.DateTime.Now - lastLeaderboardJoinRequest > delaybetweenLeaderboardJoinRequests;
        }
    }

    /// <summary>
    /// Observer on ChallengeItemCount, so each change tries to submit the new total. It calls
    /// UpdateLeaderboardScore directly, not through ServerQuery, so the one-request check is not
    /// applied here.
    /// </summary>
    private void ChallengeItemLeaderboardUpdater()
    {
        if (!UpdateLeaderboardScore())
        {
            DebugLogError("Unable to update leaderboard at this time");
        }
    }

    /// <summary>
    /// Needs a signed-in user and a held event that has started, and totals below 1 are not sent.
    /// Example: the first item awarded raises the count to 1, and 1 is submitted to the event's
    /// LeaderboardId.
    /// </summary>
    private bool UpdateLeaderboardScore()
    {
        if (!IsMinoLioAvailable)
        {
            return false;
        }
        if (CurrentAdventureEvent != null && CurrentChallengeStarted)
        {
            if (ChallengeItemCount.Value < 1)
            {
                DebugLogError("Cancelling score submisson: Score is less than 1");
                return false;
            }
            return SubmitLeaderboardScore(CurrentAdventureEvent.LeaderboardId, ChallengeItemCount.Value);
        }
        return false;
    }
    /// <summary>
    /// Joins the leaderboard first when needed, marks the event entered, then submits the score and
    /// marks the first score. It clears the pending request and, after a successful submit,
    /// refreshes the cached leaderboard. Returns true as soon as the check is issued, before any
    /// callback runs.
    /// </summary>
    private bool SubmitLeaderboardScore(int leaderboardId = 0, int score = 404)
    {
        MKLeaderboards.CheckIfJoined(leaderboardId, (bool success) =>
        {
            if (success)
            {
                if (!CurrentAdventureEvent.EventEntered)
                {
                    CurrentAdventureEvent.MarkAsEventEntered();
                }
                MKLeaderboards.SubmitLeaderboardScore(leaderboardId, score, -1, (bool didSubmit) =>
                {
                    DebugLogErrorFormat("ALREADY JOINED: Did submit? {0}", didSubmit);
                    if (didSubmit && !CurrentAdventureEvent.FirstScoreSubmitted)
                    {
                        CurrentAdventureEvent.MarkAsFirstScoreSubmitted();
                    }
                    ClearPendingServerRequest();
                    if (didSubmit)
                    {
                        UpdateLeaderboard();
                    }
                });
            }
            else
            {
                MKLeaderboards.JoinLeaderboard(leaderboardId, (bool hasJoined) =>
                {
                    if (hasJoined)
                    {
                        if (!CurrentAdventureEvent.EventEntered)
                        {
                            CurrentAdventureEvent.MarkAsEventEntered();
                        }
                        MKLeaderboards.SubmitLeaderboardScore(leaderboardId, score, -1, (bool didSubmit) =>
                        {
                            DebugLogErrorFormat("JOINED: Did submit? {0}", didSubmit);
                            if (didSubmit && !CurrentAdventureEvent.FirstScoreSubmitted)
                            {
                                CurrentAdventureEvent.MarkAsFirstScoreSubmitted();
                            }
                            ClearPendingServerRequest();
                            if (didSubmit)
                            {
                                UpdateLeaderboard();
                            }
                        });
                    }
                    else
                    {
                        DebugLogErrorFormat("Unable to join leaderboard: {0}", leaderboardId);
                        ClearPendingServerRequest();
                    }
                });
            }
        });
        return true;
    }

    /// <summary>
    /// Removes the observer before optionally adding it again, so false detaches it and true
    /// re-attaches it.
    /// </summary>
    private void UpdateChallengeItemSubscription(bool subscribe = false)
    {
        ChallengeItemRemoveObserver(ChallengeItemLeaderboardUpdater);
        if (subscribe)
        {
            ChallengeItemAddObserver(ChallengeItemLeaderboardUpdater);
        }
    }

    #endregion

    #region Managed Challenge items

    public void ChallengeItemAddObserver(ValueChangedEvent valueChangedEvent)
    {
        ChallengeItemCount.AddObserver(valueChangedEvent);
    }
    public void ChallengeItemRemoveObserver(ValueChangedEvent valueChangedEvent)
    {
        ChallengeItemCount.RemoveObserver(valueChangedEvent);
    }

    /// <summary>
    /// Counts only between start and end. Mathf.Abs makes negative amounts add too, so -3 adds 3.
    /// Returns false outside that window, and AwardChallengeItems ignores the result.
    /// </summary>
    private bool AddToChallengeItemCount(int amount = 0)
    {
        if (CurrentChallengeStarted && !CurrentChallengeEnded)
        {
            ChallengeItemCount.Value += Mathf.Abs(amount);
            return true;
        }
        return false;
    }

    /// <summary>
    /// If the player has already joined, rows are fetched and passed to the delegate, which clears
    /// the pending request. If not, it joins and marks the event entered but fetches no rows in
    /// this pass, so the cache stays as it was until the next query. Returns true as soon as the
    /// check is issued.
    /// </summary>
    private bool QueryLeaderboard(int leaderboardId, MKLeaderboards.LeaderboardRowsDelegate leaderboardrowDelegate)
    {
        MKLeaderboards.CheckIfJoined(leaderboardId, (bool success) =>
        {
            if (success)
            {
                DebugLogFormat("=== Querying Leaderboard : {0} ===", leaderboardId);
                MKLeaderboards.GetLeaderboard(leaderboardId, leaderboardrowDelegate);
            }
            else
            {

                MKLeaderboards.JoinLeaderboard(leaderboardId, (bool hasJoined) =>
                {
                    if (hasJoined)
                    {
                        DebugLogErrorFormat("==KA== JOINED Leaderboard: {0}", leaderboardId);
                        if (!CurrentAdventureEvent.EventEntered)
                        {
                            CurrentAdventureEvent.MarkAsEventEntered();
                        }
                        ClearPendingServerRequest();
                    }
                    else
                    {
                        DebugLogErrorFormat("Unable to join leaderboard: {0}", leaderboardId);
                        ClearPendingServerRequest();
                    }
                });
            }
        });
        return true;
    }

    /// <summary>
    /// When the cache already belongs to the held event's leaderboard, the refresh goes through
    /// QueryCachedLeaderboard. That stops once the cache was fetched after the end date. Otherwise
    /// the board is fetched and captured as the current one.
    /// </summary>
    private bool QueryCurrentLeaderboard()
    {
        if (CurrentAdventureEvent != null)
        {
            if (cachedLeaderboard != null && CurrentAdventureEvent.LeaderboardId == cachedLeaderboard.leaderboardId)
            {
                return QueryCachedLeaderboard();
            }
            return QueryLeaderboard(CurrentAdventureEvent.LeaderboardId, CaptureCurrentLeaderboard);
        }
        return false;
    }

    private bool QueryCachedLeaderboard()
    {
        if (cachedLeaderboard != null && cachedLeaderboard.CanBeUpdated)
        {
            return QueryLeaderboard(cachedLeaderboard.leaderboardId, CaptureCachedLeaderboard);
        }
        return false;
    }

    /// <summary>
    /// A snapshot of sorted rows, with the server time of the fetch and the leaderboard's end.
    /// CanBeUpdated is true while the last fetch came before the end, so one fetch after the end
    /// stores the final standings and stops further refreshing. For example, with an end at 18:00
    /// and a fetch at 18:05, no further updates follow.
    /// </summary>
    class Leaderboard
    {
        public int leaderboardId;
        public List<MKLeaderboardRow> leaderboard;
        public DateTime lastServerCheckDate;
        public DateTime leaderboardEndDate;

        public Leaderboard() { }

        public bool CanBeUpdated
        {
            get
            {
                return lastServerCheckDate < leaderboardEndDate;
            }
        }
    }

    private Leaderboard cachedLeaderboard;

    private void LogLeaderboard(List<MKLeaderboardRow> leaderboardRows)
    {
        if (leaderboardRows == null)
        {
            DebugLogError("No Leaderboard Rows");
            return;
        }
        DebugLogErrorFormat("LeaderboardRows count: {0}", leaderboardRows.Count);
        foreach (MKLeaderboardRow r in leaderboardRows)
        {
        }
    }
    /// <summary>
    /// Clears the pending request first. A missing event or an empty row list leaves the cache
    /// untouched; otherwise the rows are sorted and stored with the server time and the event's end
    /// date.
    /// </summary>
    private void CaptureCurrentLeaderboard(List<MKLeaderboardRow> leaderboardRows)
    {
        ClearPendingServerRequest();

        if (CurrentAdventureEvent == null)
        {
            DebugLog("No active event for query of leaderboards");
            return;
        }
        if (leaderboardRows == null || leaderboardRows.Count < 1)
        {
            DebugLogError("No Leaderboard Rows");
            return;
        }
        SetCachedLeaderboard(CurrentAdventureEvent.LeaderboardId, SortLeaderboard(leaderboardRows), Utils.Date.GetServerTime(), CurrentAdventureEvent.EndDate);
    }

    /// <summary>
    /// Refreshes the cache under its own id and end date, so it still works after the event has
    /// been dropped.
    /// </summary>
    private void CaptureCachedLeaderboard(List<MKLeaderboardRow> leaderboardRows)
    {
        ClearPendingServerRequest();

        if (cachedLeaderboard == null)
        {
            DebugLog("No cached event for query of leaderboards");
            return;
        }
        if (leaderboardRows == null || leaderboardRows.Count < 1)
        {
            DebugLogError("No Leaderboard Rows");
            return;
        }

        SetCachedLeaderboard(cachedLeaderboard.leaderboardId, SortLeaderboard(leaderboardRows), Utils.Date.GetServerTime(), cachedLeaderboard.leaderboardEndDate);
    }

    /// <summary>
    /// Highest score first, so list index plus 1 is the rank. OrderByDescending is stable, so tied
    /// scores keep the server's order.
    /// </summary>
    private List<MKLeaderboardRow> SortLeaderboard(List<MKLeaderboardRow> leaderboardRows)
    {
        if (leaderboardRows == null)
        {
            return null;
        }
        return leaderboardRows.OrderByDescending(x => x.score).ToList();
    }
    /// <summary>
    /// One cache field serves both views. It counts as current while an event is held and as
    /// previous when none is.
    /// </summary>
    private Leaderboard CurrentLeaderboard
    {
        get
        {
            if (CurrentAdventureEvent == null)
            {
                return null;
            }
            return cachedLeaderboard;
        }
    }
    private Leaderboard PreviousLeaderboard
    {
        get
        {
            if (CurrentAdventureEvent != null)
            {
                return null;
            }
            return cachedLeaderboard;
        }
    }

    /// <summary>
    /// With no event, or with an event queued but not started, the cached board from the last event
    /// is refreshed if there is one. Otherwise the current board is queried, which returns false
    /// when no event is held.
    /// </summary>
    private bool UpdateLeaderboard()
    {
        if (CurrentAdventureEvent == null || ((IsChallengeQueued && !CurrentChallengeStarted)))
        {
            if (cachedLeaderboard != null)
            {
                DebugLog("Showing Previous Leaderboard Results");
                return QueryCachedLeaderboard();
            }
        }
        DebugLog("Showing Current Leaderboard Results");
        return QueryCurrentLeaderboard();
    }

    /// <summary>
    /// force always drops the cache. Otherwise the cache is dropped only when an event is held
    /// whose leaderboard id is 0 or more.
    /// </summary>
    public void ClearCachedLeaderboard(bool force = false)
    {
        if (force)
        {
            cachedLeaderboard = null;
            return;
        }
        if (cachedLeaderboard == null)
        {
            return;
        }
        if (CurrentAdventureEvent == null)
        {
            return;
        }
        if (LeaderboardIdIsValid(CurrentAdventureEvent.LeaderboardId))
        {
            cachedLeaderboard = null;
        }
    }

    public bool LeaderboardIdIsValid(int id)
    {
        return id > -1;
    }

    /// <summary>
    /// CreateLeaderboard returns null for a negative id or no rows, so this call can empty the
    /// cache. If the active panel is the leaderboard panel, it repopulates at once.
    /// </summary>
    private void SetCachedLeaderboard(int leaderboardId, List<MKLeaderboardRow> leaderboardRows, DateTime lastServerCheckDate, DateTime leaderboardEndDate)
    {
        cachedLeaderboard = CreateLeaderboard(leaderboardId, leaderboardRows, lastServerCheckDate, leaderboardEndDate);

        if (Singleton<PanelManager>.Instance == null || Singleton<PanelManager>.Instance.GetActivePanel() == null)
        {
            return;
        }

        KittyAdventuresLeaderboardPanel leaderboardPanel = Singleton<PanelManager>.Instance.GetActivePanel() as KittyAdventuresLeaderboardPanel;
        if (leaderboardPanel != null)
        {
            leaderboardPanel.PopulateItemsUsingEvent();
        }
    }

    private Leaderboard CreateLeaderboard(int leaderboardId, List<MKLeaderboardRow> leaderboardRows, DateTime lastServerCheckDate, DateTime leaderboardEndDate)
    {
        if (leaderboardId < 0 || leaderboardRows == null || leaderboardRows.Count < 1)
        {
            return null;
        }

        return new Leaderboard
        {
            leaderboardId = leaderboardId,
            leaderboard = leaderboardRows,
            lastServerCheckDate = lastServerCheckDate,
            leaderboardEndDate = leaderboardEndDate,
        };
    }

    private void DisplayLeaderboard()
    {
    }

    private bool LeaderboardCacheEmpty
    {
        get
        {
            return cachedLeaderboard == null;
        }
    }

    /// <summary>
    /// Fires a LeaderboardUpdate when asked to, or when nothing is cached, but returns the cache as
    /// it is now. Rows from that query arrive later, so the first call can return null.
    /// </summary>
    public List<MKLeaderboardRow> GetCachedLeaderboard(bool queryServer = false)
    {
        if (queryServer || LeaderboardCacheEmpty)
        {
            ServerQuery(ServerQueryCalls.LeaderboardUpdate);
        }
        if (cachedLeaderboard == null)
        {
            return null;
        }
        return cachedLeaderboard.leaderboard;
    }

    /// <summary>
    /// Rank is the index plus 1, so the top score is rank 1, and a player alone on the board is
    /// rank 1. If the player is not found, FindIndex gives -1 and the result is 0. Without data the
    /// result is -1.
    /// </summary>
    public int GetCurrentLeaderboardRank(bool queryServer = false)
    {
        List<MKLeaderboardRow> leaderboard = GetCachedLeaderboard(queryServer);
        if (leaderboard != null && leaderboard.Count > 0)
        {
            int rank = leaderboard.FindIndex(x => x.user.userId == MKUserID.CurrentUser.userId);
            return rank + 1;
        }
        return -1;
    }

    #endregion

    #region Leagues

    /// <summary>
    /// Lower rank numbers are better. Promotion is checked first, so when the two ranges overlap,
    /// promotion wins. Ranks between the promotion maximum and the demotion minimum keep the player
    /// in the same league, and a rank off the board, such as 0, is never promoted.
    /// </summary>
    private AdventureLeagues SetLeague(int rank)
    {
        // Example with a promotion max of 10 and a demotion min of 40: rank 3 promotes, rank 25
        // stays and rank 45 demotes. Rank 60 clamps to 50, fails the equality test and, since 50
        // is at least 40, demotes.
        int validRank = ValidateRank(rank);
        if (rank == validRank && validRank <= LeaguePromotionRange.max)
        {
            Promote();
        }
        else if (validRank >= LeagueDemotionRange.min)
        {
            Demote();
        }

        return PlayersLeague;
    }
    /// <summary>
    /// Moves exactly one league up and stops at TopLeague, even when TopLeague is set below
    /// League6.
    /// </summary>
    private AdventureLeagues Promote()
    {
        AdventureLeagues currentLeague = PlayersLeague;
        if (currentLeague == TopLeague)
        {
            return currentLeague;
        }

        AdventureLeagues league = currentLeague;
        switch (currentLeague)
        {
            case AdventureLeagues.League1:
                league = AdventureLeagues.League2;
                break;
            case AdventureLeagues.League2:
                league = AdventureLeagues.League3; ;
                break;
            case AdventureLeagues.League3:
                league = AdventureLeagues.League4;
                break;
            case AdventureLeagues.League4:
                league = AdventureLeagues.League5;
                break;
            case AdventureLeagues.League5:
                league = AdventureLeagues.League6;
                break;
            case AdventureLeagues.League6:
            default:
                break;
        }
        PlayersLeague = league;
        return PlayersLeague;
    }
    /// <summary>
    /// Mirror of Promote: one league down, with no change at BottomLeague.
    /// </summary>
    private AdventureLeagues Demote()
    {
        AdventureLeagues currentLeague = PlayersLeague;
        if (currentLeague == BottomLeague)
        {
            return currentLeague;
        }

        AdventureLeagues toLeague = currentLeague;
        switch (currentLeague)
        {
            case AdventureLeagues.League2:
                toLeague = AdventureLeagues.League1;
                break;
            case AdventureLeagues.League3:
                toLeague = AdventureLeagues.League2;
                break;
            case AdventureLeagues.League4:
                toLeague = AdventureLeagues.League3;
                break;
            case AdventureLeagues.League5:
                toLeague = AdventureLeagues.League4;
                break;
            case AdventureLeagues.League6:
                toLeague = AdventureLeagues.League5;
                break;
            case AdventureLeagues.League1:
            default:
                break;
        }
        PlayersLeague = toLeague;
        return PlayersLeague;
    }

    /// <summary>
    /// Clamps into 1 to 50, so 0 becomes 1 and 51 becomes 50. Callers detect off-board ranks by
    /// comparing the result with the input.
    /// </summary>
    private int ValidateRank(int rank)
    {
        return Mathf.Clamp(rank, LeaderBoardRange.min, LeaderBoardRange.max);
    }

    /// <summary>
    /// The previous league is updated after the message is requested, so each change is announced
    /// once. If the message cannot be shown, the change is still recorded.
    /// </summary>
    private void RunLeagueChangeSequence()
    {
        if (HasChangedLeague)
        {
            DebugLog("Player Changed League");
            ShowLeagueChangeSequence(PlayersPreviousLeague, PlayersLeague, PlayerName);
            PlayersPreviousLeague = PlayersLeague;
        }
    }
    /// <summary>
    /// Skipped without notice when PanelManager or the Jude dialogue character item is missing. The
    /// message is formatted with the player name, then the old league name and the new league name.
    /// </summary>
    private void ShowLeagueChangeSequence(AdventureLeagues fromLeague, AdventureLeagues toLeague, string playerName = "")
    {

        if (Singleton<PanelManager>.Instance != null)
        {
            CharacterItem character = CharacterManager.Instance.GetCharacterItemForDialogueCharacter(DialoguePanel.DialogueCharacters.Jude);
            if (character == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(playerName))
            {
                playerName = "Player";
            }

            CustomKittyAttributes customKittyAttributes = PlayerKitties.Instance.Jude;
            Sprite backdrop = SpriteManager.TransparentSprite;
            CharacterMessagePanel.ShowMessage(
                ManagedSprite.GetParameterWrapper(customKittyAttributes, false, backdrop),
                Translation.Get("KittyAdventures/LeagueChange/Generic/Title"),
                string.Format(Translation.Get("KittyAdventures/LeagueChange/Generic/Message"), playerName, GetLeagueData(fromLeague).LeagueName, GetLeagueData(toLeague).LeagueName),
                Translation.Get("Panels/Common/Term/Okay"));
        }
    }

    /// <summary>
    /// Needs a live instance. A league with no configured entry gets defaultKittyAdventuresLeague.
    /// </summary>
    public static KittyAdventuresLeague GetLeagueData(AdventureLeagues league)
    {
        KittyAdventuresLeague leagueData = BetterSingleton<KittyAdventuresManager>.Instance.KittyAdventuresLeagues.FirstOrDefault(x => x.LeagueId == league);
        if (leagueData == null)
        {
            leagueData = BetterSingleton<KittyAdventuresManager>.Instance.defaultKittyAdventuresLeague;
        }
        return leagueData;
    }
#endregion

    /// <summary>
    /// True when the balance covers the amount: with 5 ribbons, an amount of 5 gives true and 6
    /// gives false.
    /// </summary>
    public bool CanSpendRibbon(int amount)
    {
        return ribbonAmount - amount >= 0;
    }

    public void AwardChallengeItems(int amount)
    {
        AddToChallengeItemCount(amount);
    }

    public void ResetChallengeItems()
    {
        ChallengeItemCount.Value = 0;
    }

    public int GetChallengeItemCount()
    {
        return ChallengeItemCount;
    }

    /// <summary>
    /// Checks in this order: an event is held, panels may be shown, and a cached rank exists.
    /// </summary>
    public bool ClaimAdventureReward()
    {
        if (CurrentAdventureEvent == null)
        {
            return false;
        }

        if (!CanShowPanels)
        {
            return false;
        }

        // Uses whatever is cached and does not wait for the server. A rank of 0 for a player
        // missing from the board passes this check and earns the default tier and no promotion.
        int rank = GetCurrentLeaderboardRank();
        if (rank < 0)
        {
            DebugLogError("Unable to contact leaderboard");
            return false;
        }
        return ClaimAdventureReward(rank);
    }

    private bool ClaimAdventureReward(int rank)
    {
        RewardTierRange rewardTier = DetermineChallengeReward(rank, RewardTiers);
        return GivePlayerReward(rewardTier, rank);
    }

    /// <summary>
    /// Off-board ranks get defaultRewardTier. Otherwise the first tier whose rank bound is at least
    /// the player's rank wins, so tiers must be listed by ascending bound. With the fallback tiers,
    /// rank 7 passes 1 and 3 and stops at 10 for TierThree, while 51 clamps to 50 and gets the
    /// default.
    /// </summary>
    private RewardTierRange DetermineChallengeReward(int rank, List<RewardTierRange> rewardTiers)
    {
        int validatedRank = ValidateRank(rank);

        if (rank != validatedRank)
        {
            DebugLog("Invalid Rank passed. Awarding Participation Reward");
            return defaultRewardTier;
        }

        if (rewardTiers == null || rewardTiers.Count < 1)
        {
            return defaultRewardTier;
        }

        for (int i = 0; i < rewardTiers.Count; i++)
        {
            if (validatedRank <= rewardTiers[i].rank)
            {
                return rewardTiers[i];
            }
        }
        return defaultRewardTier;
    }

    public KittyAdventuresGiftBox GetPlayerRewardGiftBox()
    {
        return GetRewardGiftBoxForRank(GetCurrentLeaderboardRank());
    }

    /// <summary>
    /// Returns the first gift box of the tier that DetermineChallengeReward picks for this rank.
    /// </summary>
    public KittyAdventuresGiftBox GetRewardGiftBoxForRank(int rank)
    {
        return DetermineChallengeReward(rank, RewardTiers).giftBox[0];
    }

    public static KittyAdventuresGiftBox GetGiftBoxForRank(int rank)
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance == null)
        {
            return null;
        }
        return BetterSingleton<KittyAdventuresManager>.Instance.GetRewardGiftBoxForRank(rank);
    }

    public RewardTierRange GetChallengeReward(int rank)
    {
        return DetermineChallengeReward(rank, RewardTiers);
    }

    /// <summary>
    /// Registers a debug menu entry that deletes the saved event and drops the held one.
    /// </summary>
    private void ConfigureDebugOptions()
    {
        DebugMenu.Instance.SetFunction("KittyAdventuresManager_ClearCachedChallenge", "Clear Cached Challenge", () =>
        {
            ClearAdventureEvent(true);
        });
    }

    /// <summary>
    /// True only in debug builds, so release builds log nothing through the DebugLog helpers.
    /// </summary>
    private bool VerboseLogging
    {
        get
        {
            if (Debug.isDebugBuild)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Formats only when arguments are given, so a message containing braces but no arguments is
    /// logged as written.
    /// </summary>
    private static string MakeLogMessage(string term, params object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
        {
            return term;
        }

        return string.Format(term, parameters);
    }

    public static void DebugLog(string message)
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance.VerboseLogging)
        {
            MKLog.Log(message);
        }
    }

    public static void DebugLogFormat(string message, params object[] parameters)
    {
        string m = MakeLogMessage(message, parameters);
        DebugLog(m);
    }

    public static void DebugLogError(string message)
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance.VerboseLogging)
        {
            MKLog.LogError(message);
        }
    }

    public static void DebugLogErrorFormat(string message, params object[] parameters)
    {
        string m = MakeLogMessage(message, parameters);
        DebugLogError(m);
    }

    /// <summary>
    /// Zero for no event, or once the given time is past the end; at 16:00 with an 18:00 end it
    /// gives two hours. CalculateTimeUntilEventStarts works the same way with the start.
    /// </summary>
    public static TimeSpan CalculateTimeUntilEventEnds(KittyAdventureEvent kittyAdventureEvent, DateTime dateTime)
    {
        if (kittyAdventureEvent == null)
        {
            return new TimeSpan();
        }
        if (dateTime > kittyAdventureEvent.EndDate)
        {
            return new TimeSpan();
        }
        return kittyAdventureEvent.EndDate - dateTime;
    }
    public static TimeSpan CalculateTimeUntilEventStarts(KittyAdventureEvent kittyAdventureEvent, DateTime dateTime)
    {
        if (kittyAdventureEvent == null)
        {
            return new TimeSpan();
        }
        if (dateTime > kittyAdventureEvent.StartDate)
        {
            return new TimeSpan();
        }
        return kittyAdventureEvent.StartDate - dateTime;
    }

    /// <summary>
    /// Uses server time rather than the device clock when choosing from
    /// delayBetweenCheckingForEventTimesList.
    /// </summary>
    private static TimeSpan CalculateDelay(DateTime dateTimeToCheckFor)
    {
        return Utils.Date.SelectDelayBasedOnDateTime(dateTimeToCheckFor, Utils.Date.GetServerTime(), BetterSingleton<KittyAdventuresManager>.Instance.delayBetweenCheckingForEventTimesList);
    }

    /// <summary>
    /// An empty name is rejected. A valid name is saved to MinoLio if it differs, then the
    /// leaderboard is refreshed so the new name shows up.
    /// </summary>
    public bool SetPlayerName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        playerName = name;
        ValidatePlayerName();
        UpdateLeaderboard();
        return true;
    }

    /// <summary>
    /// Waits until both the feature and the event have been introduced and panels can be shown,
    /// then opens the name selection panel if no name is set.
    /// </summary>
    public bool RunUsernameCheck()
    {
        if (!CanShowPanels)
        {
            return false;
        }
        if (!KittyAdventuresIntroduced || !ChallengeHasBeenIntroduced)
        {
            DebugLog("Cancelling Username Check until Challenge has been introduced");
            return false;
        }
        ValidatePlayerNameWithNameSelectionPanel();
        return true;
    }

    public void ValidatePlayerNameWithNameSelectionPanel()
    {
        ValidatePlayerName(() => NameSelectionPanel.Show());
    }

    public void ValidatePlayerName(Action onPlayerNameRequired = null)
    {
        // A name is asked for only when none has been set locally. If one is set and differs from
        // the MinoLio name, it is pushed to the server.
        if (string.Compare(playerName, PlayerName) != 0 && string.IsNullOrEmpty(playerName))
        {
            // Trace: with no local name and a non-empty user name, the PlayerName call in the test
            // caches that name into playerName, so the second test fails and no prompt appears.
            // With no user name, PlayerName returns the default without caching it, and playerName
            // stays empty.
            if (onPlayerNameRequired != null)
            {
                onPlayerNameRequired();
            }
            DebugLog("Requesting Player User Name");
            return;
        }
        if (!string.IsNullOrEmpty(playerName) && IsMinoLioAvailable && string.Compare(playerName, MKUserID.CurrentUser.name) != 0)
        {
            SavePlayerName();
        }
    }

    /// <summary>
    /// Writes through PlayerName, which returns the local name whenever one is set.
    /// </summary>
    private void SavePlayerName()
    {
        if (!IsMinoLioAvailable)
        {
            return;
        }
        MKUserID.CurrentUser.name = PlayerName;
        MKUserID.SaveUserChanges();
    }

    #region server queries with flow control

    /// <summary>
    /// A single slot: while it holds the name of a ServerQueryCalls value, every other query is
    /// refused until the slot is cleared.
    /// </summary>
    public bool HasPendingServerRequest
    {
        get
        {
            return !string.IsNullOrEmpty(pendingServerRequest);
        }
    }

    public enum ServerQueryCalls
    {
        RequestEventList,
        CheckChallengeStarted,
        CheckChallengeEnded,
        LeaderboardUpdate,
        SubmitLeaderboardScore,
        RequestEventsListForNotifications
    }

    private void ClearPendingServerRequest()
    {
        pendingServerRequest = string.Empty;
    }

    private void SetPendingServerRequest(ServerQueryCalls pendingQuery)
    {
        pendingServerRequest = pendingQuery.ToString();
    }

    private string pendingServerRequest = string.Empty;
    public bool ServerQuery(ServerQueryCalls serverQueryCall)
    {
        // Only RequestEventList, LeaderboardUpdate, SubmitLeaderboardScore,
        // RequestEventsListForNotifications and unknown calls need a signed-in MinoLio user. The
        // start and end checks run offline from the cached event.
        if (IsUserCheck(serverQueryCall) && !IsMinoLioAvailable)
        {
            DebugLogFormat("MinoLio not available. Delaying server query: {0}", serverQueryCall.ToString());
            return false;
        }

        if (HasPendingServerRequest)
        {
            DebugLogErrorFormat("Unable to log request '{0}' until current request '{1}' complete", serverQueryCall.ToString(), pendingServerRequest);
            return false;
        }

        // Set before the handler runs so that callbacks started by the handler can clear it. The
        // two time checks finish synchronously and clear it below.
        SetPendingServerRequest(serverQueryCall);

        bool didSucceed = true;
        bool completeRequest = false;
        switch (serverQueryCall)
        {
            case ServerQueryCalls.RequestEventList:
                didSucceed = RequestCurrentEventsList();
                break;
            case ServerQueryCalls.CheckChallengeStarted:
                completeRequest = true;
                CheckAdventureStarted();
                break;
            case ServerQueryCalls.CheckChallengeEnded:
                completeRequest = true;
                CheckAdventureEnded();
                break;
            case ServerQueryCalls.LeaderboardUpdate:
                didSucceed = UpdateLeaderboard();
                break;
            case ServerQueryCalls.SubmitLeaderboardScore:
                didSucceed = UpdateLeaderboardScore();
                break;
            case ServerQueryCalls.RequestEventsListForNotifications:
                didSucceed = ScheduleChallengeNotifications();
                break;
            default:
                DebugLogFormat("Unmanaged Server Query: {0}", serverQueryCall.ToString());
                if (string.Compare(pendingServerRequest, serverQueryCall.ToString()) == 0)
                {
                    didSucceed = false;
                }
                return false;
        }
        // A false handler result means nothing was issued, so the slot is freed. Asynchronous
        // handlers that did issue a call keep the slot until their callback clears it. The true
        // returned means the request was accepted, not that a server call went out.
        if (!didSucceed || completeRequest)
        {
            ClearPendingServerRequest();
        }
        return true;
    }

    private bool IsUserCheck(ServerQueryCalls serverQueryCall)
    {
        switch (serverQueryCall)
        {
            case ServerQueryCalls.RequestEventList:
            case ServerQueryCalls.LeaderboardUpdate:
            case ServerQueryCalls.SubmitLeaderboardScore:
            case ServerQueryCalls.RequestEventsListForNotifications:
                return true;
            case ServerQueryCalls.CheckChallengeStarted:
            case ServerQueryCalls.CheckChallengeEnded:
                return false;
            default:
                DebugLog("Unknown Server Query : Checking MinoLio Availability");
                return true;
        }
    }
    #endregion

    /// <summary>
    /// Saved as an int in prefs, so reordering these members changes what stored leagues mean.
    /// Promote and Demote step through them with explicit cases.
    /// </summary>
    public enum AdventureLeagues
    {
        League1,
        League2,
        League3,
        League4,
        League5,
        League6
    }

    /// <summary>
    /// GivePlayerReward maps each goal to a gift box size and a claim type.
    /// </summary>
    public enum RewardGoal
    {
        Participation,
        TierOne,
        TierTwo,
        TierThree
    }

    public enum RibbonGiftType
    {
        Participation,
        Small,
        Medium,
        Large
    }
}
