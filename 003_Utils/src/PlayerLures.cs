/*
 * Keeps a lure entry per location, stored as a JSON array in prefs. LoadLures either builds one
 * entry per location when nothing is saved, or reads the stored array. Either way it then adds
 * missing island locations and saves. Awake does not load, so LoadLures must run before lookups
 * reflect saved data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using TorvaRa;

public class PlayerLures : MonoBehaviour
{
    const string prefsKey = "PlayerLures_Collection";

    [SerializeField]
    List<Lures> luresCollection;

    public static PlayerLures Instance { get; private set; }
    
    public List<Lures> LuresCollection
    {
        get { return luresCollection; }
    }

    void Awake()
    {
        // The first instance keeps Instance, and later copies leave it unchanged.
        if (Instance != null)
        {
            return;
        }

        Instance = this;
    }

    public void LoadLures()
    {
        luresCollection = new List<Lures>();

        if (!MKPlayerPrefs.HasKey(prefsKey))
        {
            Lures luresInstance;
            foreach (LocationItem locationItem in LocationManager.Instance.Locations)
            {
                luresInstance = new Lures(locationItem.Id);
                luresCollection.Add(luresInstance);
            }

            AddIslandLocations();

            SaveLures();
            return;
        }

        string json = MKPlayerPrefs.GetString(prefsKey, string.Empty);
        luresCollection = JsonHelper.FromJson<Lures>(json).ToList();

        AddIslandLocations();
        SaveLures();
    }

    /// <summary>
    /// Adds an entry for each island location that has none yet, so repeated loads add no
    /// duplicates.
    /// </summary>
    void AddIslandLocations()
    {
        foreach(var item in LocationManager.Instance.IslandLocations)
        {
            Lures lure = luresCollection.FirstOrDefault(x => x.location == item.Id);
            if (lure == null)
            {
                luresCollection.Add(new Lures(item.Id));
            }
        }
    }

    public void SaveLures()
    {
        string json = JsonHelper.ToJson(luresCollection.ToArray());
        MKPlayerPrefs.SetString(prefsKey, json);
        MKPlayerPrefs.Save();
    }

    public Lures GetLure(string location)
    {
        return luresCollection.FirstOrDefault(x => x.location == location);
    }

    /// <summary>
    /// Overwrites all five counts rather than adding to them. An unknown location is ignored and
    /// nothing is saved.
    /// </summary>
    public void UpdateLure(string location, int salmon, int tuna, int mackerel, int island, int candy)
    {
        Lures lure = luresCollection.FirstOrDefault(x => x.location == location);

        if (lure == null)
        {
            return;
        }

        lure.salmon = salmon;
        lure.tuna = tuna;
        lure.mackerel = mackerel;
        lure.island = island;
        lure.candy = candy;

        SaveLures();
    }
}
