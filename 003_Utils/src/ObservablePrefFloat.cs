/*
 * Keeps a float under a preference key in MKPlayerPrefs, reading it back on load and writing it
 * out on save.
 */
using TorvaRa;

public class ObservablePrefFloat : ObservablePref<float>
{
    public ObservablePrefFloat() { }

    public ObservablePrefFloat(string key, float defaultValue = 0.0f) : base(key, defaultValue) { }

    protected override void LoadPref()
    {
        // The value held before loading is the fallback when the key has no stored float.
        Value = MKPlayerPrefs.GetFloat(key, value);
    }

    protected override void SavePref()
    {
        MKPlayerPrefs.SetFloat(key, value);
        MKPlayerPrefs.Save(true);
    }
}
