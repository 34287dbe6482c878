/*
 * A scene singleton that holds the location assets and two persisted id lists: locked island
 * locations and introduced locations. Each list is stored as a JSON string array in MKPlayerPrefs.
 * Awake registers the instance, and Start loads both lists, so the lists are only filled after
 * Start. When no saved data exists, defaults come from chest purchases and player level, and are
 * then saved. Lookups find a location by id, by furniture reward or by rare cat. Island locations,
 * of type IslandLocationItem, are the only ones that can be locked, and most lookups skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocationManager : MonoBehaviour {

	[SerializeField]
	private List<LocationItem> locations;

	[SerializeField]
	private List<string> lockedLocations;

	private const string lockedIslandPrefs = "LocationManager_LockedIslandLocations";

	public static LocationManager Instance { get; private set; }

	public List<LocationItem> Locations {
		get { return locations; }
	}

	public List<string> LockedLocations {
		get { return lockedLocations;  }
	}

	public List<string> IntroducedLocations { get; private set; }

	/// <summary>
	/// A second instance returns early, leaving Instance on the first; the second instance is not
	/// destroyed.
	/// </summary>
	private void Awake() {
		if (Instance != null) {
			return;
		}
		Instance = this;
	}

	private void Start() {
		LoadLockedLocations();
		LoadIntroducedLocations();
	}

	/// <summary>
	/// On first load, the two islands are locked unless their matching bonus chest slot is
	/// purchased. Each SetIslandLockState call saves the list and refreshes MapManager, so
	/// MapManager must already exist. Because of that save, later loads read the stored JSON
	/// instead.
	/// </summary>
	private void LoadLockedLocations() {
		lockedLocations = new List<string>();

		if (!TorvaRa.MKPlayerPrefs.HasKey(lockedIslandPrefs)) {
			// lock islands that have not been purchased
			SetIslandLockState("Treasure Trail", !Singleton<KittyChestsManager>.Instance.HasPurchasedBonusChestSlot1);
			SetIslandLockState("Mount Meow", !Singleton<KittyChestsManager>.Instance.HasPurchasedBonusChestSlot2);
		} else {
			string data = TorvaRa.MKPlayerPrefs.GetString(lockedIslandPrefs, string.Empty);
			lockedLocations = JsonHelper.FromJson<string>(data).ToList();
		}
	}

	public void SaveLockedLocations() {
		string json = JsonHelper.ToJson(lockedLocations.ToArray());
		TorvaRa.MKPlayerPrefs.SetString(lockedIslandPrefs, json);
		TorvaRa.MKPlayerPrefs.Save(true);
	}

	/// <summary>
	/// On first load, every non-island location whose unlock level is at or below the player's
	/// level counts as introduced. Locations with no unlock level are left out.
	/// </summary>
	private void LoadIntroducedLocations() {

		IntroducedLocations = new List<string>();

		if (!TorvaRa.MKPlayerPrefs.HasKey(introducedLocationsPrefsKey)) {


			// if this is the first time saving introduced locations to player prefs, we also may be in the situation
			// where we are fixing ourselves after a bug that caused lost introduction data.
			foreach (var location in Locations) {

				if (location == null) {
					continue;
				}
				if (location is IslandLocationItem) {
					continue;
				}
				int? expectedLevel = GetUnlockedLevel(location);
				if (expectedLevel.HasValue && expectedLevel.Value <= PlayerLevel.Instance.Level) {
					IntroducedLocations.Add(location.Id);
				}
			}

			// save this out immediately
			SaveIntroducedLocations();
		} else {

			string data = TorvaRa.MKPlayerPrefs.GetString(introducedLocationsPrefsKey, string.Empty);
			IntroducedLocations = JsonHelper.FromJson<string>(data).ToList();
		}
	}

	public void SaveIntroducedLocations() {
		string json = JsonHelper.ToJson(IntroducedLocations.ToArray());
		TorvaRa.MKPlayerPrefs.SetString(introducedLocationsPrefsKey, json);
		TorvaRa.MKPlayerPrefs.Save(true);
	}

	/// <summary>
	/// Matches on Id, not on the asset name or the translated name; with duplicate ids, the first
	/// in list order wins.
	/// </summary>
	public LocationItem GetLocationWithName(string name) {
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		return Locations.FirstOrDefault(location => location.Id == name);
	}

	/// <summary>
	/// Gets the location that is able to yield a result for the given shop item id. Will return null if it cannot be found
	/// at any of the story areas.
	/// </summary>
	public LocationItem GetLocationWithFindable(ShopItem item) {
		if (item == null) {
			return null;
		}

		if (Locations != null) {
			foreach (var location in Locations) {
				if (location as IslandLocationItem != null) {
					continue;
				}

                // Only furniture rewards are checked, compared by reference to the given shop
                // item.
                if (location.LocationFurniture.FirstOrDefault(reward => reward.ShopItem == item) != null) {
					return location;
                }                
            }
		}

		return null;
	}

    private const string introducedLocationsPrefsKey = "LocationManager_IntroducedLocations";

	/// <summary>
	/// Ids that do not resolve to an IslandLocationItem are ignored, so only islands ever enter
	/// lockedLocations. Locking an already locked island adds its id again. Every call that gets
	/// past these checks saves and refreshes the map.
	/// </summary>
	public void SetIslandLockState(string location, bool lockLocation = true) {

		if (string.IsNullOrEmpty(location)) {
			return;
		}

		if (GetLocationWithName(location) as IslandLocationItem == null) {
			return;
		}

		if (lockLocation) {
			lockedLocations.Add(location);			
		}
		else {
			lockedLocations.Remove(location);
		}
		SaveLockedLocations();
		MapManager.Instance.UpdateMapLocations();
    }

	public List<LocationItem> LocationsWithoutMysteryIslandAreas {
		get {
			return Locations
                .Where(location => location as IslandLocationItem == null)
                .ToList();
		}
	}

	public List<LocationItem> IslandLocations {
		get {
			return Locations
				.Where(location => location as IslandLocationItem != null)
				.ToList();
		}
	}

    /// <summary>
    /// Compares the location's Id with the stored strings; these match because SetIslandLockState
    /// only accepts names that GetLocationWithName resolves by Id.
    /// </summary>
    public bool IsLocationLocked(LocationItem location) {
        if (location == null) {
            return false;
        }
        return lockedLocations.Contains(location.Id);
    }

	/// <summary>
	/// Finds the first location that can provide a reward for the given kitty attributes
	/// </summary>
	public LocationItem FindLocationForRareCat(CustomKittyAttributes kitty) {
		if (kitty == null) {
			return null;
		}

		// The attributes are resolved to their KittyItem through catId, because rewards are
		// compared by KittyItem reference; non-island locations are scanned in list order.
		KittyItem item = KittyManager.Instance.GetKittyItem(kitty.catId);
		if (item == null) {
			return null;
		}

		foreach (var location in LocationsWithoutMysteryIslandAreas) {
			foreach (var catReward in location.LocationKitties) {
				if (catReward == null) {
					continue;
				}

				if (catReward.KittyItem == item) {
					return location;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the smallest level associated with a "level"
	/// </summary>
	public int? GetUnlockedLevel(LocationItem location) {

		if (location == null) {
			return null; 
		}

		// Island locations always report level 5, without looking at level data.
		if (location as IslandLocationItem != null) {
			return 5;
		}

		var level = PlayerLevel.Instance.AllLevelData.FirstOrDefault(data => data.exploreLocation != null && data.exploreLocation.Id == location.Id);
		// When no level entry explores this location, FirstOrDefault yields the default value, and
		// this null check on exploreLocation separates that case from a real match.
		if (level.exploreLocation != null) {
			return level.level;
		}

		return null;
	}
}
