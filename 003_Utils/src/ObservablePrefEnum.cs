/*
 * Stores an enum preference in MKPlayerPrefs as the name string of its value.
 */
using TorvaRa;
using System;
public class ObservablePrefEnum<T> : ObservablePref<T> where T : struct, IConvertible
{

    public ObservablePrefEnum() { }

    public ObservablePrefEnum(string key, T defaultValue = default(T)) : base(key, defaultValue) { }

    protected override void LoadPref()
    {
        try
        {
            // The current value's name is the fallback when the key is missing, and a stored name
            // that fails to parse keeps the current value.
            Value = (T)Enum.Parse(typeof(T), MKPlayerPrefs.GetString(key, value.ToString()));
        }
        catch
        {
            Value = value;
        }
    }

    protected override void SavePref()
    {
        MKPlayerPrefs.SetString(key, value.ToString());
        MKPlayerPrefs.Save(true);
    }
}
