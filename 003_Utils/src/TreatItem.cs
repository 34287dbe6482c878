/*
 * A treat asset of Room or Cat type, holding its cost, minimum level, pack images and tiers. Pack
 * helpers map a pack amount to its index in the player's PackAmounts and then to a Treats resource
 * sprite path. Duration reads only the first tier. TreatTier holds one tier's duration in hours
 * and its integer multipliers.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Treat Item.asset", menuName = "KittyKeeper/TreatItems/Treat")]
public class TreatItem : ScriptableObject {

	public enum Type {Room, Cat}

	[Header("Details")]
	[SerializeField]
	[Tooltip("this is a unique id and should not be changed")]
	private string treatName;

	[SerializeField]
	private string treatDisplayName;

	[SerializeField]
	private string treatDescription;

	[SerializeField]
	private int treatCost;

	[SerializeField]
	private Type treatType;

	[SerializeField]
	private string imageName;

	[Header("Lock")]
	[SerializeField]
	private int minimumLevelRequired;

	[Header("Packs")]
	[SerializeField]
	private string[] packImages;

	[Header("Tiers")]
	[SerializeField]
	private TreatTier[] tiers;

	public string TreatId {
		get { return treatName; }
	}

	public string TreatDisplayName {
		// The translation term is built from the treat type and asset name, for example
		// "Treats/Cat/<asset name>/DisplayName".
		get { return Translation.Get("Treats/{0}/{1}/DisplayName", this.treatType.ToString(), this.name); }
	}

	public string TreatDescription {
		get { return treatDescription; }
	}

	public int TreatCost {
		get { return treatCost; }
	}

	public Type TreatType {
		get { return treatType; }
	}

	public string ImageName {
		get { return imageName; }
	}

	public string ImageResourcePath {
		get { return "Treats/" + ImageName; }
	}

	public int MinimumLevelRequired {
		get { return minimumLevelRequired; }
	}

	public string[] PackImages {
		get { return packImages; }
	}

	public string GetPackImageString(int packIndex) {
		// Out-of-range indexes return null; for example, with 3 pack images, indexes 0 to 2 are
		// valid and index 3 returns null.
		if (packIndex < 0 || PackImages.Length <= packIndex) {
			return null;
		}

		return "Treats/" + PackImages[packIndex];
	}

	public Sprite GetPackImageSprite(int packIndex) {
		return SpriteManager.GetResourceSprite(GetPackImageString(packIndex));
	}

	public static int GetPackIndex(int pack) {
		// Returns -1 when player data or PackAmounts is missing or empty. Array.IndexOf also
		// returns -1 for an absent amount, and GetPackImageString then maps -1 to null.
		if (PlayerDataManager.Instance == null || PlayerDataManager.Instance.Treats.PackAmounts == null || PlayerDataManager.Instance.Treats.PackAmounts.Length < 1){
			return -1;
		}

		return System.Array.IndexOf(PlayerDataManager.Instance.Treats.PackAmounts, pack);
	}

	public TreatTier[] Tiers {
		get { return tiers; }
	}

	/// <summary>
	/// Only tiers[0] counts, in hours per the TreatTier tooltip; a missing or null first tier logs
	/// a message and returns 0.
	/// </summary>
	public int Duration {
		get {

			if (tiers == null || tiers.Length < 1) {
				Debug.Log("no treat tiers available");
				return 0;
			}

			if (tiers[0] == null) {
				Debug.Log("invalid tier data");
				return 0;
			}

			return tiers[0].duration;
		}
	}
}

[System.Serializable]
public class TreatTier {
	[Tooltip("Duration in hours")]
	public int duration;
	public int xpMultiplier;
	public int coinMultiplier;
	public int explorationLuckMultiplier;
}
