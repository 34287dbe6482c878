/// <summary>
/// Stores a bool preference in MKPlayerPrefs under key, reading and writing it through the base
/// class's Value.
/// </summary>
public class ObservablePrefBool : ObservablePref<bool>
{
	public ObservablePrefBool()
	{
	}

	public ObservablePrefBool(string key, bool defaultValue = false)
		: base(key, defaultValue)
	{
	}

	protected override void LoadPref()
	{
		// The current value is passed as the fallback for a missing key.
		Value = TorvaRa.MKPlayerPrefs.GetBool(key, value);
	}

	protected override void SavePref()
	{
		TorvaRa.MKPlayerPrefs.SetBool(key, value);
		TorvaRa.MKPlayerPrefs.Save(true);
	}
}
