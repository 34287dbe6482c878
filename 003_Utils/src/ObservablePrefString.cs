/*
 * Persists an ObservablePref string in TorvaRa.MKPlayerPrefs under its key.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class ObservablePrefString : ObservablePref<string>
{
    public   ObservablePrefString()
    {
    }

    public ObservablePrefString(string key, string defaultValue = null) : base(key, defaultValue)
    {
    }

    protected override void LoadPref()
    {
        // The current value is the default when the key is absent.
        Value = TorvaRa.MKPlayerPrefs.GetString(key, value);
    }
    protected override void SavePref()
    {
        TorvaRa.MKPlayerPrefs.SetString(key, value);
        TorvaRa.MKPlayerPrefs.Save(true);
    }
}
