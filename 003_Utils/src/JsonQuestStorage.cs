/*
 * Saves and loads the quest table as a single JSON string under one player-prefs key, writing type
 * names where needed so each IQuest comes back as its concrete class.
 */
using System.Collections.Generic;
using TorvaRa.Quests;
using static TorvaRa.Quests.QuestSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using TorvaRa;

public class JsonQuestStorage : IStorageAdapter
{
    private static JsonSerializerSettings SETTINGS = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };
    private string playerPrefsKey;

    public JsonQuestStorage(string playerPrefsKey)
    {
        this.playerPrefsKey = playerPrefsKey;
    }

    public Dictionary<long, IQuest> LoadQuests()
    {
        // A missing or empty value gives a fresh empty table rather than a null result.
        string data = MKPlayerPrefs.GetString(playerPrefsKey, string.Empty);

        if (string.IsNullOrEmpty(data))
        {
            return new Dictionary<long, IQuest>();
        }

        var questsDictionary = JsonConvert.DeserializeObject<Dictionary<long, IQuest>>(data, SETTINGS);

        // The entry keyed 2 is dropped on every load, so callers never see it even if it was
        // saved.
        questsDictionary.Remove(2);

        return questsDictionary;
    }
    public void SaveQuests(Dictionary<long, IQuest> quests)
    {
        string data = JsonConvert.SerializeObject(quests, SETTINGS);
        MKPlayerPrefs.SetString(playerPrefsKey, data);
    }
}
