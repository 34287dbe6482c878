/*
 * A hat ShopItem that adds an image name, a duration and exploration and quest reward flags. Its
 * sprites load from HatItemImages resources, and its item category is set to Hat.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Hat Item.asset", menuName = "KittyKeeper/HatItems/Hat")]
public class ShopHatItem : ShopItem {
    [SerializeField]
    private string imageName;

    [SerializeField]
    private int duration;

    [SerializeField]
    private bool explorationReward = false;

    [SerializeField]
    private bool questReward = false;

    public string ImageName {
        get { return imageName; }
    }

    public int Duration {
        get { return duration; }
    }

    public bool ExplorationReward {
        get { return explorationReward; }
    }
    public bool QuestReward {
        get { return questReward; }
    }

    public float XpPercent {
        get {
            // Turns the base multiplier into a percentage; for example, 0.25 becomes 25.
            return XpMultiplier * 100f;
        }
    }

    public override Sprite Sprite {
        get { return SpriteManager.GetResourceSprite("HatItemImages/" + imageName); }
    }

	public override Sprite SpriteThumbnail {
		get { return SpriteManager.GetResourceSprite("HatItemImages/Thumbs/" + imageName); }
	}

    public override string NameTerm {
        // The base NameTerm serves as the format string, filled with "Hats" and the item id.
        get { return string.Format(base.NameTerm, "Hats", UniqueTranslationKey); }
    }

    private string UniqueTranslationKey {
        get {
            return ItemId;
        }
    }

	protected override void SetCategory() {
		itemCategory = ItemManager.ItemCategories.Hat;
	}

    public static bool IsHatOwned(ShopHatItem shopHatItem) {
        // Ownership is answered by HatManager, not by ItemManager.
        return HatManager.Instance.GetHatOwned(shopHatItem);
    }
}
