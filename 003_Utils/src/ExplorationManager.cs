/*
 * Keeps the list of cats currently out exploring, saves it as JSON in player prefs, and turns each
 * cat's return into a reward panel. AddExploringCat stamps a return time on the cat and saves the
 * list. While the house is in GameState, Update waits until the game has been ready for 0.7
 * seconds without a break, then passes every cat whose return time has passed to
 * CompleteCatExploration. RemoveExploringCat puts the cat back in its room and shows an
 * ExplorationPanel with either the forced rewards or the output of RandomisedRewards. The per-type
 * find counters and cooldown dates are prefs-backed objects created in Awake, and CheckRewardDates
 * resets them once their cooldown has run out.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using TorvaRa;

using Random = UnityEngine.Random;

public class ExplorationManager : MonoBehaviour
{
	#region Events
	/// <summary>
	/// Receives the cat and the location it is leaving for or coming back from.
	/// </summary>
	public delegate void ExplorationDelegate(CustomKittyAttributes kitty, LocationItem location);
	/// <summary>
	/// Raised by AddExploringCat after the cat has been marked exploring, added to the list and
	/// saved.
	/// </summary>
	public event ExplorationDelegate onCatExplorationStart;
	/// <summary>
	/// Raised at the end of RemoveExploringCat only when the cat's locationObject is not null. It
	/// is not raised when that method returns early because the cat was not in the list or its rig
	/// is already in the room.
	/// </summary>
	public event ExplorationDelegate onCatExplorationEnd;
	#endregion

	#region Properties
	/// <summary>
	/// Set by the first Awake to run; any later instance leaves it unchanged.
	/// </summary>
	public static ExplorationManager Instance { get; private set; }

	/// <summary>
	/// Returns the live list, not a copy, so a change made through it is not saved until
	/// SaveExploringCats next runs.
	/// </summary>
	public List<CustomKittyAttributes> ExploringCats { get { return exploringCats; } }

	/// <summary>
	/// Builds a new list on each read by resolving each cat's location name through
	/// LocationManager. Only cats whose location resolves to an IslandLocationItem are kept, so
	/// unknown names are dropped.
	/// </summary>
	public List<CustomKittyAttributes> ExploringMysteryIslandCats
	{
		get
		{
			List<CustomKittyAttributes> list = new List<CustomKittyAttributes>();

			foreach (CustomKittyAttributes cat in exploringCats)
			{
				LocationItem location = LocationManager.Instance.GetLocationWithName(cat.location);
				if (location != null && location as IslandLocationItem != null)
				{
					list.Add(cat);
				}
			}

			return list;
		}
	}

	public LocationItem.LureCombo LureCombo { get; set; }
	/// <summary>
	/// Supplies the small and medium chances that GetChestTypeFromIslandLure compares against. That
	/// method overwrites it when called with checkLure set to true.
	/// </summary>
	public LuresManager.Lure Lure { get; set; }

	public int SessionLength { get { return sessionLengthInMins; } }
	/// <summary>
	/// RemoveExploringCat uses a non-empty list here in place of randomised rewards for one return,
	/// then sets it to null.
	/// </summary>
	public List<IReward<PlayerReward>> ForcedExplorationRewards { get { return forcedRewards; } set { forcedRewards = value; } }

	public UnlockSpecialPanel CatUnlockSpecialPanel { get; set; }

	/// <summary>
	/// Caps the total number of rewards RandomisedRewards returns for a non-island location. The
	/// fixed rewards use up this allowance before any random ones are added.
	/// </summary>
	private int MaxRewardsFoundThroughExploration
	{
		get
		{
			return 4;
		}
	}

    /// <summary>
    /// Reads a persisted flag. Once every tutorial group is completed, the getter writes the flag
    /// itself, so it stays on from then on even if the tutorial state changes later.
    /// </summary>
    public static bool HardwareRewardsEnabled
    {
        get
        {
            bool value = TorvaRa.MKPlayerPrefs.GetBool(hardwareRewardsEnabledKey, false);
            if (!value && StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                HardwareRewardsEnabled = true;
                return true;
            }
            return value;
        }

        set
        {
            TorvaRa.MKPlayerPrefs.SetBool(hardwareRewardsEnabledKey, true);
        }
    }
	#endregion

	#region Private Serializable Types
	/// <summary>
	/// Inspector data for one reward type: a percentage chance plus an amount range. Value rolls a
	/// new integer on every read with Random.Range, whose upper bound is excluded, so min 2 and max
	/// 5 give 2, 3 or 4.
	/// </summary>
	[Serializable]
	private struct RandomisedRewardData
	{
		public int Percentage { get { return percentage; } }
		public int Value { get { return UnityEngine.Random.Range(min, max); } }

		[SerializeField, Range(0, 100)]
		private int percentage;

		[SerializeField]
		private int min;

		[SerializeField]
		private int max;
	}

	/// <summary>
	/// Inspector data that raises hardware or furniture odds while a matching quest is active.
	/// </summary>
	[Serializable]
	private struct QuestOddsBoost
	{
		public int FindBoost { get { return findBoost; } }
		public int SpecificPercentage { get { return specificPercentage; } }

		// % Boost in chance to find item type on top of normal % chance.
		[SerializeField, Range(0, 100), Tooltip("% Boost in chance to find item type on top of normal % chance.")]
		private int findBoost;

		// % chance of immediately selecting the required item instead of using random selection.
		[SerializeField, Range(0, 100), Tooltip("% chance of immediately selecting the required item instead of using random selection.")]
		private int specificPercentage;
	}

	/// <summary>
	/// One coin bonus tier: a multiplier and a chance for each player-level band.
	/// GetCoinBonusRollMultiplier rolls each tier in turn.
	/// </summary>
	[Serializable]
	public struct RepeatExplorationCoinBonus
	{
		public int Multiplier { get { return multiplier; } }

		/// <summary>
		/// Bands are inclusive at their top: up to 10, 11–20, 21–40, 41–60, 61–80 and above 80.
		/// Level 35 reads chanceTwentyOneToForty, and level 0 or below falls in the first band.
		/// </summary>
		public float GetChanceForLevel(int level)
		{
			if (level <= 10)
			{
				return chanceOneToTen;
			}
			else if (level <= 20)
			{
				return chanceElevenToTwenty;
			}
			else if (level <= 40)
			{
				return chanceTwentyOneToForty;
			}
			else if (level <= 60)
			{
				return chanceFortyOneToSixty;
			}
			else if (level <= 80)
			{
				return chanceSixtyOneToEighty;
			}
			else
			{
				return chanceEightyPlus;
			}
		}

		[SerializeField]
		private int multiplier;

		[SerializeField, Range(0.0f, 1.0f)]
		private float chanceOneToTen;

		[SerializeField, Range(0.0f, 1.0f)]
		private float chanceElevenToTwenty;

		[SerializeField, Range(0.0f, 1.0f)]
		private float chanceTwentyOneToForty;

		[SerializeField, Range(0.0f, 1.0f)]
		private float chanceFortyOneToSixty;

		[SerializeField, Range(0.0f, 1.0f)]
		private float chanceSixtyOneToEighty;

		[SerializeField, Range(0.0f, 1.0f)]
		private float chanceEightyPlus;
	}
	#endregion

	#region Private Constants
	/// <summary>
	/// Key under which SaveExploringCats stores the JSON array of exploring cats.
	/// </summary>
	private const string prefsKey = "ExplorationManager_Collection";
	private const string hardwareRewardsEnabledKey = "ExplorationManager_HardwareRewardsEnabled";

	#endregion

	#region Fields
	[Header("Collections")]
	[SerializeField]
	private List<CustomKittyAttributes> exploringCats;

	private List<IReward<PlayerReward>> rewards;

	[SerializeField]
	private int sessionLengthInMins;

	[Header("Randomised Rewards")]
	[SerializeField]
	private RandomisedRewardData hardwareRewardData;

	[SerializeField]
	private RandomisedRewardData gemRewardData;

	[SerializeField]
	[Header("Quest Boosts")]
	private QuestOddsBoost hardwareQuestBoost;

	[SerializeField]
	private QuestOddsBoost furnitureQuestBoost;

	private List<IReward<PlayerReward>> forcedRewards;

	private const string rareCatsFoundKey = "ExplorationManager_RareCatsFound";
	private const string commonCatsFoundKey = "ExplorationManager_CommonCatsFound";
	private const string furnitureFoundKey = "ExplorationManager_FurnitureFound";
	private const string hatsFoundKey = "ExplorationManager_HatsFound";

	/// <summary>
	/// Find counters that persist across sessions. They are compared directly against integers and
	/// are written through Value.
	/// </summary>
	public ObservablePrefInt rareCatsFound;
	public ObservablePrefInt commonCatsFound;
	public ObservablePrefInt furnitureFound;
	public ObservablePrefInt hatsFound;

	private const string rareCatsFoundDateKey = "ExplorationManager_RareCatsFoundDate";
	private const string commonCatsFoundDateKey = "ExplorationManager_CommonCatsFoundDate";
	private const string furnitureFoundDateKey = "ExplorationManager_FurnitureFoundDate";
	private const string hatsFoundDateKey = "ExplorationManager_HatsFoundDate";

	/// <summary>
	/// DateTime.MaxValue means no cooldown is running. Now minus MaxValue is negative, so the hour
	/// check in CheckRewardDates fails until a find stamps a real time.
	/// </summary>
	public ObservablePrefDateTime rareCatsFoundDate;
	public ObservablePrefDateTime commonCatsFoundDate;
	public ObservablePrefDateTime furnitureFoundDate;
	public ObservablePrefDateTime hatsFoundDate;

	/// <summary>
	/// Seconds of continuous readiness counted by CheckDelayedPanelEvent. Returns are processed
	/// only once this reaches cleanWaitTimeRequired.
	/// </summary>
	private float cleanWaitTimePassed = 0f;
	private const float cleanWaitTimeRequired = 0.7f;

	/// <summary>
	/// When false, CheckRewardDates resets the rare, common and furniture counters on every frame,
	/// so their limits never take effect.
	/// </summary>
	private bool toggleCooldown;

	/// <summary>
	/// Number of successful coin rolls still to go before a coin bonus can be rolled again.
	/// GetCoinBonusRollMultiplier sets it after a bonus hits and counts it down.
	/// </summary>
	public ObservablePrefInt repeatExplorationWaitCount;
	private const string repeatExplorationWaitCountKey = "ExplorationManager_RepeatExplorationWaitCount";

    const string exploringCatsCountPrefsKey = "ExplorationManager_NumberOfCatsSentExploring";
    /// <summary>
    /// Persisted count of cats sent exploring. AddExploringCat raises it only while it is at or
    /// below the configured threshold, so it stops one above that threshold.
    /// </summary>
    private int numberOfCatsSentExploring;

    /// <summary>
    /// Becomes true once the local count reaches the threshold from PlayerDataManager.
    /// GetCatRewards uses it to hold back one particular cat id.
    /// </summary>
    private bool CanFindStCatrick
    {
        get
        {
            return numberOfCatsSentExploring >= PlayerDataManager.Instance.Exploration.NumberOfCatsSentExploring;
        }
    }
    #endregion

    #region Lifecycle
    /// <summary>
    /// Creates the singleton and the prefs-backed counters. The reward methods read these objects,
    /// so they depend on Awake having run.
    /// </summary>
    void Awake()
	{
		// A second instance returns before it creates its own counters or debug toggle.
		if(Instance != null)
		{
			return;
		}

		Instance = this;

		rareCatsFound = new ObservablePrefInt(rareCatsFoundKey, 0);
		commonCatsFound = new ObservablePrefInt(commonCatsFoundKey, 0);
		furnitureFound = new ObservablePrefInt(furnitureFoundKey, 0);
		hatsFound = new ObservablePrefInt(hatsFoundKey, 0);
		// Dates start at MaxValue when nothing is stored, which means no cooldown is running.
		rareCatsFoundDate = new ObservablePrefDateTime(rareCatsFoundDateKey, DateTime.MaxValue);
		commonCatsFoundDate = new ObservablePrefDateTime(commonCatsFoundDateKey, DateTime.MaxValue);
		furnitureFoundDate = new ObservablePrefDateTime(furnitureFoundDateKey, DateTime.MaxValue);
		hatsFoundDate = new ObservablePrefDateTime(hatsFoundDateKey, DateTime.MaxValue);
		repeatExplorationWaitCount = new ObservablePrefInt(repeatExplorationWaitCountKey, 0);

        // Cooldowns are on by default. The debug toggle callback then writes the same flag
        // whenever it changes.
        toggleCooldown = true;
		DebugMenu.Instance.SetToggle("ExplorationManager_ResetRewardsCooldown", "Rewards Cooldown", toggleCooldown, (value) => { toggleCooldown = value; ToggleRewardsCooldown(value); });
	}

	/// <summary>
	/// Loads saved exploring cats, then restores the persisted exploration count, defaulting to 0
	/// when no key exists.
	/// </summary>
	private void Start()
	{
        LoadExploringCats();

        if (!TorvaRa.MKPlayerPrefs.HasKey(exploringCatsCountPrefsKey))
        {
            numberOfCatsSentExploring = 0;
            return;
        }

        numberOfCatsSentExploring = TorvaRa.MKPlayerPrefs.GetInt(exploringCatsCountPrefsKey, 0);
    }
    #endregion

    /// <summary>
    /// True when the active panel is none of the map, dialogue or daily rewards panels.
    /// </summary>
    private bool CanHideMap()
    {
        return Singleton<PanelManager>.Instance.GetActivePanel() != Singleton<PanelManager>.Instance.GetPanel<MapPanel>()
            && Singleton<PanelManager>.Instance.GetActivePanel() != Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>()
            && Singleton<PanelManager>.Instance.GetActivePanel() != Singleton<PanelManager>.Instance.GetPanel<DailyRewardsPanel>();
    }

    private void Update()
    {
        // During the tutorial moment with the given id, the map panel is hidden each frame unless
        // one of the panels checked by CanHideMap is active. This runs before the GameState check,
        // so it applies in every house state.
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted() && StoryMomentManager.Instance.CurrentGroup(false) != null && StoryMomentManager.Instance.CurrentGroup(false).GetCurrentMoment() != null)
        {
            if(StoryMomentManager.Instance.CurrentGroup(false).GetCurrentMoment().MomentId == "FTURushExplorationTwo" && CanHideMap())
            {
                Singleton<PanelManager>.Instance.GetPanel<MapPanel>().Hide();
            }
        }

        // Cooldown resets and returns are handled only while the house state machine is in
        // GameState.
        if (!HouseController.Instance.StateMachine.IsState(typeof(GameState)))
		{
			return;
		}

		CheckRewardDates();
		CheckDelayedPanelEvent();
	}

	private void ToggleRewardsCooldown(bool toggle)
	{
		toggleCooldown = toggle;
	}

	/// <summary>
	/// Ready means no action is being processed, the camera is not on a kitty node, and no anytime
	/// story group is stored, or the stored one is empty.
	/// </summary>
	private bool IsReadyToProcess()
	{
		return !Utils.General.IsProcessingAction() && 
			   MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty && 
			   (!TorvaRa.MKPlayerPrefs.HasKey("Story_Moment_Current_AnyTime_Group") || string.IsNullOrEmpty(TorvaRa.MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty)));
	}

	/// <summary>
	/// Returns cats in batches, at most once per 0.7 seconds of continuous readiness, rather than
	/// on every frame.
	/// </summary>
	private void CheckDelayedPanelEvent()
	{
		if (IsReadyToProcess())
		{
			if (cleanWaitTimePassed >= cleanWaitTimeRequired)
            {
                DateTime now = DateTime.Now;
                // Due cats are collected first because CompleteCatExploration removes them from
                // exploringCats, and removing from a list while a foreach runs over it throws
                // InvalidOperationException.
                List<CustomKittyAttributes> rewardCats = new List<CustomKittyAttributes>();

                foreach(CustomKittyAttributes kitty in exploringCats)
                {
                    // Zero or a negative number means the return time has passed. A cat due 5
                    // seconds ago gives -5 and is returned.
                    double secondsLeft = ((DateTime)kitty.explorationReturn - now).TotalSeconds;
                    if (secondsLeft <= 0)
                    {
                        rewardCats.Add(kitty);
                    }
                }

                foreach(CustomKittyAttributes kitty in rewardCats)
                {
                    CompleteCatExploration( kitty );
                }

                // Restarting the timer after a batch means the next scan waits another 0.7
                // seconds.
                cleanWaitTimePassed = 0f;
            }
			else
			{
				cleanWaitTimePassed += Time.deltaTime;
			}
		}
		else
		{
			// Any frame that is not ready resets the timer, so the wait must be unbroken.
			cleanWaitTimePassed = 0f;
		}
	}

	/// <summary>
	/// Stores the list by reference. The next RemoveExploringCat that creates a panel uses it if it
	/// is not empty.
	/// </summary>
	public void ForceNextRewards(List<IReward<PlayerReward>> forcedRewards)
	{
		this.forcedRewards = forcedRewards;
	}

	/// <summary>
	/// Cats not flagged as exploring are only dropped from the list, with no room restore, rewards
	/// or story trigger.
	/// </summary>
	public void CompleteCatExploration(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}

		TorvaRa.MKLog.Log("ReturnExploringCat");

		if(!kitty.exploring)
		{
			RemoveKittyFromExploringCatsList(kitty);
			return;
		}

		RemoveExploringCat(kitty);

		// Runs after RemoveExploringCat, so the reward panel already exists when the story moment
		// fires.
		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ExplorationComplete);
	}

	/// <summary>
	/// Returns a cat home. It unlocks island state, removes the cat from the list, updates the
	/// stored collection, puts a rig in the room, then shows rewards if allowed and raises
	/// onCatExplorationEnd.
	/// </summary>
	public void RemoveExploringCat(CustomKittyAttributes kitty, bool allowRewards = true)
	{
		if (kitty == null)
		{
			return;
		}

		LocationItem location = kitty.locationObject;
		if((location as IslandLocationItem) != null)
		{
			// This runs before the list check, so the island state is set even when the cat was
			// not in the list.
			LocationManager.Instance.SetIslandLockState(location.Id, true);
		}

		// A cat that is not in the list stops here, so a repeat call does nothing beyond the
		// island step.
		if(!RemoveKittyFromExploringCatsList(kitty))
		{
			return;
		}

		// The collection entry is matched by catId, so the flags are reset on that stored object,
		// which may not be the one passed in, and then saved.
		CustomKittyAttributes attributesObject = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kitty.catId);

		if (attributesObject != null)
		{
			attributesObject.exploring = false;
			attributesObject.placed = true;
			attributesObject.location = null;
			PlayerKitties.Instance.SaveCats(false);
		}

        RoomManager kittyRoomManager = HouseController.Instance.GetRoom(kitty.roomNumber);
        if (kittyRoomManager != null)
        {
            // If a rig with this catId is already in the room, the method returns here, which also
            // skips rewards and the end event.
            bool alreadyInTheRoom = kittyRoomManager.RoomKitties.KittiesInRoom.FirstOrDefault(x => x.Attributes.catId == kitty.catId) != null;
            if (alreadyInTheRoom)
            {
                Debug.LogFormat("Already added to room {0}, ignoring attempt", kitty.roomNumber);
                return;
            }
        }

		// Reuses the existing kitty item's rig when there is one; otherwise a new kitty object is
		// generated and added to the room.
		KittyItem catItem = KittyManager.Instance.GetKittyItem(kitty.catId);
		if (catItem != null)
		{
			catItem.AddKittyRig(HouseController.Instance.GetRoom(kitty.roomNumber), false, kitty);
        }
		else
		{
			GameObject cat = KittyGenerator.Instance.LoadKitty(kitty, false);

			if (cat != null)
			{
				HouseController.Instance.AddCat(cat, HouseController.Instance.GetRoom(kitty.roomNumber));
			}
		}

		if (allowRewards)
		{
            bool isLongDurationExploration = false;
            // A trip of 60 minutes or more from start to return counts as long; the flag is passed
            // to RandomisedRewards.
            double durationInMinutes = ((DateTime)kitty.explorationReturn - (DateTime)kitty.explorationStart).TotalMinutes;
            if (durationInMinutes >= 60)
                isLongDurationExploration = true;
            
			if (location != null)
			{
				TorvaRa.MKLog.Log("Instantiating explorationPanel");
				ExplorationPanel explorationPanel = PanelManager.CreatePanelInstance<ExplorationPanel>(Singleton<PanelManager>.Instance.ScalarParent);

				if (explorationPanel != null)
				{
					// Forced rewards win over random ones. They are cleared only after a panel was
					// created and configured, so if panel creation fails they stay for the next
					// return.
					if (forcedRewards != null && forcedRewards.Count > 0)
					{
						TorvaRa.MKLog.Log("Configuring with forced rewards.");
						explorationPanel.Configure(location, kitty, forcedRewards);
					}
					else
					{
						TorvaRa.MKLog.Log("Configuring with randomized rewards");
						explorationPanel.Configure(location, kitty, RandomisedRewards(kitty, location, isLongDurationExploration));
					}

					forcedRewards = null;
				}
			}
		}

		if (location != null && onCatExplorationEnd != null)
		{
			onCatExplorationEnd(kitty, location);
		}
	}

	/// <summary>
	/// Returns true only when the cat was in the list and was removed, and saves the list after
	/// each removal.
	/// </summary>
	private bool RemoveKittyFromExploringCatsList(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return false;
		}

		if(exploringCats.Contains(kitty))
		{
			exploringCats.Remove(kitty);
			SaveExploringCats();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each of the three counters resets to 0, with its date back at MaxValue, once the count has
	/// reached its limit and the configured hours have passed since its date. All three reset on
	/// every call while toggleCooldown is false. For example, with a count limit of 3 and 24 hours,
	/// after the third stamped find the counter clears 24 hours later.
	/// </summary>
	private void CheckRewardDates()
	{
		DateTime now = DateTime.Now;

		if (( toggleCooldown && rareCatsFound >= PlayerDataManager.Instance.Exploration.RareCatFindCount && (now - rareCatsFoundDate).TotalHours >= PlayerDataManager.Instance.Exploration.RareCatFindDuration) || 
			!toggleCooldown)
		{
			rareCatsFound.Value = 0;
			rareCatsFoundDate.Value = DateTime.MaxValue;
		}

		if ((toggleCooldown && commonCatsFound >= PlayerDataManager.Instance.Exploration.CommonCatFindCount && (now - commonCatsFoundDate).TotalHours >= PlayerDataManager.Instance.Exploration.CommonCatFindDuration) || 
			!toggleCooldown)
		{
			commonCatsFound.Value = 0;
			commonCatsFoundDate.Value = DateTime.MaxValue;
		}

		if ((toggleCooldown && furnitureFound >= PlayerDataManager.Instance.Exploration.FurnitureFindCount && (now - furnitureFoundDate).TotalHours >= PlayerDataManager.Instance.Exploration.FurnitureFindDuration) || 
			!toggleCooldown)
		{
			furnitureFound.Value = 0;
			furnitureFoundDate.Value = DateTime.MaxValue;
		}
	}

	#region Reward Generation Methods
	/// <summary>
	/// Returns an empty list when special events are disabled, the location is null or no event is
	/// current; otherwise it returns the event's exploration rewards of that type for the location.
	/// </summary>
	private List<IReward<PlayerReward>> GetSpecialEventRewardsOfType(PlayerReward.Reward reward, LocationItem location)
	{
		if (SpecialEventManager.IsSpecialEventManagerDisabled || location == null)
		{
			return new List<IReward<PlayerReward>>();
		}
		SpecialEvent currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
		if (currentSpecialEvent == null)
		{
			return new List<IReward<PlayerReward>>();
		}
		return currentSpecialEvent.GetRewardsOfType(reward, SpecialEventManager.RewardGiverType.Exploration, location);
	}

	/// <summary>
	/// Goes through the event's cat rewards in order and skips cats the player already owns. The
	/// first successful roll returns a one-item list. The chance is scaled by the boost: chance 0.1
	/// with boost 0.5 gives 0.15.
	/// </summary>
	private List<IReward<PlayerReward>> GetSpecialEventCatRewards(LocationItem location, float totalChanceBoost)
	{
		List<IReward<PlayerReward>> catRewards = GetSpecialEventRewardsOfType(PlayerReward.Reward.Cat, location);
		List<IReward<PlayerReward>> foundCats = new List<IReward<PlayerReward>>();

		// The foreach casts each item to SpecialEventReward, so every item in the list must be of
		// that type.
		foreach (SpecialEventReward catReward in catRewards)
		{
			if (catReward == null)
			{
				continue;
			}
			if (catReward.Type != PlayerReward.Reward.Cat)
			{
				continue;
			}

			if (PlayerKitties.Instance.ContainsKittyId((catReward.RewardItem as KittyItem).Attributes.catId))
			{
				continue;
			}

			CatReward cat = SpecialEventManager.GenerateCatReward(catReward);
			if (cat == null)
			{
				Debug.Log("Unable to generate Cat Reward from Special Reward");
				continue;
			}

			float chance = cat.Chance + (cat.Chance * totalChanceBoost);
			float randomRoll = UnityEngine.Random.Range(0f, 1f);

			if (randomRoll <= chance)
			{
				foundCats.Add(cat);
				return foundCats;
			}
		}
		return foundCats;
	}

	/// <summary>
	/// Same first-hit roll as the cat version. The furniture is marked owned at the moment it is
	/// found, before the panel shows it.
	/// </summary>
	private List<IReward<PlayerReward>> GetSpecialEventFurnitureRewards(LocationItem location, float totalChanceBoost)
	{
		List<IReward<PlayerReward>> furnitureRewards = GetSpecialEventRewardsOfType(PlayerReward.Reward.Furniture, location);
		List<IReward<PlayerReward>> foundFurniture = new List<IReward<PlayerReward>>();

		foreach (SpecialEventReward furnitureReward in furnitureRewards)
		{
			if (furnitureReward == null)
			{
				continue;
			}
			if (furnitureReward.Type != PlayerReward.Reward.Furniture)
			{
				continue;
			}

			FurnitureReward furniture = SpecialEventManager.GenerateFurnitureReward(furnitureReward);
			if (furniture == null)
			{
				Debug.Log("Unable to generate Furniture Reward from Special Reward");
				continue;
			}

			float chance = furniture.Chance + (furniture.Chance * totalChanceBoost);
			float randomRoll = UnityEngine.Random.Range(0f, 1f);

			if (randomRoll <= chance)
			{
				foundFurniture.Add(furniture);
				ItemManager.Instance.SetItemOwned(furniture.ShopItem);
				return foundFurniture;
			}
		}
		return foundFurniture;
	}

	/// <summary>
	/// Same first-hit roll, but a hat also needs the player's level to be at least its minimum
	/// level. It is unlocked when found.
	/// </summary>
	private List<IReward<PlayerReward>> GetSpecialEventHatRewards(LocationItem location, float totalChanceBoost)
	{
		List<IReward<PlayerReward>> hatRewards = GetSpecialEventRewardsOfType(PlayerReward.Reward.Hat, location);
		List<IReward<PlayerReward>> foundHats = new List<IReward<PlayerReward>>();

		foreach (SpecialEventReward hatReward in hatRewards)
		{
			if (hatReward == null)
			{
				continue;
			}
			if (hatReward.Type != PlayerReward.Reward.Hat)
			{
				continue;
			}

			HatReward hat = SpecialEventManager.GenerateHatReward(hatReward);
			if (hat == null)
			{
				Debug.Log("Unable to generate Hat Reward from Special Reward");
				continue;
			}

			float chance = hat.Chance + (hat.Chance * totalChanceBoost);
			float randomRoll = UnityEngine.Random.Range(0f, 1f);

			if (PlayerLevel.Instance.Level >= hat.HatItem.MinimumLevel && randomRoll <= chance)
			{
				foundHats.Add(hat);
				HatManager.Instance.SetHatUnlocked(hat.HatItem);
				return foundHats;
			}
		}
		return foundHats;
	}

	/// <summary>
	/// Rolls the location's unfound cats in order and returns at most one. When the treat or hat is
	/// incomplete, a luck multiplier above 1 scales the boost, clamped to 1: a boost of 0.4 with
	/// luck 2 gives 0.8, and 0.6 with luck 2 gives 1.0.
	/// </summary>
	private List<IReward<PlayerReward>> GetCatRewards(CustomKittyAttributes kitty, LocationItem location, float totalChanceBoost)
	{
		Debug.LogFormat("GetCatRewards() totalChanceBoost: {0}", totalChanceBoost);
		if(!kitty.IsTreatComplete() || !kitty.IsHatComplete())
		{
			if(kitty.luckMultiplier > 1)
			{
				totalChanceBoost = Mathf.Clamp01(totalChanceBoost * kitty.luckMultiplier);
			}
		}
		Debug.LogFormat("LUCK GetCatRewards() totalChanceBoost: {0}", totalChanceBoost);

		List<IReward<PlayerReward>> foundCats = new List<IReward<PlayerReward>>();

		// Stops once the rare counter has reached the total, since count > total - 1 means count
		// >= total.
		if(rareCatsFound > (PlayerDataManager.Instance.Exploration.RareCatFindTotal - 1))
		{
			TorvaRa.MKLog.Log("Rare cat found limit reached");
			return foundCats;
		}

		if (location != null)
		{
			foreach (CatReward catReward in location.LocationKittiesUnfound)
			{
				KittyItem kittyItem = catReward.KittyItem;
				// The cat with the special id is always skipped while HideStCatrick is set;
				// otherwise it is skipped until CanFindStCatrick is true.
				if(KittyManager.Instance.HideStCatrick)
				{
					if(kittyItem != null && kittyItem.Attributes.catId == PlayerKitties.Instance.StCatrickIdentifier)
					{
						continue;
					}
				}
				else if(kittyItem != null && kittyItem.Attributes.catId == PlayerKitties.Instance.StCatrickIdentifier && !CanFindStCatrick)
                {
                    Debug.LogErrorFormat("St. Patrick cannot be found yet, remaining cats before activation: {0}", PlayerDataManager.Instance.Exploration.NumberOfCatsSentExploring - numberOfCatsSentExploring);
                    continue;
                }

                // The reward object is prepared before the roll, so a failed roll still leaves a
                // new identifier and pending info on it.
                catReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
				catReward.GenerateUniqueIdentifier();
				catReward.SetPendingRewardInfo(catReward.KittyItem.Attributes.catId, 1);

				float chance = catReward.Chance + (catReward.Chance * totalChanceBoost);
				float randomRoll = Random.Range(0f, 1f);

				if (randomRoll <= chance)
				{
					foundCats.Add(catReward);
					// Each rare find counts toward the limit and stamps the date that starts its
					// cooldown.
					rareCatsFound.Value += 1;
					rareCatsFoundDate.Value = DateTime.Now;
				}
				if(foundCats.Count > 0)
				{
					break;
				}
			}
		}
		return foundCats;
	}

	/// <summary>
	/// Picks a gender uniformly from every value of the enum, since the integer Random.Range
	/// excludes its upper bound, and generates fresh attributes for it.
	/// </summary>
	private CustomKittyAttributes CreateCommonCat()
	{
		Array values = System.Enum.GetValues(typeof(KittyController.Gender));
		KittyController.Gender randomGender = (KittyController.Gender)values.GetValue(Random.Range(0, values.Length));

		return KittyGenerator.Instance.GenerateNewKittyAttributes(randomGender, string.Empty, true);
	}

	private CatReward GetCommonCatReward()
	{
		// Random.Range(0, 100) gives 0 to 99, so the chance is exactly 15% above level 8 and 40%
		// at level 8 or below.
		bool canFindCat = Random.Range(0, 100) < (PlayerLevel.Instance.Level.Value > 8 ? 15 : 40);
		TorvaRa.MKLog.Log("Common cat rewards");

		// The common cooldown date is stamped only when the counter lands exactly on the total.
		if (canFindCat && commonCatsFound < PlayerDataManager.Instance.Exploration.CommonCatFindTotal)
		{
			CatReward catReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, source: "Exploration"), CreateCommonCat(), Singleton<PanelManager>.Instance.ScalarParent);
			catReward.IsCommon = true;
			catReward.SetPendingRewardInfo(catReward.Kitty.catId, 1);
			commonCatsFound.Value += 1;

			if(commonCatsFound == PlayerDataManager.Instance.Exploration.CommonCatFindTotal)
			{
				commonCatsFoundDate.Value = DateTime.Now;
			}

			return catReward;
		}

		TorvaRa.MKLog.Log("Common cat found limit reached");
		return null;
	}

	/// <summary>
	/// Returns a hardware reward or null. An active hardware quest adds its boost, capped at 100.
	/// Because the roll is 0 to 99 compared with &lt;=, a percentage of 30 passes on 31 of the 100
	/// values.
	/// </summary>
	private HardwareReward GetHardwareReward(LocationItem location)
	{
		int chanceValue = hardwareRewardData.Percentage;

		HardwareRequestQuestFactory.HardwareRequestQuest quest = 
			Singleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<HardwareRequestQuestFactory.HardwareRequestQuest>();
		if (quest != null)
		{
			chanceValue = Mathf.Min(chanceValue + hardwareQuestBoost.FindBoost, 100);
		}

		if (UnityEngine.Random.Range(0, 100) <= chanceValue)
		{
			MaterialItem hardwareItem = null;
			// With a quest active, a second roll may pick the quest's hardware by name. If that
			// roll fails or the name is not found, a random item from all hardware is used.
			if (quest != null &&
				UnityEngine.Random.Range(0, 100) <= hardwareQuestBoost.SpecificPercentage)
			{
				hardwareItem = HardwareManager.Instance.GetHardwareItemWithName(quest.HardwareName);
			}

			if (hardwareItem == null)
			{
				hardwareItem = HardwareManager.Instance.AllHardware.RandomItem();
			}

			int amount = hardwareRewardData.Value;

			HardwareReward hardwareReward = 
				new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, amount, source: "Exploration"), hardwareItem,
									location);
			hardwareReward.SetPendingRewardInfo(hardwareItem.MaterialKey, amount);
			return hardwareReward;
		}
		return null;
	}

	/// <summary>
	/// Returns null for a null cat or a failed chance roll. Otherwise a base amount is rolled for
	/// the player's level and each multiplier adds its own extra on top. Base 100 with bonus 2,
	/// lures 1.5 and treat 1 gives 100 + 100 + 50 + 0 = 250, which is then floored.
	/// </summary>
	private CoinReward GetCoinReward(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return null;
		}

		if (UnityEngine.Random.Range(0, 100) <= PlayerDataManager.Instance.Exploration.CoinRewardChance)
		{
			TorvaRa.MKLog.Log("Player successfull rolled to receive a coin reward", "yellow");
			MinMaxPair<int> coinMinMaxRange = new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.GetMinCoinsForLevel(PlayerLevel.Instance.Level.Value),
																  PlayerDataManager.Instance.Exploration.GetMaxCoinsForLevel(PlayerLevel.Instance.Level.Value));
      
			// Only called after a successful coin roll, so the bonus wait counter goes down only
			// on turns that actually give coins.
			float coinBonusMultiplier = GetCoinBonusRollMultiplier();
			float luresMultiplier = kitty.LuresChanceModifier;
			float treatMultiplier = kitty.coinMultiplier;
			int coin = Random.Range(coinMinMaxRange.min, coinMinMaxRange.max);

			TorvaRa.MKLog.Log("Min coin: " + coinMinMaxRange.min + ". Max coin: " + coinMinMaxRange.max + ". Random: " + coin, "yellow");
			TorvaRa.MKLog.Log("coinBonusMultiplier: " + coinBonusMultiplier + ". luresMultiplier: " + luresMultiplier + ". treatMultiplier: " + treatMultiplier, "yellow");

			float coinMultiplierAddition = (coin * coinBonusMultiplier) - coin;
			float luresMultiplierAddition = (coin * luresMultiplier) - coin;
			float treatsMultiplierAddition = (coin * treatMultiplier) - coin;
			TorvaRa.MKLog.Log("coinMultiplierAddition: " + coinMultiplierAddition + ". luresMultiplierAddition: " + luresMultiplierAddition + ". treatsMultiplierAddition: " + treatsMultiplierAddition, "yellow");

			float totalCoin = coin + coinMultiplierAddition + luresMultiplierAddition + treatsMultiplierAddition;
			TorvaRa.MKLog.Log("Total Coin Reward: " + Mathf.FloorToInt(totalCoin), "yellow");
			CoinReward coinReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, Mathf.FloorToInt(totalCoin), source: "Exploration"));
			coinReward.SetPendingRewardInfo("Coins", Mathf.FloorToInt(totalCoin));
			return coinReward;
		}

		TorvaRa.MKLog.Log("Player FAILED rolled to receive a coin reward", "yellow");
		return null;
	}

	/// <summary>
	/// While a wait is pending, counts it down and returns 1. Otherwise it rolls every bonus tier
	/// in order, the last tier that hits sets the multiplier, and each hit restarts the wait at the
	/// configured minimum.
	/// </summary>
	private float GetCoinBonusRollMultiplier()
	{
		float finalMultiplier = 1;

		if (repeatExplorationWaitCount > 0)
		{
			repeatExplorationWaitCount.Value--;
			TorvaRa.MKLog.Log("Player must wait " + repeatExplorationWaitCount + " more explore returns before receiving another bonus", "yellow");
		}
		else
		{
			foreach (RepeatExplorationCoinBonus bonus in PlayerDataManager.Instance.Exploration.RandomExplorationCoinBonuses)
			{
				float random = UnityEngine.Random.Range(0.0f, 1.0f);
				TorvaRa.MKLog.Log("Random roll for " + bonus.Multiplier + "x: " + random, "yellow");

				if (random <= bonus.GetChanceForLevel((int)PlayerLevel.Instance.Level))
				{
					finalMultiplier = bonus.Multiplier;

					TorvaRa.MKLog.Log("Successful roll for " + bonus.Multiplier + "x bonus", "yellow");
					repeatExplorationWaitCount.Value = PlayerDataManager.Instance.Exploration.RandomExplorationCoinBonusMinimumWait;
				}
			}

			if (finalMultiplier == 1)
			{
				TorvaRa.MKLog.Log("Unsucessful bonus rolls", "yellow");
			}
		}

		return finalMultiplier;
	}

	/// <summary>
	/// Same 0 to 99 &lt;= roll as hardware. The amount comes from gemRewardData.Value.
	/// </summary>
	private GemReward GetGemRewards()
	{
		if (UnityEngine.Random.Range(0, 100) <= gemRewardData.Percentage)
		{
			int amount = gemRewardData.Value;
			GemReward gemReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, amount, source: "Exploration"));

			gemReward.SetPendingRewardInfo("Gems", Mathf.FloorToInt(amount));
			return gemReward;
		}

		return null;
	}

	/// <summary>
	/// First, an active furniture quest may directly award the location's matching furniture, and
	/// this does not check the furniture limit. Then, if the limit is not reached, an overall
	/// chance roll and a tier roll pick one random furniture item.
	/// </summary>
	private List<IReward<PlayerReward>> GetFurnitureRewards(LocationItem location, float totalChanceBoost, CustomKittyAttributes kitty)
	{
		TorvaRa.MKLog.Log("GetFurnitureRewards");

		List<IReward<PlayerReward>> foundFurniture = new List<IReward<PlayerReward>>();

		TorvaRa.MKLog.Log("GetFurnitureRewards: Quest check");
		AcquireFurnitureQuestFactory.AcquireFurnitureQuest furnitureQuest
			= Singleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<AcquireFurnitureQuestFactory.AcquireFurnitureQuest>();
		if (furnitureQuest != null && location != null)
		{
			FurnitureReward requiredFurnitureReward
				= location.LocationFurniture.FirstOrDefault(x => x.ShopItem.ItemId == furnitureQuest.FurnitureID);

			if (requiredFurnitureReward != null &&
				UnityEngine.Random.Range(0, 100) <= furnitureQuestBoost.SpecificPercentage)
			{
				requiredFurnitureReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
				requiredFurnitureReward.FoundExploring = true;
				requiredFurnitureReward.GenerateUniqueIdentifier();
				requiredFurnitureReward.SetPendingRewardInfo(requiredFurnitureReward.ShopItem.ItemId, 1);
				foundFurniture.Add(requiredFurnitureReward);
				furnitureFound.Value += 1;

				// The furniture cooldown date is stamped only once the counter is above 1.
				if (furnitureFound > 1)
				{
					furnitureFoundDate.Value = DateTime.Now;
				}
			}
		}
		TorvaRa.MKLog.Log("GetFurnitureRewards: Quest check complete.");

		if (furnitureFound > (PlayerDataManager.Instance.Exploration.FurnitureFindTotal - 1))
		{
			TorvaRa.MKLog.Log("Furniture found limit reached");
			return foundFurniture;
		}

		// Furniture is grouped into tiers by its own chance. With a low threshold of 0.1, a tier
		// roll of 0.05 picks items with a chance of 0.1 or less, 0.2 picks items above low and up
		// to medium, and 0.5 picks items above medium.
		if (location != null && UnityEngine.Random.Range(0f, 1f) <= PlayerDataManager.Instance.Exploration.FurnitureRewardChance)
		{
			List<FurnitureReward> furnitureRewards;
			float randomRoll = UnityEngine.Random.Range(0f, 1f);

			if (randomRoll <= PlayerDataManager.Instance.Exploration.FurnitureLowFindChance)
			{
				furnitureRewards = location.LocationFurniture.Where(x => x.Chance <= PlayerDataManager.Instance.Exploration.FurnitureLowFindChance).ToList();
			}
			else if (randomRoll <= 0.286f)
			{
				furnitureRewards = location.LocationFurniture.Where(
					x => x.Chance > PlayerDataManager.Instance.Exploration.FurnitureLowFindChance &&
					x.Chance <= PlayerDataManager.Instance.Exploration.FurnitureMediumFindChance).ToList();
			}
			else
			{
				furnitureRewards = location.LocationFurniture.Where(x => x.Chance > PlayerDataManager.Instance.Exploration.FurnitureMediumFindChance).ToList();
			}

			// An empty tier gives no furniture even though both rolls passed.
			if (furnitureRewards.Count == 0)
			{
				return foundFurniture;
			}

			FurnitureReward randomFurniture = furnitureRewards.RandomItem();
            randomFurniture.Parent = Singleton<PanelManager>.Instance.ScalarParent;
			randomFurniture.FoundExploring = true;
			randomFurniture.GenerateUniqueIdentifier();
			randomFurniture.SetPendingRewardInfo(randomFurniture.ShopItem.ItemId, 1);

			foundFurniture.Add(randomFurniture);
			furnitureFound.Value += 1;

			if (furnitureFound > 1)
			{
				furnitureFoundDate.Value = DateTime.Now;
			}
		}

		return foundFurniture;
	}

	/// <summary>
	/// Turns the lure modifier into a candy lure index through integer division: a modifier of 1.5
	/// gives 50 / 8 = 6. The small and medium chances are then compared cumulatively to choose the
	/// small, medium or large drop range.
	/// </summary>
	MinMaxPair<int> GetDropRatesFromCandyLure(CustomKittyAttributes kitty, LocationItem location = null)
	{
		float randomChance = Random.Range(0f, 1f);
		LuresManager.Lure candyLure = Singleton<CandyManager>.Instance.GetChancesForCandyLure((int)((kitty.LuresChanceModifier - 1f) * 100) / 8);

		if (randomChance < candyLure.smallLureChance)
		{
			return new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.MinSmallCandyDropRate, PlayerDataManager.Instance.Exploration.MaxSmallCandyDropRate);
		}
		else if (randomChance < candyLure.smallLureChance + candyLure.mediumLureChance)
		{
			return new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.MinMediumCandyDropRate, PlayerDataManager.Instance.Exploration.MaxMediumCandyDropRate);
		}
		else
		{
			return new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.MinLargeCandyDropRate, PlayerDataManager.Instance.Exploration.MaxLargeCandyDropRate);
		}
	}

	/// <summary>
	/// Adds one candy reward only when special events are enabled, a location is given, and the
	/// current event has met its level requirement and started. The +1 makes the configured max
	/// reachable.
	/// </summary>
	public List<IReward<PlayerReward>> GetCandyRewards(CustomKittyAttributes kitty, LocationItem location, float totalChanceBoost)
	{
		List<IReward<PlayerReward>> foundCandy = new List<IReward<PlayerReward>>();

		if(SpecialEventManager.IsSpecialEventManagerDisabled || location == null)
		{
			return foundCandy;
		}

		SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
		if (!SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements(specialEvent) ||
			!SpecialEventManager.IsSpecialEventStarted(specialEvent))
		{
			return foundCandy;
		}

		MinMaxPair<int> dropRates = GetDropRatesFromCandyLure(kitty, location);
		int amount = Random.Range(dropRates.min, dropRates.max + 1);

		CandyReward candyReward = new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, amount, source: "Exploration"), amount);
		foundCandy.Add(candyReward);

		return foundCandy;
	}

	/// <summary>
	/// Returns a fixed drop of 1 or 0. The chance is the base ribbon chance times the modifier's
	/// excess over 1: base 0.05 with a modifier of 3 gives 0.1, and a modifier of 1 gives 0.
	/// </summary>
	MinMaxPair<int> GetDropRatesFromRibbonLure(CustomKittyAttributes kitty, LocationItem location)
	{
        float ribbonBaseChance = 0.05f;

        if (PlayerDataManager.Instance != null)
            ribbonBaseChance = PlayerDataManager.Instance.RewardRateMinMax.RibbonChance;

        float chance = ribbonBaseChance * (kitty.LuresChanceModifier - 1);
        float randomChance = Random.Range(0f, 1f);

		if (randomChance < chance)
		{
			return MinMaxPair<int>.ValueNotRange(1);
		}

		return MinMaxPair<int>.ValueNotRange(0);
	}

	MinMaxPair<int> GetDropRatesFromChallengeItemLure(CustomKittyAttributes kitty, LocationItem location)
	{
		return LureRewardManager.Instance.GetChallengeItemDropRates(kitty.LuresChanceModifier);
	}

	/// <summary>
	/// Returns an empty list for a missing location or cat, a modifier of 0 or below, or a rolled
	/// amount of 0; otherwise it returns one ribbon reward.
	/// </summary>
	public List<IReward<PlayerReward>> GetRibbonRewards(CustomKittyAttributes kitty, LocationItem location)
	{
        List<IReward<PlayerReward>> foundRibbons = new List<IReward<PlayerReward>>();
        if (location == null || kitty == null || kitty.LuresChanceModifier <= 0.0f)
        {
            return foundRibbons;
        }

        MinMaxPair<int> dropRates = GetDropRatesFromRibbonLure(kitty, location);
        int amount = Random.Range(dropRates.min, dropRates.max + 1);

        if (amount < 1)
		{
			return foundRibbons;
		}

		RibbonReward ribbon = new RibbonReward(new PlayerReward(PlayerReward.Reward.Ribbon, amount, source: "Exploration"), amount);
		foundRibbons.Add(ribbon);

		return foundRibbons;
	}

	/// <summary>
	/// Always adds one challenge item reward for a valid cat and location, with the amount rolled
	/// inclusively from the lure reward manager's range.
	/// </summary>
	public List<IReward<PlayerReward>> GetChallengeItemRewards(CustomKittyAttributes kitty, LocationItem location)
	{
		List<IReward<PlayerReward>> rewards = new List<IReward<PlayerReward>>();
		if (location == null || kitty == null)
		{
			return rewards;
		}

		MinMaxPair<int> dropRates = GetDropRatesFromChallengeItemLure(kitty, location);
		int amount = Random.Range(dropRates.min, dropRates.max + 1);

		ChallengeItemReward challengeItemReward = 
			new ChallengeItemReward(new PlayerReward(PlayerReward.Reward.ChallengeItem, amount, source: "Exploration"), amount);

		rewards.Add(challengeItemReward);

		return rewards;
	}

	/// <summary>
	/// Picks a chest size from one roll. With small 0.6 and medium 0.3, a roll under 0.6 gives
	/// small, under 0.9 gives medium, and anything else gives large. With checkLure set, Lure is
	/// first replaced by the chances for the location's island lure, so a location is needed in
	/// that case.
	/// </summary>
	public KittyChestsManager.KittyChestType GetChestTypeFromIslandLure(LocationItem location = null, bool checkLure = false)
	{
		float randomChance = Random.Range(0f, 1f);

		if (checkLure)
		{
			Lure = LuresManager.Instance.LureChances[PlayerLures.Instance.GetLure(location.Id).island];
		}

		if (randomChance < Lure.smallLureChance)
		{
			return KittyChestsManager.KittyChestType.Small;
		}
		else if (randomChance < Lure.smallLureChance + Lure.mediumLureChance)
		{
			return KittyChestsManager.KittyChestType.Medium;
		}
		else
		{
			return KittyChestsManager.KittyChestType.Large;
		}
	}

	/// <summary>
	/// Awards exactly one chest for a location, records it as found in the chests manager and
	/// refreshes the map's chest cells.
	/// </summary>
	private List<IReward<PlayerReward>> GetChestRewards(LocationItem location, float totalChanceBoost)
	{
		List<IReward<PlayerReward>> foundChests = new List<IReward<PlayerReward>>();

		if (location != null)
		{
			KittyChestsManager.KittyChestType chestType = GetChestTypeFromIslandLure(location, true);

			ChestReward chestReward = new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 0, source: "Exploration"), chestType, foundExploring: true);

			foundChests.Add(chestReward);

			Singleton<KittyChestsManager>.Instance.UpdateChest(new KittyChestsManager.KittyChestItem { chestType = chestType, foundState = KittyChestsManager.ChestFoundStates.Found });

			Singleton<PanelManager>.Instance.GetPanel<MapPanel>().UpdateChestCells();
		}

		return foundChests;
	}

	/// <summary>
	/// Hats are offered only after both tutorial flags are set. The location's hats are rolled in
	/// order, the first hit ends the loop, and that hat is unlocked and counted.
	/// </summary>
	private List<IReward<PlayerReward>> GetHatRewards(LocationItem location, float totalChanceBoost, CustomKittyAttributes kitty)
	{
		TorvaRa.MKLog.Log("GetHatRewards");

		float chance;
		float randomRoll;
		List<IReward<PlayerReward>> foundHats = new List<IReward<PlayerReward>>();

		// Only allow Hats rewards if the Item Collection FTU tutorials have been completed
		if (!StoryMomentManager.Instance.HasCompletedLuckySpin ||
			!StoryMomentManager.Instance.HasCompletedHatsFtu)
		{
			return foundHats;
		}

		if (location != null)
		{
			foreach (HatReward hatReward in location.LocationHats)
			{
				if (hatReward == null || hatReward.HatItem == null)
				{
					continue;
				}

				hatReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
				hatReward.FoundExploring = true;
				hatReward.GenerateUniqueIdentifier();
				hatReward.SetPendingRewardInfo(hatReward.HatItem.ItemId, 1);

				chance = hatReward.Chance + (hatReward.Chance * totalChanceBoost);
				randomRoll = UnityEngine.Random.Range(0f, 1f);
				if (PlayerLevel.Instance.Level >= hatReward.HatItem.MinimumLevel && randomRoll <= chance)
				{
					foundHats.Add(hatReward);
					HatManager.Instance.SetHatUnlocked(hatReward.HatItem);
					hatsFound.Value++;

					// The hats cooldown date is stamped only once the counter is above 1.
					if (hatsFound > 1)
					{
						hatsFoundDate.Value = DateTime.Now;
					}
				}
				if (foundHats.Count > 0)
				{
					break;
				}
			}
		}
		return foundHats;
	}

	/// <summary>
	/// XP is always given. A value is rolled with the upper bound excluded and scaled by the cat's
	/// multiplier: min 10 and max 20 give 10 to 19, and 14 × 1.5 rounds to 21.
	/// </summary>
	private XPReward GetXPReward(CustomKittyAttributes kitty)
	{
		MinMaxPair<int> xpMinMaxRange = new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.GetMinXPForLevel(PlayerLevel.Instance.Level.Value),
															PlayerDataManager.Instance.Exploration.GetMaxXPForLevel(PlayerLevel.Instance.Level.Value));

		int xp = Random.Range(xpMinMaxRange.min, xpMinMaxRange.max);
		int totalXP = Mathf.RoundToInt(xp * kitty.xpMultiplier);

		TorvaRa.MKLog.Log("Min xp: " + xpMinMaxRange.min + ". Max xp: " + xpMinMaxRange.max + ". Random: " + xp, "yellow");
		TorvaRa.MKLog.Log("kitty.xpMultiplier: " + kitty.xpMultiplier, "yellow");
		TorvaRa.MKLog.Log("Total XP Reward: " + Mathf.FloorToInt(totalXP), "yellow");

		XPReward xpReward = new XPReward(new PlayerReward(PlayerReward.Reward.XP, totalXP, source: "Exploration"));
		xpReward.SetPendingRewardInfo("XP", totalXP);
		return xpReward;
    }

    /// <summary>
    /// Island locations return a single chest and add no pending items. Elsewhere, the coin, candy,
    /// challenge and ribbon rewards are always kept, and the random rewards fill whatever room is
    /// left under the cap of 4. Every returned reward is then registered as a pending item.
    /// </summary>
    private List<IReward<PlayerReward>> RandomisedRewards(CustomKittyAttributes kitty, LocationItem location, bool timerChance = false)
	{
		List<IReward<PlayerReward>> fixedRewards = new List<IReward<PlayerReward>>();

		// The boost is the location's maximum bonus, or 0.5 when there is no location, times the
		// lure modifier: a bonus of 0.2 with a modifier of 1.5 gives 0.3.
		float totalChanceBoost = (location == null ? 0.5f : location.MaximumChanceBonusPercentage) * kitty.LuresChanceModifier;

		// If its a mystery cat island, we only want to return a single chest item
		if (location as IslandLocationItem != null)
		{
			fixedRewards.AddRange(GetChestRewards(location, totalChanceBoost));

			return fixedRewards;
		}

		CoinReward coinReward = GetCoinReward(kitty);

		if (coinReward != null)
		{
			fixedRewards.Add(coinReward);
		}

		if (SpecialEventManager.CanGiveSpecialEventRewards)
		{
			fixedRewards.AddRange(GetCandyRewards(kitty, location, totalChanceBoost));
		}

		if (KittyAdventuresManager.CanGiveChallengeRewards)
		{
			fixedRewards.AddRange(GetChallengeItemRewards(kitty, location));
			fixedRewards.AddRange(GetRibbonRewards(kitty, location));
		}

		// If coin, candy, challenge item and ribbon all drop, 4 - 4 = 0 and no random rewards are
		// rolled.
		int maxRewards = MaxRewardsFoundThroughExploration - fixedRewards.Count;
		if (maxRewards <= 0)
		{
			return fixedRewards;
		}

		List<IReward<PlayerReward>> randomRewards = new List<IReward<PlayerReward>>();

		List<IReward<PlayerReward>> catRewards = GetCatRewards(kitty, location, totalChanceBoost);
		randomRewards.AddRange(catRewards);

		// A common cat is tried only when no rare cat was found, so at most one cat comes from
		// these two calls.
		if (catRewards.Count == 0)
		{
			CatReward commonCatReward = GetCommonCatReward();
			if (commonCatReward != null)
			{
				randomRewards.Add(commonCatReward);
			}
		}

		randomRewards.AddRange(GetFurnitureRewards(location, totalChanceBoost, kitty));

		randomRewards.AddRange(GetHatRewards(location, totalChanceBoost, kitty));

		// XP is always added to the random list, but the trim below can still remove it.
		randomRewards.Add(GetXPReward(kitty));

		GemReward gemReward = GetGemRewards();
		if (gemReward != null)
		{
			randomRewards.Add(gemReward);
		}

          if (HardwareRewardsEnabled)
          {
               HardwareReward hardwareReward = GetHardwareReward(location);
               if (hardwareReward != null)
               {
                    randomRewards.Add(hardwareReward);
               }
          }
          
          // Shuffles by random sort keys and keeps the first maxRewards items. With room for 2 and
          // 5 candidates, 2 are picked at random.
          if (randomRewards.Count > maxRewards)
		{
			System.Random rnd = new System.Random();
			randomRewards = randomRewards.OrderBy(x => rnd.Next()).Take(maxRewards).ToList();
		}

		fixedRewards.AddRange(randomRewards);


		// The foreach casts each reward to BaseReward to read the identifiers used for the pending
		// entry.
		foreach (BaseReward reward in fixedRewards)
		{
			HouseController.Instance.PendingManager.AddPendingItem(reward.UniqueIdentifier, reward.RewardIdentifier, reward.RewardAmount, PendingManager.PendingType.Exploration, reward.GetReward().type);
		}

		return fixedRewards;
	}

	/// <summary>
	/// Returns an empty list when special events cannot be shown or none is current; otherwise it
	/// returns the event's forced rewards for the location, converted from special event rewards.
	/// </summary>
	private List<IReward<PlayerReward>> GetSpecialEventForcedRewardsForLocation(LocationItem location)
	{
		List<IReward<PlayerReward>> forcedRewards = new List<IReward<PlayerReward>>();

		if (!BetterSingleton<SpecialEventManager>.Instance.CanShowSpecialEvents())
		{
			return forcedRewards;
		}

		SpecialEvent currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
		if (currentSpecialEvent == null)
		{
			return forcedRewards;
		}

		forcedRewards = currentSpecialEvent.GetForcedRewards(location);

		forcedRewards = SpecialEventManager.ConvertFromSpecialEventRewards(forcedRewards);

		return forcedRewards;
	}
	#endregion

	/// <summary>
	/// Adds a percentage, rounded up: an amount of 10 with 25 gives 10 + ceil(2.5) = 13.
	/// </summary>
	private int AdjustedMultiplier(int amount, float multiplier)
	{
		return amount + Mathf.CeilToInt(amount * (multiplier / 100f));
	}

	#region Kitty              
	/// <summary>
	/// Matches cats by room number string and returns a new list.
	/// </summary>
	public List<CustomKittyAttributes> GetExploringCatsFromRoom(string roomNumber)
	{
		return exploringCats.Where(x => x.roomNumber.Equals(roomNumber)).ToList();
	}

	/// <summary>
	/// A cat already in the list is ignored. The order is: mark the cat exploring, add it to the
	/// list, save the collection, save the list, then raise the start event.
	/// </summary>
	public void AddExploringCat(CustomKittyAttributes kitty, LocationItem location, float forcedExplorationDuration = 0f)
	{
		if (exploringCats.Contains(kitty))
		{
			return;
		}

		DateTime completionTime;
		// Island visit times are treated as minutes and other locations as seconds. A forced
		// duration above 0, always in minutes, replaces either one.
		if ((location as IslandLocationItem) != null)
		{
			//Note: Minutes for islands
			completionTime = DateTime.Now.AddMinutes(location.GetRandomVisitTime());
		}
		else
		{
			//Note: Seconds for other locations
			completionTime = DateTime.Now.AddSeconds(location.GetRandomVisitTime());
		}

		if (forcedExplorationDuration > 0)
		{
			completionTime = DateTime.Now.AddMinutes(forcedExplorationDuration);
		}

		kitty.placed = false;
		kitty.SetExploring(true, completionTime, location);
		exploringCats.Add(kitty);
        PlayerKitties.Instance.SaveCats(false);

        SaveExploringCats();

        if (onCatExplorationStart != null)
        {
            onCatExplorationStart(kitty, location);
        }
        
        // With a threshold of 5, the count goes up until it reaches 6 and then stays there, which
        // keeps CanFindStCatrick true from 5 onward.
        if (numberOfCatsSentExploring <= PlayerDataManager.Instance.Exploration.NumberOfCatsSentExploring)
        {
            numberOfCatsSentExploring++;
            TorvaRa.MKPlayerPrefs.SetInt(exploringCatsCountPrefsKey, numberOfCatsSentExploring);
            TorvaRa.MKPlayerPrefs.Save();
        }
    }

	/// <summary>
	/// Replaces the list only when saved data exists; otherwise the inspector list is kept.
	/// </summary>
	private void LoadExploringCats()
	{
		if (!TorvaRa.MKPlayerPrefs.HasKey(prefsKey))
		{
			return;
		}

		string catJson = TorvaRa.MKPlayerPrefs.GetString(prefsKey, string.Empty);

		exploringCats = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(catJson));
	}
	/// <summary>
	/// Writes the whole list as a JSON array and saves prefs right away, so every add or remove is
	/// stored at once.
	/// </summary>
	private void SaveExploringCats()
	{
		string catJson = JsonHelper.ToJson(exploringCats.ToArray());
		TorvaRa.MKPlayerPrefs.SetString(prefsKey, catJson);
		TorvaRa.MKPlayerPrefs.Save();
	}
	#endregion

	#region Location
	/// <summary>
	/// Matches cats by location id string; cats with no location are excluded.
	/// </summary>
	public List<CustomKittyAttributes> GetExploringCatsForLocation(LocationItem location)
	{
		return exploringCats.Where(x => x.location != null && x.location == location.Id).ToList();
	}
	#endregion
}
