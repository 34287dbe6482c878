using System;
using System.Collections.Generic;
using TorvaRa;
using TorvaRa.Quests;
using UnityEngine;

/// <summary>
/// Owns the quest system and its saved quests. Quests sit in slots by class (see GetQuestSlotID):
/// slot 0 holds FTU and quick quests, slot 1 story and character quests. After the tutorial an
/// emptied slot gets its next quest once its timer runs out.
/// </summary>
public class KittyQuestManager : Singleton<KittyQuestManager>
{
    private const string QUESTS_PREFS_KEY = "KittyQuestManager_Quests";
    private const string TOTAL_COMPLETED_PREFS_KEY = "KittyQuestManager_TotalQuestsCompleted";
    private const string POST_FTU_PREFS_KEY = "KittyQuestManager_PostFtuQuestsEnabled";
    private const string NEXT_QUEST_TIME_PREFS_KEY = "KittyQuestManager_NextQuestTime_";
    private const int SLOT_COUNT = 2;

    [SerializeField]
    private List<KittyQuestFactory> questFactories;
    [SerializeField, Tooltip("Minutes before an emptied quest slot gets its next quest.")]
    private float newQuestDelayMinutes = 5f;
    [SerializeField]
    private bool verbose;

    private SlotQuestSystem quests;
    private ObservablePrefInt totalQuestsCompleted;
    private ObservablePrefBool postFtuQuestsEnabled;
    private ObservablePrefDateTime[] nextQuestTimes;
    /// <summary>
    /// Quests waiting for their slot to be emptied by a claim or skip, keyed by slot.
    /// </summary>
    private Dictionary<long, KittyQuest> pendingQuests = new Dictionary<long, KittyQuest>();

    public SlotQuestSystem Quests
    {
        get
        {
            return quests;
        }
    }

    public Blackboard<string> QuestBlackboard { get; private set; }

    public ObservablePrefInt TotalQuestsCompleted
    {
        get
        {
            return totalQuestsCompleted;
        }
    }

    public bool PostFtuQuestsEnabled
    {
        get
        {
            return postFtuQuestsEnabled.Value;
        }
        set
        {
            postFtuQuestsEnabled.Value = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Loaded in Start, once the managers that loaded quests look up exist.
        quests = new SlotQuestSystem(this);
        quests.onQuestStarted += (id, quest) => quests.SaveQuestData();
        quests.onQuestEnded += (id, quest, wasComplete) => quests.SaveQuestData();

        QuestBlackboard = new Blackboard<string>(verbose);
        totalQuestsCompleted = new ObservablePrefInt(TOTAL_COMPLETED_PREFS_KEY, 0);
        postFtuQuestsEnabled = new ObservablePrefBool(POST_FTU_PREFS_KEY, false);
        nextQuestTimes = new ObservablePrefDateTime[SLOT_COUNT];
        for (int i = 0; i < SLOT_COUNT; i++)
        {
            nextQuestTimes[i] = new ObservablePrefDateTime(NEXT_QUEST_TIME_PREFS_KEY + i, DateTime.MinValue);
        }
    }

    void Start()
    {
        quests.LoadQuestData();
    }

    void Update()
    {
        if (!PostFtuQuestsEnabled)
            return;

        for (int slot = 0; slot < SLOT_COUNT; slot++)
        {
            if (DateTime.Now >= nextQuestTimes[slot].Value && FindQuestIdInSlot(slot) == -1)
            {
                FillSlot(slot);
            }
        }
    }

    public static long GetQuestSlotID(KittyQuest.QuestClasses questClass)
    {
        switch (questClass)
        {
            case KittyQuest.QuestClasses.Character:
                return StoryChainController.QUEST_ID;
            // Slot 2 is retired; JsonQuestStorage drops it on load.
            case KittyQuest.QuestClasses.Daily:
                return 2;
            default:
                return 0;
        }
    }

    public void TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger trigger)
    {
        FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(trigger);
    }

    /// <summary>
    /// Claims the complete quest in the slot: the claim dialogue plays, then the quest completes and
    /// its rewards fly out from screenPos.
    /// </summary>
    public void ClaimQuest(long slotId, Vector3 screenPos)
    {
        long questId = FindQuestIdInSlot(slotId);
        KittyQuest quest = Quests.GetQuest(questId) as KittyQuest;
        if (quest == null || !quest.IsComplete)
        {
            MKLog.LogError("No complete quest to claim in slot " + slotId);
            return;
        }

        quest.ProcessPreClaim(delegate (bool completeClaim)
        {
            if (!completeClaim)
                return;

            quest.ProcessClaimMessage(delegate
            {
                // Counted first, so the quest's completion analytics include it.
                TotalQuestsCompleted.Value += 1;
                KittyQuest.particleStormOrigin = screenPos;
                Quests.CompleteQuest(questId);
                OnSlotEmptied(slotId);
            });
        });
    }

    /// <summary>
    /// Ends the quest in the slot without its rewards, for the gems of its skip cost.
    /// </summary>
    public void SkipQuest(long slotId)
    {
        long questId = FindQuestIdInSlot(slotId);
        KittyQuest quest = Quests.GetQuest(questId) as KittyQuest;
        if (quest == null || !PlayerCurrency.Instance.SpendGems(quest.Tier.SkipCost.amount, quest.QuestTitle, "questSkip"))
            return;

        quest.SendSkipAnalytics();
        Quests.RemoveQuest(questId, false);
        OnSlotEmptied(slotId);
    }

    /// <summary>
    /// Removes the quest without cost, rewards or a timer for the slot.
    /// </summary>
    public void CancelWithoutSkipping(long id)
    {
        Quests.RemoveQuest(id, false);
    }

    public void SetPendingQuest(KittyQuest quest)
    {
        if (quest != null)
            pendingQuests[GetQuestSlotID(quest.QuestClass)] = quest;
    }

    /// <summary>
    /// A slot of -1 clears every pending quest.
    /// </summary>
    public void ClearPending(long slotId = -1)
    {
        if (slotId == -1)
            pendingQuests.Clear();
        else
            pendingQuests.Remove(slotId);
    }

    public bool AnyQuestsReadyToClaim()
    {
        foreach (var quest in (QuestSystem)Quests)
        {
            if (quest.Value.IsComplete)
                return true;
        }
        return false;
    }

    public T GetFirstActiveQuestOfType<T>()
    {
        foreach (var quest in (QuestSystem)Quests)
        {
            if (quest.Value is T)
                return (T)quest.Value;
        }
        return default(T);
    }

    public List<T> GetAllActiveQuestsOfType<T>()
    {
        var result = new List<T>();
        foreach (var quest in (QuestSystem)Quests)
        {
            if (quest.Value is T)
                result.Add((T)quest.Value);
        }
        return result;
    }

    public void OnQuestDataChanged(bool requiresSave)
    {
        if (requiresSave)
            Quests.SaveQuestData();

        PanelManager panelManager = Singleton<PanelManager>.Instance;
        QuestPopupPanel questPopupPanel = panelManager != null ? panelManager.GetPanel<QuestPopupPanel>() : null;
        if (questPopupPanel != null)
            questPopupPanel.RefreshProgress();
    }

    public string TimeUntilNextQuest(int timerId)
    {
        if (timerId < 0 || timerId >= SLOT_COUNT)
            return string.Empty;

        TimeSpan remaining = nextQuestTimes[timerId].Value - DateTime.Now;
        return Utils.Date.TimeFormat(remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining);
    }

    public KittyQuestFactory FindQuestFactoryByID(string id, KittyQuestFactory.KittyQuestFactoryIDType idType = KittyQuestFactory.KittyQuestFactoryIDType.QuestFactoryID)
    {
        foreach (var factory in questFactories)
        {
            switch (idType)
            {
                case KittyQuestFactory.KittyQuestFactoryIDType.QuestFactoryID:
                    if (factory.QuestFactoryID == id)
                        return factory;
                    break;
                case KittyQuestFactory.KittyQuestFactoryIDType.GeneratedQuestID:
                    if (factory.GeneratedQuestID == id)
                        return factory;
                    break;
            }
        }
        return null;
    }

    /// <summary>
    /// The quest saved under the slot's id, else the first quest whose class belongs to the slot
    /// (tutorial quests may run under a generated id). -1 when the slot is empty.
    /// </summary>
    private long FindQuestIdInSlot(long slotId)
    {
        if (Quests.GetQuest(slotId) != null)
            return slotId;

        foreach (var quest in (QuestSystem)Quests)
        {
            KittyQuest kittyQuest = quest.Value as KittyQuest;
            if (kittyQuest != null && kittyQuest.QuestSlotID == slotId)
                return quest.Key;
        }
        return -1;
    }

    /// <summary>
    /// The quest system, listing each empty slot as (slot, null) once post-FTU quests are enabled,
    /// as QuestPopupPanel expects for the slot's next-quest timer.
    /// </summary>
    public class SlotQuestSystem : QuestSystem
    {
        private KittyQuestManager manager;

        public SlotQuestSystem(KittyQuestManager manager) : base(new JsonQuestStorage(QUESTS_PREFS_KEY), -1, false)
        {
            this.manager = manager;
        }

        public new IEnumerator<KeyValuePair<long, IQuest>> GetEnumerator()
        {
            var listed = new List<KeyValuePair<long, IQuest>>();
            foreach (var quest in (QuestSystem)this)
                listed.Add(quest);
            for (long slot = 0; manager.PostFtuQuestsEnabled && slot < SLOT_COUNT; slot++)
            {
                if (manager.FindQuestIdInSlot(slot) == -1)
                    listed.Add(new KeyValuePair<long, IQuest>(slot, null));
            }
            return listed.GetEnumerator();
        }
    }

    /// <summary>
    /// After a claim or skip: a pending quest takes the slot at once, an active story chain moves
    /// to its next link, otherwise the slot waits for its timer.
    /// </summary>
    private void OnSlotEmptied(long slotId)
    {
        if (slotId >= 0 && slotId < SLOT_COUNT)
            nextQuestTimes[slotId].Value = DateTime.Now.AddMinutes(newQuestDelayMinutes);

        KittyQuest pending;
        if (pendingQuests.TryGetValue(slotId, out pending))
        {
            pendingQuests.Remove(slotId);
            Quests.StartQuest(pending, slotId);
        }
        else if (slotId == StoryChainController.QUEST_ID && StoryChainController.Instance != null && StoryChainController.Instance.StoryChainActive)
        {
            StoryChainController.Instance.TryStartNextStoryChain();
        }
    }

    /// <summary>
    /// The story slot starts the next story chain if one is ready; otherwise a random factory of
    /// the slot's class makes the quest. When nothing can start, the slot tries again a minute later.
    /// </summary>
    private void FillSlot(long slotId)
    {
        if (slotId == StoryChainController.QUEST_ID && StoryChainController.Instance != null && StoryChainController.Instance.TryStartNextStoryChain())
            return;

        var candidates = questFactories.FindAll(x => x != null && GetQuestSlotID(x.QuestClass) == slotId && x.CanGenerateQuest());
        KittyQuest quest = candidates.Count > 0 ? candidates.SelectRandom().GenerateQuest() : null;
        if (quest == null || Quests.StartQuest(quest, slotId) == -1)
        {
            if (verbose)
                MKLog.LogError("Unable to generate a quest for slot " + slotId);
            nextQuestTimes[slotId].Value = DateTime.Now.AddMinutes(1);
        }
    }
}
