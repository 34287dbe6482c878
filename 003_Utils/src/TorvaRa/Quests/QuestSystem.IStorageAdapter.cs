/*
 * Storage contract the quest system uses to save and reload active quests keyed by long IDs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa.Quests
{
    public partial class QuestSystem
    {
        public interface IStorageAdapter
        {
            void SaveQuests(Dictionary<long, IQuest> quests);
            Dictionary<long,IQuest> LoadQuests();
        }
    }
}
