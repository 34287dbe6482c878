/*
 * Runs the story chains, which are ordered sequences of linked quests, with at most one chain
 * active at a time. Start sorts the configured chains by minimum level, restores the active chain
 * and stage from a JSON record in MKPlayerPrefs, subscribes to quest endings and restores
 * furniture rewards of finished chains. TryStartNextStoryChain either advances the active chain to
 * its next stage or, once a cooldown since the last finished chain has passed, starts the first
 * eligible chain. The quest under the fixed QUEST_ID is treated as the current stage's quest. When
 * it completes on the final stage, the chain is recorded as done, its reward is granted and the
 * cooldown restarts.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using TorvaRa.Quests;
using UnityEngine;
using System.Linq;
using System;

public class StoryChainController : Singleton<StoryChainController>
{
    /// <summary>
    /// OnQuestEnded watches this ID and the debug menu cancels it; endings of quests under any
    /// other ID are ignored.
    /// </summary>
    public const long QUEST_ID = 1;

    [SerializeField]
    private List<StoryChain> allStoryChains;
    [SerializeField]
    private bool verbose;

    private StoryChain storyChain;
    private StoryChainRecord progress;
    /// <summary>
    /// Set for one real-time second after a new chain starts; during that time
    /// TryStartNextStoryChain refuses every start.
    /// </summary>
    private bool lockChainStart;

    /// <summary>
    /// Time the last chain finished, persisted under the prefs key below; it starts the cooldown
    /// that gates new chains.
    /// </summary>
    private ObservablePrefDateTime lastChainDateTime;
    private const string lastStoryChainTimePrefsKey = "StoryChains_LastChainDateTime";

    public ObservablePrefDateTime LastChainDateTime
    {
        get
        {
            return lastChainDateTime;
        }
    }

    public bool StoryChainActive
    {
        get
        {
            return storyChain != null;
        }
    }

    public string ActiveChainID
    {
        get
        {
            return storyChain == null ? null : storyChain.ID;
        }
    }

    public string ActiveChainDisplayName
    {
        get
        {
            return storyChain == null ? null : storyChain.DisplayName;
        }
    }

    public StoryChain ActiveChain
    {
        get
        {
            return storyChain;
        }
    }

    /// <summary>
    /// Reads the record directly, so it throws before Start has loaded it; Initialized reports
    /// whether loading has happened.
    /// </summary>
    public int CurrentStage
    {
        get
        {
            return progress.storyStageProgress;
        }
    }

    public int TotalStages
    {
        get
        {
            return storyChain == null ? 0 : storyChain.ChainLength;
        }
    }

    public bool Initialized
    {
        get
        {
            return progress != null;
        }
    }

    /// <summary>
    /// Stages are zero-based, so a three-link chain is on its last link at stage 2.
    /// </summary>
    public bool IsLastLinkActive
    {
        get
        {
            if (ActiveChain == null)
                return false;
            return progress.storyStageProgress == (ActiveChain.ChainLength - 1);
        }
    }

    void Start()
    {
        // allow objects to drag and drop out of order, sort by level before startup
        SortStories();

        // load progress/saved story chains
        progress = StoryChainRecord.CreateOrLoad();

        // Defaults to DateTime.MinValue when nothing is saved, so the cooldown never holds back
        // the first chain.
        lastChainDateTime = new ObservablePrefDateTime(lastStoryChainTimePrefsKey, DateTime.MinValue);

        // A saved chain ID that matches none of the configured chains is cleared and saved, so
        // stale progress does not block new chains.
        if (!string.IsNullOrEmpty(progress.storyID))
        {
            storyChain = allStoryChains.FirstOrDefault(x => x.ID == progress.storyID);
            if (storyChain == null)
            {
                if (verbose)
                    MKLog.LogError("Failed to locate story chain of in progress story " + progress.storyID);
                
                progress.SetActiveStory(null);
                progress.SaveToPrefs();
            }
        }

        Singleton<KittyQuestManager>.Instance.Quests.onQuestEnded -= OnQuestEnded;
        Singleton<KittyQuestManager>.Instance.Quests.onQuestEnded += OnQuestEnded;

        DebugMenu.Instance.SetFunction
        (
            "Story_Cooldown",
            "Reset Story Cooldown",
            () =>
            {
                // Backdates the last chain time by exactly the cooldown, so the next
                // TryStartNextStoryChain passes the cooldown check at once.
                lastChainDateTime.Value = DateTime.Now.Subtract(TimeSpan.FromMinutes(PlayerDataManager.Instance.StoryData.StoryCooldownMinutes));
            }
        );

        DebugMenu.Instance.SetFunction
        (
            "Story_TryStart",
            "Try Start Story",
            () =>
            {
                TryStartNextStoryChain();
            }
        );

        DebugMenu.Instance.SetFunction
        (
            "Story_KillActive",
            "End Active Story",
            () =>
            {
                EndCurrentStory();

                Singleton<KittyQuestManager>.Instance.CancelWithoutSkipping(QUEST_ID);

                // Backdates by the cooldown minus one second. With a 30-minute cooldown, the last
                // chain appears to have ended 29:59 ago, so a new chain becomes eligible about a
                // second later.
                lastChainDateTime.Value = (
                    DateTime.Now.Subtract(
                        TimeSpan.FromMinutes(
                            PlayerDataManager.Instance.StoryData.StoryCooldownMinutes
                            ).Subtract(
                                TimeSpan.FromSeconds(1)
                            )
                        )
                    );
            }
        );      

        // Reapplies the furniture reward of every completed chain whose item the player does not
        // currently own.
        foreach (var story in allStoryChains)
        {
            if (progress.StoryAlreadyCompleted(story))
            {
                if (story.Reward.furniture != null)
                {
                    if (!ItemManager.Instance.GetItemOwned(story.Reward.furniture))
                    {
                        ItemManager.Instance.SetItemOwned(story.Reward.furniture);
                    }
                }
            }
        }
    }

    public void TriggerMessage(DialoguePanel.DialogueCompleteDelegate onComplete)
    {
        if (storyChain != null)
            storyChain.TriggerDialogue(progress.storyStageProgress, onComplete);
    }

    /// <summary>
    /// Failed or cancelled endings are ignored, leaving the chain and stage unchanged. The debug
    /// kill action clears the chain before cancelling, so its cancel is ignored here as well.
    /// </summary>
    private void OnQuestEnded(long id, IQuest quest, bool wasComplete)
    {
        if (StoryChainActive && id == QUEST_ID)
        {
            // Earlier links only log here, and the next stage starts through
            // TryStartNextStoryChain.
            if (wasComplete)
            {
                if (IsLastLinkActive)
                {
                    progress.SetStoryComplete(storyChain);

                    storyChain.RewardForCompletion();

                    progress.SetActiveStory(null);

                    storyChain = null;

                    // Finishing the chain restarts the cooldown that TryStartNextStoryChain checks
                    // before starting any new chain.
                    lastChainDateTime.Value = DateTime.Now;
                    if (verbose)
                        MKLog.Log("All story chain quests complete.", "green");
                    
                    progress.SaveToPrefs();
                }
                else
                {
                    if (verbose)
                        MKLog.Log("Quest complete from story chain, but more chain links to come.", "green");
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true only when a stage or a chain actually started.
    /// </summary>
    public bool TryStartNextStoryChain()
    {
        if (lockChainStart)
            return false;

        if (StoryChainActive)
        {
            // Start next link in chain.
            if (verbose)
                MKLog.Log("Attempting to start next stage of story chain.", "green");

            // The stage is incremented before the start attempt and rolled back when the start
            // fails.
            progress.storyStageProgress++;
            bool success = storyChain.StartStoryStage(progress.storyStageProgress);

            if (!success)
            {
                progress.storyStageProgress--;
                if (verbose)
                    MKLog.LogError("Failed to start next stage of story chain.");
                return false;
            }

            if (verbose)
                MKLog.Log("Started next story in chain.");

            // The dialogue and the save follow only a successful start, so a failed attempt leaves
            // the saved stage as it was.
            TriggerMessage(null);
            progress.SaveToPrefs();
            return true;
        }
        else
        {
            // Start first link of chain
            if ((System.DateTime.Now - (System.DateTime)LastChainDateTime).TotalMinutes >= PlayerDataManager.Instance.StoryData.StoryCooldownMinutes)
            {
                // Chains are scanned in MinLevel order, and only the first one that is not
                // completed, can run and may trigger naturally is tried. If that start fails,
                // later chains are not attempted.
                for (int i = 0; i < allStoryChains.Count; i++)
                {
                    if (!progress.StoryAlreadyCompleted(allStoryChains[i]) && allStoryChains[i].CanRunStoryChain() && allStoryChains[i].CanTriggerNaturally)
                    {
                        bool success = StartChain(allStoryChains[i]);
                        if (success)
                            StartCoroutine(LockChainStarting()); // Stop quickly successive chains from running. This is done to prevent quests from double generating.

                        return success;
                    }
                }
            }

            return false;
        }
    }

    IEnumerator LockChainStarting()
    {
        lockChainStart = true;
        yield return new WaitForSecondsRealtime(1f);
        lockChainStart = false;
    }

    /// <summary>
    /// Skips the cooldown and lock checks, so a caller can start a chain directly; completed chains
    /// are still refused.
    /// </summary>
    public bool StartChain(StoryChain chain)
    {
        if (chain == null)
        {
            Debug.LogError("Unable to start null story chain.");
            return false;
        }
        if (progress.StoryAlreadyCompleted(chain))
        {
            Debug.LogError("Unable to start story, story chain already complete.");
            return false;
        }

        storyChain = chain;
        // Stage 0 is recorded and saved before the first stage is started.
        progress.SetActiveStory(storyChain, 0);
        progress.SaveToPrefs();

        MKLog.Log("Starting new story chain: " + storyChain.DisplayName);

        bool success = storyChain.StartStoryStage(progress.storyStageProgress);

        if (!success)
        {
            Debug.LogError("Failed to start quest for story chain.");
            storyChain = null;
        }
        else
            TriggerMessage(null);

        return success;
    }

    /// <summary>
    /// Returns null unless the item is both a story-quest findable and currently findable.
    /// Otherwise it returns the first chain in MinLevel order that contains the item.
    /// </summary>
    public StoryChain FindChainForFindable(ShopFurnitureItem findable)
    {
        if (findable.StoryQuestFindable && findable.IsFindable)
        {
            foreach (var chain in allStoryChains)
            {
                if (chain.ChainContainsFindable(findable))
                    return chain;
            }
        }
        return null;
    }

    /// <summary>
    /// Clears the active chain without marking it complete and without touching the cooldown time.
    /// </summary>
    private void EndCurrentStory()
    {
        storyChain = null;
        progress.SetActiveStory(null);
        progress.SaveToPrefs();
    }

    void SortStories()
    {
        // remove any null references
        for (int i = allStoryChains.Count - 1; i >= 0; i--)
        {
            if (allStoryChains[i] == null)
                allStoryChains.RemoveAt(i);
        }

        // sort by required level
        allStoryChains.Sort((a, b) => a.MinLevel.CompareTo(b.MinLevel));
    }
    
    public bool StoryComplete(StoryChain chain)
    {
        return progress.StoryAlreadyCompleted(chain);
    }

    /// <summary>
    /// Unlike a normal finish, this leaves the cooldown time and any running stage quest untouched.
    /// </summary>
    public void SilentlyComplete(StoryChain chain)
    {
        progress.SetStoryComplete(chain);
        chain.RewardForCompletion(true);
        EndCurrentStory();
    }

    /// <summary>
    /// Searches every link of every chain and returns the first factory whose chosen kind of ID
    /// matches, or null.
    /// </summary>
    public KittyQuestFactory FindQuestFactoryByID(string id, KittyQuestFactory.KittyQuestFactoryIDType idType = KittyQuestFactory.KittyQuestFactoryIDType.QuestFactoryID)
    {
        foreach (var storyChain in allStoryChains)
        {
            foreach (var link in storyChain.StoryLinks)
            {
                switch (idType)
                {
                    case KittyQuestFactory.KittyQuestFactoryIDType.QuestFactoryID:
                        if (link.quest.QuestFactoryID == id)
                            return link.quest;
                        break;
                    case KittyQuestFactory.KittyQuestFactoryIDType.GeneratedQuestID:
                        if (link.quest.GeneratedQuestID == id)
                            return link.quest;
                        break;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Progress saved as JSON through Unity's JsonUtility; storyStageProgress is -1 when no stage
    /// has started.
    /// </summary>
    [Serializable]
    public class StoryChainRecord
    {
        public const string PROGRESS_PREFS_KEY = "StoryChainController_Progress";

        public string storyID;
        public int storyStageProgress;

        public List<string> completedStories;

        public StoryChainRecord()
        {
        }

        /// <summary>
        /// A fresh record has no chain and stage -1. Saved JSON, when present, replaces it
        /// entirely, so completedStories can still be null; the members below guard for that.
        /// </summary>
        public static StoryChainRecord CreateOrLoad()
        {
            var record = new StoryChainRecord()
            {
                storyID = null,
                storyStageProgress = -1
            };

            var recordSaveJSON = MKPlayerPrefs.GetString(PROGRESS_PREFS_KEY, string.Empty);
            if (!string.IsNullOrEmpty(recordSaveJSON))
            {
                record = JsonUtility.FromJson<StoryChainRecord>(recordSaveJSON);
            }

            return record;
        }

        public void SetActiveStory(StoryChain story, int forceStage = -1)
        {
            // A null story is stored as an empty string rather than null, which the IsNullOrEmpty
            // check in Start treats the same way.
            storyID = story == null ? string.Empty : story.ID;
            storyStageProgress = forceStage;
        }

        public void SetStoryComplete(StoryChain story)
        {
            if (completedStories == null)
                completedStories = new List<string>();

            // IDs already present are skipped, so the list holds each chain at most once.
            if (!completedStories.Contains(story.ID))
                completedStories.Add(story.ID);
        }

        public bool StoryAlreadyCompleted(StoryChain story)
        {
            if (completedStories == null)
                return false;
            return completedStories.Contains(story.ID);
        }

        public void SaveToPrefs()
        {
            MKPlayerPrefs.SetString(PROGRESS_PREFS_KEY, JsonUtility.ToJson(this));
        }
    }
}
