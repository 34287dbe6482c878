using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa.Quests
{
    public partial class QuestSystem
    {
        public delegate void QuestStartDelegate(long id, IQuest quest);
        public delegate void QuestEndDelegate(long id, IQuest quest, bool wasComplete);

        public event QuestStartDelegate onQuestStarted;
        public event QuestEndDelegate onQuestEnded;

        public int MaxActiveQuests { get; private set; }
        public int CurrentActive
        {
            get
            {
                return activeQuests.Count;
            }
        }

        private Dictionary<long, IQuest> activeQuests;

        private IStorageAdapter storageAdapter;

        public QuestSystem(IStorageAdapter storageAdapter, int maxActiveQuests, bool loadImmediate)
        {
            if(storageAdapter == null)            
                throw new System.NullReferenceException("StorageAdapter is null, you must specify a non-null storage adapter for the quest system.");
            
            this.storageAdapter = storageAdapter;

            MaxActiveQuests = maxActiveQuests;
            activeQuests = new Dictionary<long, IQuest>();
            if (loadImmediate)
                LoadQuestData();
        }

        /// <summary>
        /// Used to start a Quest. Returns a unique ID from the start quest. Return id of
        /// -1 indicates that quest start has failed. Preset ID will overwrite existing
        /// quests.
        /// </summary>
        /// <param name="quest">Quest to start.</param>
        /// <param name="id">Preferred ID of the quest.</param>
        /// <returns>Quest ID or -1 if failure.</returns>
        public long StartQuest(IQuest quest, long id = -1)
        {
            if (quest == null)
            {
                Debug.LogError("Unable to start null quest.");
                return -1;
            }
            // The generated ID is the current time as a Windows file time, counted in 100ns ticks,
            // stepped forward past any ID already in use.
            if (id == -1)
            {
                id = System.DateTime.Now.ToFileTimeUtc();
                while (activeQuests.ContainsKey(id))
                    id++;
            }
            if (activeQuests.ContainsKey(id))
                RemoveQuest(id, false); // Could potentially throw the quest started later, so don't complete it.
            // A max of -1 means there is no limit.
            if (MaxActiveQuests == -1 || activeQuests.Count < MaxActiveQuests)
            {                
                activeQuests[id] = quest;
                quest.OnStartQuest();
                if (onQuestStarted != null)
                    onQuestStarted(id, quest);
            }
            else
            {
                id = -1;
            }

            if (id == -1)            
                Debug.LogError("Unable to start new quest, maximum concurrent quests reached.");
            return id;
        }

        /// <summary>
        /// Completes quest without necessarily satisfying all quest-conditions.
        /// Note that excess complete calls are ignored (silently).
        /// </summary>
        /// <param name="id">Quest ID.</param>
        public void CompleteQuest(long id)
        {
            RemoveQuest(id, true);
        }

        /// <summary>
        /// Completes quest without necessarily satisfying all quest-conditions.
        /// Note that excess complete calls are ignored (silently).
        /// </summary>
        /// <param name="quest">Quest to complete.</param>
        public void CompleteQuest(IQuest quest)
        {
            long id = -1;
            // Compared by reference; if the quest is not found, nothing happens.
            foreach (var activeQuest in activeQuests)
            {
                if (activeQuest.Value == quest)
                {
                    id = activeQuest.Key;
                    break;
                }
            }
            if (id != -1)
                CompleteQuest(id);
        }

        /// <summary>
        /// Used to remove quest. If quest has been started, it will be
        /// canceled, whether or not it is complete.
        /// </summary>
        /// <param name="id">Quest ID.</param>
        public void RemoveQuest(long id, bool wasComplete)
        {
            // Removed from the dictionary before OnEndQuest and the event run, so handlers can
            // start a quest under the same ID.
            if (!activeQuests.ContainsKey(id))
                return;
            if (activeQuests.ContainsKey(id))
            {
                var quest = activeQuests[id];
                activeQuests.Remove(id);
                quest.OnEndQuest(wasComplete);
                if (onQuestEnded != null)
                    onQuestEnded(id, quest, wasComplete);
            }
        }

        /// <summary>
        /// Used to load quest spawned by this quest system.
        /// </summary>
        public void LoadQuestData()
        {
            // Replaces the whole active set, and OnQuestLoaded runs in place of OnStartQuest, with
            // no started events.
            activeQuests = storageAdapter.LoadQuests();
            foreach (var quest in activeQuests)
            {
                quest.Value.OnQuestLoaded();
            }
        }

        /// <summary>
        /// Used to save quest spawned by this quest system.
        /// </summary>
        public void SaveQuestData()
        {
            storageAdapter.SaveQuests(activeQuests);
        }

        /// <summary>
        /// Gets the quest data for the given ID, or null
        /// if the id is not valid.
        /// </summary>
        public IQuest GetQuest(long id)
        {
            if (activeQuests.ContainsKey(id))
                return activeQuests[id];
            return null;
        }

        public Dictionary<long, IQuest>.Enumerator GetEnumerator()
        {
            return activeQuests.GetEnumerator();
        }
    }
}
