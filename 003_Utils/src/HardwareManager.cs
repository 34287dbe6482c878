/*
 * Keeps counts of owned hardware materials in a preference-backed dictionary keyed by MaterialKey,
 * looks items up in a serialized list, and raises add and remove events. The first instance to
 * wake sets the static Instance and creates the dictionary; any later instance returns before
 * touching either. Every lookup goes through AllHardware, which rebuilds a null-free copy of the
 * list on each call. Counts change through AddHardware, SetHardware and RemoveHardware; only add
 * and remove raise events, and SpendHardware removes only when the whole cost is owned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Manages the hardware for the game.
/// </summary>
public class HardwareManager : MonoBehaviour {
    public delegate void HardwareChangeDelegate(MaterialItem item, int count);
    public event HardwareChangeDelegate onHardwareAdded;
    public event HardwareChangeDelegate onHardwareRemoved;

	/// <summary>
	/// Passed, with a default value of 0, when the count dictionary is created in Awake.
	/// </summary>
	const string ownedMaterialsPref = "HardwareManager_Owned_Hardware_";
    ObservablePrefDictionary<ObservablePrefInt, int> ownedMaterials;
    
    public static HardwareManager Instance {
        get;
        private set;
    }
    
    public ObservablePrefDictionary<ObservablePrefInt, int> OwnedMaterials {
        get {
            return ownedMaterials;
        }
    }

    [SerializeField]
    List<MaterialItem> hardware;

    public List<MaterialItem> Hardware {
        get {
            return hardware;
        }
    }

    /// <summary>
    /// Builds a new list on every access, dropping null entries, so callers can change the result
    /// without touching the serialized list.
    /// </summary>
    public List<MaterialItem> AllHardware {
        get {
            List<MaterialItem> allHardware = new List<MaterialItem>();

            foreach (MaterialItem item in hardware) {
                if (item != null) { allHardware.Add(item); }
            }

            return allHardware;
        }
    }
    
    void Awake() {
        // A second instance returns here, so Instance keeps pointing at the first and this one
        // never creates its own dictionary.
        if (Instance != null) { return; }
        Instance = this;
		ownedMaterials = new ObservablePrefDictionary<ObservablePrefInt, int>(ownedMaterialsPref, 0);
    }

    public List<MaterialItem> GetHardwareWithCategory(MaterialItem.MaterialCategories category) {
        List<MaterialItem> items = new List<MaterialItem>();
        foreach (MaterialItem item in AllHardware) {
            if (item != null && item.Category == category) {
                items.Add(item);
            }
        }
        return items;
    }

    public MaterialItem GetRandomItem() {
        // The int overload of Random.Range excludes the max, so each non-null item is equally
        // likely; with no hardware, index 0 is out of range and the indexer throws.
        return AllHardware[Random.Range(0, AllHardware.Count)];
    }

    /// <summary>
    /// With an omit list, drops every item whose MaterialKey matches one in that list and picks
    /// uniformly from what remains.
    /// </summary>
    public MaterialItem GetRandomItem(List<MaterialItem> omit = null)
    {
        if (omit == null) {
            return GetRandomItem();
        }
            
        List<MaterialItem> newItems = new List<MaterialItem>();

        foreach(MaterialItem hw in AllHardware) {
            // The match found by FirstOrDefault is tested through its bool conversion; a found
            // match skips this item.
            if(omit.FirstOrDefault(material => material.MaterialKey == hw.MaterialKey)) {
                continue;
            }
            newItems.Add(hw);
        }

        // If every item is omitted, newItems is empty and indexing it throws.
        return newItems[Random.Range(0, newItems.Count)];
    }
    
    /// <summary>
    /// Matches on ID, whereas GetHardwareItem matches on MaterialKey.
    /// </summary>
    public MaterialItem GetHardwareItemWithName(string name) {
        if (string.IsNullOrEmpty(name)) { return null; }
        

        foreach (MaterialItem item in AllHardware) {
            if (item != null && item.ID == name) {
                return item;
            }
        }
        return null;
    }
    
    public MaterialItem GetHardwareItem(string key) {
        if (string.IsNullOrEmpty(key)) { return null; }

        foreach (MaterialItem item in AllHardware) {
            if (item.MaterialKey == key) {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a dictionary of all possible material ids as strings and the count of how much of each material we own.
    /// </summary>
    /// <returns>A dictionary with mapping materialId -> count all as strings.</returns>
    public Dictionary<string, string> GetHardwareDictionary()
    {
        Dictionary<string, string> items = new Dictionary<string, string>();
        foreach (MaterialItem item in AllHardware) {
            if (item != null) {
                // Dictionary.Add throws on a repeated key, so IDs in the hardware list must be
                // distinct.
                items.Add(item.ID, GetHardwareCount(item).ToString());
            }
        }
        return items;
    }

	public int GetHardwareCount(MaterialItem item) {
		if (item == null) { return 0; }
		// Counts are keyed by MaterialKey; a null entry reads as 0, otherwise the
		// ObservablePrefInt converts to int.
		ObservablePrefInt count = ownedMaterials [item.MaterialKey];
		return count != null ? count : 0;
    }
    
    public int GetHardwareCountWithName(string name)
    {
        if(string.IsNullOrEmpty(name)) { return 0; }
        return GetHardwareCount(GetHardwareItemWithName(name));
    }
    
    public int GetHardwareCount(string key)
    {
        if (string.IsNullOrEmpty(key)) { return 0; }
        return GetHardwareCount(GetHardwareItem(key));
    }

    public void AddHardware(MaterialItem item, int count)
    {
        if (item == null) { return; }

		// count is not checked here, so a negative value lowers the total and still raises
		// onHardwareAdded.
		ownedMaterials [item.MaterialKey].Value += count;
        if(onHardwareAdded != null) { onHardwareAdded(item, count); }
    }
    
    public void SetHardware(MaterialItem item, int count)
    {
		if(item == null) { return; }

		// Overwrites the count without raising either event.
		ownedMaterials [item.MaterialKey].Value = count;
    }

    public void RemoveHardware(MaterialItem item, int count) {
        if (item == null) { return; }

		// Clamps to the amount owned; e.g. owning 3 and removing 5 removes 3, and the event
		// reports 3.
		count = Mathf.Min (count, ownedMaterials [item.MaterialKey]);
		ownedMaterials [item.MaterialKey].Value -= count;
        if (onHardwareRemoved != null) { onHardwareRemoved(item, count); }
    }

    public bool CanRemoveHardware(MaterialItem item, int cost) {
        if (item == null) { return false; }
			
		int count = GetHardwareCount (item);
        return count >= cost;
    }
    
    public void SpendHardware(MaterialItem item, int cost) {
        if (item == null) { return; }

		// Owning 3 against a cost of 5 removes nothing and raises no event.
		if (CanRemoveHardware (item, cost)) {
			RemoveHardware (item, cost);
		}
    }
}
