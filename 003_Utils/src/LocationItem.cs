/*
 * A ScriptableObject asset describing one explorable location: its id, map icon, characters,
 * places, visit-time bounds and the rewards and lure recipe for its rare cats. When enabled, it
 * writes itself into the Location of each furniture shop item and hat item it rewards.
 * GetRandomVisitTime scales the configured bounds by player level. CalculateChance scores a
 * player's lure combo against the location's recipe by averaging, per fish type, how close the
 * offered count comes to the required count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Location Item.asset", menuName = "KittyKeeper/LocationItems/Location")]
public class LocationItem : ScriptableObject {

	/// <summary>
	/// FormerlySerializedAs lets assets serialized under the name locationName still load into id.
	/// </summary>
	[SerializeField]
	[FormerlySerializedAs("locationName")]
	private string id;

	[SerializeField]
	private string mapIcon;

	[SerializeField]
	private bool hasVisited;

	[SerializeField]
	private List<CharacterItem> characters;

	[SerializeField]
	private List<string> places;

	[SerializeField]
	private int chanceMultiplier;

	[SerializeField]
	[Header("Rare cat recipes")]
	private LureCombo locationLureCombo;

	[SerializeField]
	private List<CatReward> locationKitties;

	[SerializeField]
	private List<FurnitureReward> locationFurniture;

	[SerializeField]
	private List<HatReward> locationHats;
    
	[SerializeField]
	private List<ShopClothesItem> locationClothing;

	[SerializeField]
	[Range(0f, 1f)]
	private float maximumChanceBonusPercentage;

	[Header("Exploration")]
	[SerializeField]
	private int minVisitTime = 30;

	[SerializeField]
	private int maxVisitTime = 60;

	public string Id {
		get { return id; }
	}

	public string NameTerm {
		// Built from the Unity asset name, not from Id, so renaming the asset changes the
		// translation term.
		get { return string.Format("Locations/{0}/Name", name); }
	}

	public string NameText {
		get { return Translation.Get(NameTerm); }
	}

	public string MapIcon {
		get { return mapIcon; }
	}

	/// <summary>
	/// The zoomed sprite path uses the asset name, while the unzoomed path uses the separate
	/// mapIcon field.
	/// </summary>
	public string MapIconSpriteResourcePath(bool zoomed = false) {
		if (zoomed) {
			return string.Format("MapLocations/{0}", this.name);
		}
		else {
			return string.Format("MapIcons/{0}", mapIcon);
		}
	}

	public bool HasVisited {
		get { return hasVisited; }
	}

	public List<CharacterItem> Characters {
		get { return characters; }
	}

	public List<string> Places {
		get { return places; }
	}

	public int ChanceMultiplier {
		get { return chanceMultiplier; }
	}

	public int MinVisitTime {
		get { return minVisitTime; }
	}

	public int MaxVisitTime {
		get { return maxVisitTime; }
	}

	/// <summary>
	/// Sets the Location of each rewarded furniture shop item and hat item to this asset; entries
	/// whose item reference is null are skipped.
	/// </summary>
	private void OnEnable() {
		foreach (var item in locationFurniture) {
			if (item.ShopItem == null) {
				continue;
			}
            item.ShopItem.Location = this;
        }
		foreach (var item in locationHats) {
			if (item.HatItem == null) {
				continue;
			}
            item.HatItem.Location = this;
        }
    }

	/// <summary>
	/// Below level 10 both bounds are multiplied by the level; for example, level 3 with bounds 30
	/// and 60 gives a range of 90 to 180. From level 10 on, the bounds are fixed at 600 and 18000.
	/// The integer overload of Random.Range excludes the maximum.
	/// </summary>
	public virtual int GetRandomVisitTime() {
		int minVisitTimeSeconds = MinVisitTime;
		int maxVisitTimeSeconds = MaxVisitTime;
		if (PlayerLevel.Instance.Level < 10) {
			minVisitTimeSeconds *= PlayerLevel.Instance.Level.Value;
			maxVisitTimeSeconds *= PlayerLevel.Instance.Level.Value;
		}
		else {
			minVisitTimeSeconds = 600;
			maxVisitTimeSeconds = 18000;//time 300 min * 60 = 18000
		}

		return UnityEngine.Random.Range(minVisitTimeSeconds, maxVisitTimeSeconds);
	}

	// rare cats
	#region Rare cats
	/// <summary>
	/// Represented by the struct to ensure copied, user-friendly properties.
	/// </summary>
	[Serializable]
	public struct LureCombo {
		/// <summary>
		/// As much as the player can have as bait.
		/// </summary>
		public int salmon, 
				   tuna, 
				   mackerel;

		public LureCombo(int salmon, int tuna, int mackerel) {
			this.salmon = salmon;
			this.tuna = tuna;
			this.mackerel = mackerel;
		}

		/// <summary>
		/// Sum of the lure combination
		/// </summary>
		public int TotalLures {
			get { return salmon + tuna + mackerel; }
		}
	}

	public LureCombo LocationLureCombo {
		get { return locationLureCombo; }
	}

	public List<CatReward> LocationKitties {
		get { return locationKitties; }
	}

	/// <summary>
	/// The list named found collects the rewards whose kitty catId does not appear in the player's
	/// CatCollection.
	/// </summary>
	public List<CatReward> LocationKittiesUnfound {
		get {
			List<CatReward> found = new List<CatReward>();
			foreach (var reward in locationKitties) {
				KittyItem rewardKitty = reward.KittyItem;
				if (PlayerKitties.Instance.CatCollection.Where(kitty => kitty.catId == rewardKitty.Attributes.catId).Count() == 0) {
					found.Add(reward);
				}
			}
			return found;
		}
	}


	public List<FurnitureReward> LocationFurniture {
		get { return locationFurniture; }
	}

	/// <summary>
	/// Unlike the kitties list, this one asks ItemManager whether the reward's shop item is owned.
	/// </summary>
	public List<FurnitureReward> LocationFurnitureUnfound {
		get {
			List<FurnitureReward> found = new List<FurnitureReward>();
			foreach (var reward in locationFurniture) {
				// if the item is not owned, add it as an unfound reward.
				if (!ItemManager.Instance.GetItemOwned(reward.ShopItem)) {
					found.Add(reward);
				}
			}
			return found;
		}
	}

	public List<HatReward> LocationHats {
		get { return locationHats; }
	}

	public List<ShopClothesItem> LocationClothing {
		get { return locationClothing; }
	}

	public float MaximumChanceBonusPercentage {
		get { return maximumChanceBonusPercentage; }
	}

	/// <summary>
	/// A required count of zero returns 0 and leaves divisionAmount unchanged, so that fish type
	/// does not affect the average. Otherwise an offered count at or above the requirement scores
	/// 1, and a smaller count scores offered/required; for example, 4 required and 3 offered gives
	/// 1 - 1/4 = 0.75.
	/// </summary>
	private float GetCompletionPercentage(int locationCombo, int combo, ref float divisionAmount) {
		float clampedResult = 0f;
		int differenceInTimes = Mathf.Abs(locationCombo - combo);

		if (locationCombo != 0) {
			// player lures are more than required: 100% chance
			if (locationCombo - combo < 0) {
				clampedResult = 1f;
			}
			// player lures are less than required for kitty
			// clamped between zero and 1f
			else {
				clampedResult = Mathf.Clamp01(1f - ((float)differenceInTimes / (float)locationCombo));
			}

			// if the current for lureBonus calculation is relevant, increment the divider.
			++divisionAmount;
		}

		return clampedResult;
	}

	/// <summary>
	/// Averages only over the fish types the recipe requires. For example, with a recipe of tuna 2
	/// and mackerel 4, an offer of tuna 2 and mackerel 2 scores 1 and 0.5, and dividing by 2 gives
	/// 0.75.
	/// </summary>
	public float CalculateChance(LureCombo combo, bool isCandy = false) {
		float divisionAmount = 0f;
		float fishResult = GetCompletionPercentage(locationLureCombo.mackerel, combo.mackerel, ref divisionAmount);
		float chickenResult = GetCompletionPercentage(locationLureCombo.tuna, combo.tuna, ref divisionAmount);
		float goldResult = GetCompletionPercentage(locationLureCombo.salmon, combo.salmon, ref divisionAmount);
		return (fishResult + chickenResult + goldResult) / divisionAmount;
	}
	#endregion
}
