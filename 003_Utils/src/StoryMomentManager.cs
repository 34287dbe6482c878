/*
 * Drives tutorial and story moment groups. It persists in player prefs which group is current,
 * with one slot for tutorial groups and one for anytime groups, and which groups are complete. It
 * routes triggers to the current group. On Start it resumes a saved tutorial group or, failing
 * that, starts the first incomplete WelcomeFTU group. TriggerGroup starts a group only when its
 * slot is empty, and GroupComplete marks the group done and empties the slot so a later trigger
 * can start the next one. Other code reaches the manager through the static Instance set in Awake.
 */
using TorvaRa;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manager for the story and tutorial moment groups.
/// Contains all entries in the story or tutorial if applicable
/// </summary>
public class StoryMomentManager : MonoBehaviour
{
    public enum MomentTypes
    {
        Dialogue,
        Letter,
        Picture,
        Object
    }

    public enum AnytimeMomentTriggers
    {
        NONE,
        Level6,
        FindPersonalityCat,
        FindHardware,
        GiveawayGeneric,
        FullHouse,
        LuckySpin,
		AdditionalSlots,
        MysteryIsland,
        Hats,
        Halloween,
        Candy,
        IntroduceChristmasEvent,
        FoundChallengeItem,
        LeaderboardUpdate,
        AdventureEventEnded,
        IntroduceEaster,
    }

    public enum MomentTriggers
    {
        Instant,
        RoomRenovated,
        QuestComplete,
        ZoomedToRoom,
        FurniturePlacementStarted,
        FurniturePlaced,
        KittyUseFurniture,
        KittyDropOnFurniture,
        PlayerLevelUp,
        OpenKeepsake,
        ViewKeepsake,
        GoToVisitingCat,
        AddVisitingCatToCollection,
        AddCollectionCatToHouse,
        CameraRotated,
        CameraZoomed,
        RenovatePopupShown,
        KittyMenuShown,
        EnterKittyCam,
        KittyExplorationShown,
        KittySentExploring,
        ExplorationComplete,
        RoomRenovateStarted,
        AnyTime,
        AddVisitingCatToHouse,
        NotificationsPanelShown,
        AddSpecialCatToHouse,
        KittyRenamed,
        QuestReadyForCollection,
        ReachLevelFour,
        ReachLevelSix,
		NONE,
        GiveTreat,
        FinishTreat,
        AdoptedCat,
        LoopDismissed,
        MI1_Introduction,
        MI2_LureIntro,
        MI3_Exploration,
        MI4_CardRewards,
        MI5_AssignCards,
        MI6_LevelUp,
        H1_Introduction,
        H2_Found,
        Storage,
        KA1_Introduction,
        KA2_Leaderboard,
        KA3_RibbonShop,
    }

    public enum MomentGroupTriggers
    {
        WelcomeFTU,
        WelcomeFTUPartTwo,
        LuckySpin,
        MysteryIsland,
        IntroduceHats,
        KittyAdventures,
    }

    /// <summary>
    /// Prefix for the per-group completion keys; the HasCompleted properties build keys from this
    /// prefix plus a group id.
    /// </summary>
    private const string completedGroupsPref = "Completed_Moment_Groups_";

    /// <summary>
    /// Completion flags keyed by group id, defaulting to false; callers treat a null entry as not
    /// complete.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefBool, bool> completedMomentGroups = new ObservablePrefDictionary<ObservablePrefBool, bool>(completedGroupsPref, false);
    
    private const string currentGroupPref = "Story_Moment_Current_Group";
    /// <summary>
    /// Saved id of the active tutorial group; an empty string means none is active.
    /// </summary>
    private ObservablePrefString currentGroupId;

    private const string currentAnyTimeGroupPref = "Story_Moment_Current_AnyTime_Group";
    /// <summary>
    /// Saved id of the active anytime group, kept apart from the tutorial slot.
    /// </summary>
    private ObservablePrefString currentAnyTimeGroupId;

    [SerializeField]
    private List<StoryMomentGroup> storyMomentGroups;
    [SerializeField]
    private StoryMomentGroupAnyTime anytimeStoryMomentGroup;
    [SerializeField]
    private ObjectMomentCamera objectMomentCamera;

    public ObservablePrefString CurrentGroupId { get { return currentGroupId; } }
    public ObservablePrefString CurrentAnyTimeGroupId { get { return currentAnyTimeGroupId; } }
    public static StoryMomentManager Instance { get; private set; }

    public List<StoryMomentGroup> StoryMomentGroups { get { return storyMomentGroups; } }
    public StoryMomentGroupAnyTime AnyTimeStoryMomentGroup { get { return anytimeStoryMomentGroup; } }
    public ObjectMomentCamera ObjectMomentCamera { get { return objectMomentCamera; } }

    /// <summary>
    /// Passed to the first group continuation or moment trigger after launch, then cleared by that
    /// call.
    /// </summary>
    private bool firstMomentAfterRestart = true;

    public static event Action onMomentComplete;

    /// <summary>
    /// Instance and the saved ids are set here, before any Start runs, so Start in this class and
    /// elsewhere can use them.
    /// </summary>
    void Awake()
    {
        Instance = this;

        currentGroupId = new ObservablePrefString(currentGroupPref, string.Empty);
        currentAnyTimeGroupId = new ObservablePrefString(currentAnyTimeGroupPref, string.Empty);
    }

    void Update()
    {
        
    }

    private void Start()
    {
        if (!ContinueCurrentGroup())
        {
            TriggerGroup(MomentGroupTriggers.WelcomeFTU);
        }
    }

    /// <summary>
    /// True only when every tutorial group has a non-null, true flag; an empty list gives true.
    /// Anytime groups are not checked.
    /// </summary>
    public bool AllTutorialGroupsCompleted()
    {
        foreach (StoryMomentGroup storyMomentGroup in storyMomentGroups)
        {
            if (completedMomentGroups[storyMomentGroup.GroupId] == null || !completedMomentGroups[storyMomentGroup.GroupId])
            {
                return false;
            }
        }

        return true;
    }

    public bool IsFreePlayMoment()
    {
        // True only when there is a current tutorial group, it has a current moment, and that
        // moment is marked free play.
        return CurrentGroup() != null && CurrentGroup().GetCurrentMoment() != null && CurrentGroup().GetCurrentMoment().IsFreePlay;
    }

    /// <summary>
    /// These check only that a key exists, not its stored value; LuckySpin uses a different key
    /// from the other three.
    /// </summary>
    public bool HasCompletedMysteryIsland => MKPlayerPrefs.HasKey(completedGroupsPref + "MysteryIsland");
    public bool HasCompletedHatsFtu => MKPlayerPrefs.HasKey(completedGroupsPref + "IntroduceHats");
    public bool HasCompletedLuckySpin => MKPlayerPrefs.HasKey("Completed_Moments_LuckySpin");
    public bool HasCompletedKittyAdventures => MKPlayerPrefs.HasKey(completedGroupsPref + "KittyAdventures");

    /// <summary>
    /// KittyAdventures is left out here; HasCompletedAllFtuGroups adds it when asked.
    /// </summary>
    public bool HasCompletedFtuGroups { get { return HasCompletedMysteryIsland && HasCompletedLuckySpin && HasCompletedHatsFtu && AllTutorialGroupsCompleted(); } }

    public bool HasCompletedAllFtuGroups(bool includeKittyAdventures = false)
    {
        bool ret = HasCompletedFtuGroups;

        if (includeKittyAdventures)
            ret = ret && HasCompletedKittyAdventures;

        return ret;
    }
    
    /// <summary>
    /// Asks if we are in a free play moment or all tutorials have been completed
    /// </summary>
    public bool IsFreePlayMomentOrCompletedFTU()
    {
        if (IsFreePlayMoment())
        {
            return true;
        }

        return AllTutorialGroupsCompleted();
    }

    /// <summary>
    /// Returns the current group.
    /// </summary>
    /// <returns>The current group, or null if none is active.</returns>
    /// <param name="anytimeMoment">Look in the anytime groups instead of the tutorial groups.</param>
    public StoryMomentGroup CurrentGroup(bool anytimeMoment = false)
    {
        // The flag selects both the group list and the saved id slot, so tutorial and anytime
        // groups each keep their own current group.
        List<StoryMomentGroup> momentGroups = anytimeMoment ? anytimeStoryMomentGroup.StoryMomentGroups : storyMomentGroups;
        ObservablePrefString currentGroup = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        for (int i = 0; i < momentGroups.Count; i++)
        {
            if (momentGroups[i].GroupId == currentGroup)
            {
                return momentGroups[i];
            }
        }

        return null;
    }

    public bool ContinueCurrentGroup(bool anytimeMoment = false)
    {
        List<StoryMomentGroup> momentGroups = anytimeMoment ? anytimeStoryMomentGroup.StoryMomentGroups : storyMomentGroups;
        ObservablePrefString currentGroup = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        // An empty saved id means there is nothing to resume, so Start falls through to
        // TriggerGroup.
        if (!String.IsNullOrEmpty(currentGroup))
        {
            for (int i = 0; i < momentGroups.Count; i++)
            {
                // Continues the group whose id matches the saved id and reports true; returns
                // false when no group matches.
                if (CurrentGroup(anytimeMoment) != null && currentGroup == momentGroups[i].GroupId)
                {
                    momentGroups[i].ContinueGroup(firstMomentAfterRestart);
                    firstMomentAfterRestart = false;
                    return true;
                }
            }
        }

        return false;
    }

    public void TriggerGroup(MomentGroupTriggers trigger, bool anytimeMoment = false)
    {
        List<StoryMomentGroup> momentGroups = anytimeMoment ? anytimeStoryMomentGroup.StoryMomentGroups : storyMomentGroups;
        ObservablePrefString currentGroup = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        // While a group is in progress in this slot, the trigger is dropped, not queued.
        if (!String.IsNullOrEmpty(currentGroup))
        {
            return;
        }

        // Play the first group not completed that matches the trigger
        for (int i = 0; i < momentGroups.Count; i++)
        {
            // Picks the first group in list order whose flag is null or false and whose Trigger
            // matches. For example, with A done and B not done, both on WelcomeFTU, B starts. Its
            // id is saved before it is continued.
            if (completedMomentGroups[momentGroups[i].GroupId] == null || !completedMomentGroups[momentGroups[i].GroupId])
            {
                if (momentGroups[i].Trigger == trigger)
                {
                    currentGroup.Value = momentGroups[i].GroupId;
                    momentGroups[i].ContinueGroup(firstMomentAfterRestart);
                    firstMomentAfterRestart = false;
                    break;
                }
            }
        }
    }

    public void TriggerMomentOnCurrentGroup(MomentTriggers trigger, bool anytimeMoment = false)
    {
        // Does nothing without a current group; otherwise it passes on the trigger and the restart
        // flag, then clears the flag.
        if (CurrentGroup(anytimeMoment) != null)
        {
            CurrentGroup(anytimeMoment).TriggerMoment(trigger, firstMomentAfterRestart);
            firstMomentAfterRestart = false;
        }
    }

    public void TriggerMomentOnAnytimeGroup(AnytimeMomentTriggers trigger)
    {
        // Anytime moments fire only during a free play moment or after all tutorial groups are
        // done; the restart flag is cleared but not passed on.
        if (IsFreePlayMomentOrCompletedFTU())
        {
            anytimeStoryMomentGroup.TriggerMoment(trigger);
            firstMomentAfterRestart = false;
        }
    }

    /// <summary>
    /// Completes the given moment on the current group
    /// </summary>
    /// <param name="moment">Moment.</param>
    public void CompleteMomentOnCurrentGroup(StoryMoment moment, bool anytimeMoment = false)
    {
        // Tutorial hands are cleaned up before the group advances; onMomentComplete fires on this
        // path but not in CompleteMomentOnAnytimeGroup.
        if (CurrentGroup(anytimeMoment) != null)
        {
            PawManager.Instance.CleanupAllHands(false);

            CurrentGroup(anytimeMoment).MomentComplete(moment);
            if (onMomentComplete != null)
                onMomentComplete();
        }
    }

    public void CompleteMomentOnAnytimeGroup(StoryMoment moment)
    {
        if (anytimeStoryMomentGroup != null)
        {
            PawManager.Instance.CleanupAllHands(false);

            anytimeStoryMomentGroup.MomentComplete(moment);
        }
    }

    /// <summary>
    /// Determines if the group is complete. This is not indicitive of all lessons in the group
    /// This is only for determining if the group has been finished or played before
    /// </summary>
    /// <returns><c>true</c> if the specified group is complete; otherwise, <c>false</c>.</returns>
    /// <param name="group">Group.</param>
    public bool IsGroupComplete(StoryMomentGroup group)
    {
        return completedMomentGroups[group.GroupId].Value;
    }

    /// <summary>
    /// Does nothing for a group already marked done. Otherwise it shows the HUD buttons, runs the
    /// group's own completion, saves the flag and empties the slot chosen by anytimeMoment, so
    /// TriggerGroup can start another group.
    /// </summary>
    public void GroupComplete(StoryMomentGroup group, bool anytimeMoment = false)
    {
        ObservablePrefString currentGroup = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        if (IsGroupComplete(group))
        {
            return;
        }

        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowButtons();

        group.GroupComplete();
        MKLog.Log("Moment Group Complete: " + group);

        completedMomentGroups[group.GroupId].Value = true;
        currentGroup.Value = string.Empty;
    }
}
