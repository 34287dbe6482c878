/*
 * Keeps a list of distinct items saved as JSON under a player-prefs key. LoadItems must run first,
 * since it sets the key and creates the list; until then the list is null. AddItem skips
 * duplicates and saves straight away.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

public class Inventory<U> : IItem<U>
{
	protected string prefsKey;
	protected List<U> items;

	public Inventory()
	{
	}

	public List<U> GetItems()
	{
		return items;
	}
	
	public List<U> LoadItems(string prefsKey)
	{
		this.prefsKey = prefsKey;
		if (!MKPlayerPrefs.HasKey (prefsKey)) {
			items = new List<U> ();
		} else {
			string json = MKPlayerPrefs.GetString (prefsKey, "");
			// Loaded data is written back at once under the same key.
			items = new List<U>(JsonHelper.FromJson<U>(json));
			SaveItems();
		}
		return items;
    }

	public bool ContainsItem(U item)
	{
		return items.Contains (item);
	}

	public void AddItem(U item)
	{
		if (ContainsItem (item))
			return;

		items.Add (item);
		SaveItems();
	}

	public void SaveItems()
	{
		string saveString = JsonHelper.ToJson (items.ToArray());
		MKPlayerPrefs.SetString (prefsKey, saveString);
		MKPlayerPrefs.Save (true);
	}
}
