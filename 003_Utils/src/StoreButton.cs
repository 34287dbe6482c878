/*
 * Drives one shop entry's button from a ShopItem. ConfigureButton sets the price, level-lock,
 * XP-bonus and new-item labels from ItemManager owned and placed counts and the player's level.
 * CalculateSoldStatus then picks the sold-out or out-of-stock badge, and it runs again whenever
 * IsAvailable is set and on Select and Deselect. Awake fetches the background image that
 * ConfigureButton, Select and Deselect swap sprites on, so it must run first.
 */
using UnityEngine;
using TorvaRa;
using TMPro;

public class StoreButton : KittyButton
{
	[SerializeField]
	ManagedImage itemImage = null;
	[SerializeField]
	TextMeshProUGUI priceText = null;
	[SerializeField]
	TextMeshProUGUI lockedText = null;
	[SerializeField]
	UnityEngine.UI.Image mapIcon = null;

	[SerializeField]
	UnityEngine.UI.Image xpImage = null;
	[SerializeField]
	TextMeshProUGUI xpMultiplier = null;
	[SerializeField]
	Sprite selectedSprite = null;
	[SerializeField]
	Sprite deselectedSprite = null;
	[SerializeField]
	ManagedImage availableImage = null;
	[SerializeField]
	private UnityEngine.UI.Image glowImage = null;
	[SerializeField]
	TextMeshProUGUI newItem;

	UnityEngine.UI.Image buttonImage;
	ShopItem item;

	bool isUnlocked;
	bool isPlaced;
	bool available = false;

	const string IconPrefix = "ShopBadges/Icon_";

	public ManagedImage AvailableImage
	{
		get { return availableImage; }
	}

	public UnityEngine.UI.Image GlowImage
	{
		get { return glowImage; }
	}

	public TextMeshProUGUI NewItem
	{
		get { return newItem; }
	}

	public ShopItem Item
	{
		get { return item; }
	}

	public bool IsAvailable
	{
		get { return available;  }
		set
		{
			available = value;
			CalculateSoldStatus();
		}
	}

	protected override void Awake () 
	{
		buttonImage = GetComponentInChildren<UnityEngine.UI.Image>();
	}

    protected override void Start ()
    {
		if (item != null)
		{
			itemImage.SetSprite(ManagedSprite.GetParameterWrapper(item, true, null));
			CalculateSoldStatus();
		}
	}
	
	public void ConfigureButton(ShopItem item)
	{
		this.item = item;
		buttonImage.sprite = deselectedSprite;

        newItem.gameObject.SetActive(item.IsNew);
        priceText.gameObject.SetActive(!item.ItemLocked && item.Location == null);
		priceText.text = item.ItemCost.CostString;
		// Owned copies that are not yet placed cost nothing to place, so the cost text is replaced
		// by Free. For example, owned 2 and placed 1 shows Free.
		if (ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item))
		{
			priceText.text = Translation.Get("Panels/Common/Status/Free");
		}
		else if (item.dailyRewardUnlocked && ItemManager.Instance.GetItemPlacedCount(item) < 1)
		{
			// A daily-reward item with no copy placed is also shown as free.
			priceText.text = Translation.Get("Panels/Common/Status/Free");
		}
		else if(item.dailyRewardUnlocked && ItemManager.Instance.GetItemPlacedCount(item) == 1 && PlayerLevel.Instance.Level < item.MinimumLevel)
		{
			// A daily-reward item already placed once, with the player below its minimum level,
			// shows no price.
			priceText.gameObject.SetActive(false);
		}
		else if(item.dailyRewardUnlocked && priceText.gameObject.activeInHierarchy == false)
		{
			priceText.gameObject.SetActive(true);
		}

		mapIcon.gameObject.SetActive(false);

		bool showXpImage = item.XpMultiplier > 0;
		xpImage.gameObject.SetActive(showXpImage);
		xpMultiplier.gameObject.SetActive(showXpImage);
		xpMultiplier.text = showXpImage ? string.Format("+{0}%", item.XpMultiplier) : "0%";

		ShopFurnitureItem furnitureItem = item as ShopFurnitureItem;

		// Furniture that can be found through a story quest is treated as unlocked even when
		// ItemLocked is set.
		bool storyQuestFindable = furnitureItem != null && furnitureItem.StoryQuestFindable;

		if (item.ItemLocked && !storyQuestFindable)
		{
			// locked item
			lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), item.MinimumLevel);
			// Locked items are dimmed to 30% opacity and labelled with the level that unlocks
			// them.
			itemImage.color = new Color(1, 1, 1, 0.3f);
		}
		else
		{	
			// not locked
			lockedText.gameObject.SetActive(false);

			if (storyQuestFindable)
			{
				// For findable furniture the price label only shows while an owned copy remains
				// unplaced.
				priceText.gameObject.SetActive(ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item));
			}
		}

		// Zero-cost items reuse the locked label, emptied, and show it only while the item is not
		// owned.
		if (this.item.ItemCost.CostAmount == 0)
		{
			lockedText.text = string.Empty;
			lockedText.gameObject.SetActive(ItemManager.Instance.GetItemOwned(item) == false);
		}

		CalculateSoldStatus();
	}

	protected override void PlayClick()
	{
		TorvaRa.MKAudioManager.Play("select furniture", Utils.SoundLibraries.Sounds);
		if(animator != null)
		{
			animator.SetTrigger("Clicked");
		}
	}

	public void ButtonPressed()
	{
	}
	
	void CalculateSoldStatus()
	{
		isUnlocked = ItemManager.Instance.GetItemOwned(item);
		isPlaced = ItemManager.Instance.GetItemPlaced(item);

		bool isFindable = item.Location != null;

		// When the item is owned, placed and marked unavailable, the badge shows sold out if the
		// count equals Quantity or the item has a location, and out of stock otherwise.
		if(isUnlocked && isPlaced && IsAvailable == false)
		{
            MKLog.Log("ITEM IS OUT OF STOCK: " + item.ItemName);
            availableImage.gameObject.SetActive(true);
			if(item.GetCount() == item.Quantity || isFindable)
			{
				availableImage.SetSprite(SoldOutSprite(), loadOrigin:ManagedSprite.LoadOrigins.Resources);
			}
			else
			{
				availableImage.SetSprite(OutOfStockSprite(), loadOrigin:ManagedSprite.LoadOrigins.Resources);
			}
		}
		else
		{
			// Findable items already owned and placed get the sold-out icon even while available,
			// while other available items hide the badge.
			if(isFindable && isUnlocked && isPlaced)
			{
				availableImage.SetSprite(SoldOutSprite(), loadOrigin:ManagedSprite.LoadOrigins.Resources);
			}

			if (isFindable == false || AvailableImage.sprite == null)
			{
				availableImage.gameObject.SetActive(false);
			}
		}

		// This runs last, so a daily-reward item above the player's level ends with the
		// out-of-stock icon, overriding the sprite chosen above, though visibility stays as
		// already set.
		if (item.MinimumLevel > PlayerLevel.Instance.Level.Value && item.dailyRewardUnlocked)
		{
			availableImage.SetSprite(OutOfStockSprite(), loadOrigin:ManagedSprite.LoadOrigins.Resources);
		}
	}

	public void Select()
	{
		buttonImage.sprite = selectedSprite;
		// Selecting disables the button, and Deselect re-enables it unless stayDisabled is true.
		Interactable = false;
        CalculateSoldStatus();
	}

	public void Deselect(bool stayDisabled = false)
	{
		buttonImage.sprite = deselectedSprite;

		if (!stayDisabled)
		{
			Interactable = true;
		}
        CalculateSoldStatus();
    }

    void HasSoldOut()
    {
		availableImage.SetSprite(SoldOutSprite(), loadOrigin:ManagedSprite.LoadOrigins.Resources);
		availableImage.preserveAspect = true;
		availableImage.gameObject.SetActive(true);
	}
	
	void HasRunOutOfStock()
	{
		availableImage.SetSprite(OutOfStockSprite(), loadOrigin:ManagedSprite.LoadOrigins.Resources);
		availableImage.preserveAspect = true;
		availableImage.gameObject.SetActive(true);
	}

	Sprite OutOfStockSprite()
	{
		return SpriteManager.GetResourceSprite(IconPrefix + "OutOfStock");
	}
	
	Sprite SoldOutSprite()
	{
		return SpriteManager.GetResourceSprite(IconPrefix + "SoldOut");
	}
}
