/*
 * Date-time pref that reads and writes through MKPlayerPrefs' date helpers, passing the held value
 * as the fallback when loading and calling Save(true) after each write.
 */
using System;
using TorvaRa;

/// <summary>
/// Observable wrapper for DateTime
/// </summary>
public class ObservablePrefDateTime : ObservablePref<DateTime>
{
    public ObservablePrefDateTime()
        : base()
    {
    }

    public ObservablePrefDateTime(string key, DateTime defaultValue = default(DateTime))
        : base(key, defaultValue)
    {
    }

    protected override void LoadPref()
    {
        Value = MKPlayerPrefs.GetDate(key, value);
    }

    protected override void SavePref()
    {
        MKPlayerPrefs.SetDate(key, value);
        MKPlayerPrefs.Save(true);
    }
}
