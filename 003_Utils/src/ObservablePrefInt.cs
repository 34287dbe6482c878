/*
 * Integer pref stored through MKPlayerPrefs, loading with the held value as fallback and calling
 * Save(true) after every write; the default is 0 unless given.
 */
using TorvaRa;

/// <summary>
/// Stores an observable integer value
/// </summary>
public class ObservablePrefInt : ObservablePref<int>
{
    public ObservablePrefInt()
        : base()
    {
    }

    public ObservablePrefInt(string key, int defaultValue = 0)
        : base(key, defaultValue)
    {
    }

    protected override void LoadPref()
    {
        Value = MKPlayerPrefs.GetInt(key, value);
    }

    protected override void SavePref()
    {
        MKPlayerPrefs.SetInt(key, value);
        MKPlayerPrefs.Save(true);
    }
}
