using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using TorvaRa;

/// <summary>
/// Treat stock, one Treat entry per treat id, saved as JSON. Also holds the treat picked to give.
/// </summary>
public class PlayerTreats : MonoBehaviour
{
    const string prefsKey = "PlayerTreats_Collection";

    [SerializeField]
    private List<Treat> treatsCollection;

    public static PlayerTreats Instance { get; private set; }

    public TreatItem SelectedTreat { get; set; }

    void Awake()
    {
        // A second instance leaves the first in place. It does not destroy itself.
        if (Instance != null)
        {
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Starts from the saved stock, or an empty one on a first run, adds an entry for any treat
    /// missing from it and saves, so older saves pick up new treats.
    /// </summary>
    public void LoadTreats()
    {
        treatsCollection = new List<Treat>();

        if (MKPlayerPrefs.HasKey(prefsKey))
        {
            string json = MKPlayerPrefs.GetString(prefsKey, string.Empty);
            treatsCollection = JsonHelper.FromJson<Treat>(json).ToList();
        }

        foreach (TreatItem treatItem in TreatsManager.Instance.Treats)
        {
            if (GetTreat(treatItem.TreatId) == null)
            {
                treatsCollection.Add(new Treat(treatItem.TreatId));
            }
        }

        SaveTreats();
    }

    public void SaveTreats()
    {
        string json = JsonHelper.ToJson(treatsCollection.ToArray());
        MKPlayerPrefs.SetString(prefsKey, json);
        MKPlayerPrefs.Save();
    }

    public Treat GetTreat(string treatId)
    {
        return treatsCollection.FirstOrDefault(x => x.name == treatId);
    }
}
