/*
 * Extends the base preview cell with location, availability, XP bonus, lock and "new" indicators
 * for the store. Three configure methods fill it for a furniture item, a hat or a kitty. Each sets
 * the title and image, then explicitly turns indicators on or off for that kind of item, so one
 * cell can be reused across kinds. Clear hides everything. Furniture state comes from ItemManager
 * ownership, findability, story quests, the player level and active acquire-furniture quests.
 */
using System.Collections;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorePreviewCell : InventoryShopPanelPreviewCell
{
	[SerializeField]
	private ManagedImage locationImage;

	[SerializeField]
	private TextMeshProUGUI locationFound;

	[SerializeField]
	private TextMeshProUGUI availableText;

	[SerializeField]
	private Image availabilityImage;

	[SerializeField]
	private Sprite outOfStockImage;

	[SerializeField]
	private Sprite soldOutImage;

	[SerializeField]
	private Image xpImage;

	[SerializeField]
	private TextMeshProUGUI xpMultiplier;

	[SerializeField]
	private RectTransform lockedGroup;

	[SerializeField]
	private TextMeshProUGUI lockedText;

	[SerializeField]
	private TextMeshProUGUI newItem;

	public void Clear()
	{
		locationImage.gameObject.SetActive(false);
		locationFound.gameObject.SetActive(false);
		availableText.gameObject.SetActive(false);
		availabilityImage.gameObject.SetActive(false);
		xpImage.gameObject.SetActive(false);
		xpMultiplier.gameObject.SetActive(false);
		newItem.gameObject.SetActive(false);
		lockedGroup.gameObject.SetActive(false);
		mainButton.gameObject.SetActive(false);
		xpImage.gameObject.SetActive(false);
		infoText.gameObject.SetActive(false);
		SetItemImageEnabled(false);
		previewTitle.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns true only for an item that is not owned, is findable, and whose special-event flag
	/// equals includeSpecialEventItems; the default of false excludes event items.
	/// </summary>
	private static bool IsOwnedFindable(ShopFurnitureItem shopFurnitureItem, bool includeSpecialEventItems = false)
	{
		return shopFurnitureItem != null && ItemManager.Instance != null && !ItemManager.Instance.GetItemOwned(shopFurnitureItem) && shopFurnitureItem.IsFindable && shopFurnitureItem.IsSpecialEventItem == includeSpecialEventItems;
	}

	private static bool IsOwned(ShopFurnitureItem shopFurnitureItem)
	{
		return shopFurnitureItem != null && ItemManager.Instance != null && ItemManager.Instance.GetItemOwned(shopFurnitureItem);
	}

	private static bool IsFindable(ShopFurnitureItem shopFurnitureItem)
	{
		return shopFurnitureItem != null && shopFurnitureItem.IsFindable;
	}

	/// <summary>
	/// A null item gives false: !IsOwned is true but IsFindable is false, so the check
	/// short-circuits before IsSpecialEventItem is read.
	/// </summary>
	private static bool ShouldShowSilhouete(ShopFurnitureItem shopFurnitureItem)
	{
		return !IsOwned(shopFurnitureItem) && IsFindable(shopFurnitureItem) && !shopFurnitureItem.IsSpecialEventItem;
	}

	public void ConfigureCellForFurnitureItem(ShopFurnitureItem item)
	{
		previewTitle.text = item.ItemName;
		ClearItemImage();
		SetItemImage(ManagedSprite.GetParameterWrapper(item));
		bool is_owned_findable = IsOwnedFindable(item);
		bool is_owned = !IsOwned(item);
		SetItemImageColour(ShouldShowSilhouete(item));
		// item_locked only gates the level-lock overlay. Story-quest findables clear it, so they
		// never show the level lock.
		bool item_locked = true;
		// An item counts as having a location if it has a Location or is findable.
		bool item_has_location = item != null && (item.Location != null || item.IsFindable);
		locationImage.gameObject.SetActive(item_has_location);
		locationFound.gameObject.SetActive(item_has_location);
		infoText.gameObject.SetActive(false);
		if (item_has_location)
		{
			// For story-quest findables, the location picture is replaced by centred text. The
			// text names the story chain, or is a generic story-quest text when no chain is found.
			if (item.StoryQuestFindable)
			{
				StoryChain storyChain = Singleton<StoryChainController>.Instance.FindChainForFindable(item);
				item_locked = false;
				locationImage.gameObject.SetActive(false);
				locationFound.alignment = TextAlignmentOptions.Center;
				if (storyChain != null)
				{
					locationFound.text = string.Format(Translation.Get("Panels/ShopPanel/ItemFound/StoryQuestChain/Text"), storyChain.DisplayName);
				}
				else
				{
					locationFound.text = Translation.Get("Panels/ShopPanel/ItemFound/StoryQuest/Text");
				}
			}
			else
			{
				availableText.gameObject.SetActive(false);
				locationImage.gameObject.SetActive(true);
				if (item.Location != null)
				{
					locationImage.SetSprite(ManagedSprite.GetParameterWrapper(item.Location, false, SpriteManager.TransparentSprite));
					locationFound.text = string.Format(Translation.Get("Panels/ShopPanel/ItemFound/AtLocation/Text"), item.Location.NameText);
				}
				locationFound.alignment = TextAlignmentOptions.MidlineLeft;
			}
		}
		else
		{
			availableText.gameObject.SetActive(false);
		}
		// For example, XpMultiplier 15 shows "+15%"; a value of zero or less hides the XP row.
		bool item_has_xp = item.XpMultiplier > 0f;
		xpImage.gameObject.SetActive(item_has_xp);
		xpMultiplier.gameObject.SetActive(item_has_xp);
		xpMultiplier.text = (item_has_xp ? string.Format("+{0}%", item.XpMultiplier) : "0%");
		bool item_owned = ItemManager.Instance.GetItemOwned(item);
		// The availability badge only shows for owned items whose count equals Quantity.
		availabilityImage.gameObject.SetActive(item_owned && item.GetCount() == item.Quantity);
		if (item_owned)
		{
			// Out of stock wins when the item's minimum level is above the player's level and
			// dailyRewardUnlocked is set; otherwise a full count shows sold out.
			if (item.MinimumLevel > PlayerLevel.Instance.Level.Value && item.dailyRewardUnlocked)
			{
				availabilityImage.sprite = outOfStockImage;
			}
			else if (item.GetCount() == item.Quantity)
			{
				availabilityImage.sprite = soldOutImage;
			}
		}
		newItem.gameObject.SetActive(item.IsNew);
		// Both conditions must hold, so a level-locked story-quest findable shows no lock overlay.
		if (item.ItemLocked && item_locked)
		{
			lockedGroup.gameObject.SetActive(true);
			lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), item.MinimumLevel);
			SetItemImageColour(true);
		}
		else
		{
			lockedGroup.gameObject.SetActive(false);
		}
		mainButton.gameObject.SetActive(true);
		previewTitle.gameObject.SetActive(true);
		// An unowned item with a location offers Explore instead of a price, and the button is
		// only usable when SirHerbertSherbet is present.
		if (!ItemManager.Instance.GetItemOwned(item) && item_has_location)
		{
			mainButton.SetText(Translation.Get("Panels/Common/Term/Explore"));
			mainButton.Interactable = PlayerKitties.Instance.SirHerbertSherbet != null;
		}
		else
		{
			mainButton.SetText(item.ItemCost.CostString);
			mainButton.Interactable = true;
		}
		// The checks below can only hide the main button. An unowned story-quest findable is
		// hidden unless the first active acquire-furniture quest targets this item.
		bool show_main_button = item.StoryQuestFindable;
		if (show_main_button)
		{
			AcquireFurnitureQuestFactory.AcquireFurnitureQuest firstActiveQuestOfType = Singleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<AcquireFurnitureQuestFactory.AcquireFurnitureQuest>();
			if (firstActiveQuestOfType != null && firstActiveQuestOfType.FurnitureID == item.ItemId)
			{
				show_main_button = false;
			}
		}
		if (show_main_button && !item_owned)
		{
			mainButton.gameObject.SetActive(false);
		}
		// A level-locked item without a location gets no button at all.
		if (item.ItemLocked && !item_has_location)
		{
			mainButton.gameObject.SetActive(false);
		}
		// An owned, findable, non-event item loses its button once its count reaches Quantity.
		if (ItemManager.Instance.GetItemOwned(item) && item.GetCount() >= item.Quantity && item.IsFindable && !item.IsSpecialEventItem)
		{
			mainButton.gameObject.SetActive(false);
		}
		SetItemImageEnabled(true);
		previewTitle.gameObject.SetActive(true);
	}

	public void ConfigureCellForHatItem(ShopHatItem item)
	{
		previewTitle.text = item.ItemName;
		ClearItemImage();
		SetItemImage(ManagedSprite.GetParameterWrapper(item));
		// A hat is silhouetted only while locked and when neither IsSpecialEventItem nor
		// IsKittyAdventuresItem is set.
		bool item_silhouette = !HatManager.Instance.IsHatUnlocked(item) && !item.IsSpecialEventItem && !item.IsKittyAdventuresItem;
		SetItemImageColour(item_silhouette);
		locationImage.gameObject.SetActive(false);
		locationFound.gameObject.SetActive(false);
		availableText.gameObject.SetActive(false);
		availabilityImage.gameObject.SetActive(false);
		xpImage.gameObject.SetActive(false);
		xpMultiplier.gameObject.SetActive(false);
		newItem.gameObject.SetActive(false);
		lockedGroup.gameObject.SetActive(false);
		mainButton.gameObject.SetActive(true);
		mainButton.Interactable = true;
		mainButton.SetText(item.ItemCost.CostString);
		xpImage.gameObject.SetActive(true);
		xpMultiplier.gameObject.SetActive(true);
		// For example, XpPercent 10 gives "10%", without the plus sign that furniture uses.
		xpMultiplier.text = string.Format("{0}%", item.XpPercent);
		infoText.text = string.Empty;
		infoText.gameObject.SetActive(true);
		SetItemImageEnabled(true);
		previewTitle.gameObject.SetActive(true);
		// A level lock shows the required level and hides the price button.
		if (item.ItemLocked)
		{
			lockedGroup.gameObject.SetActive(true);
			lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), item.MinimumLevel);
			mainButton.gameObject.SetActive(false);
		}
		// Exploration rewards override the lock: the button returns as Explore and the overlay is
		// hidden. The button is usable only once the hat is no longer locked.
		if (item.ExplorationReward)
		{
			mainButton.SetText(Translation.Get("Panels/Common/Term/Explore"));
			mainButton.gameObject.SetActive(true);
			mainButton.Interactable = !item.ItemLocked;
			lockedGroup.gameObject.SetActive(false);
		}
	}

	public void ConfigureForKittyItem(CustomKittyAttributes kitty)
	{
		previewTitle.text = kitty.Name;
		ClearItemImage();
		SetItemImage(ManagedSprite.GetParameterWrapper(kitty));
		// Kitties are never silhouetted; the default argument paints the image white.
		SetItemImageColour();
		locationImage.gameObject.SetActive(false);
		locationFound.gameObject.SetActive(false);
		availableText.gameObject.SetActive(false);
		availabilityImage.gameObject.SetActive(false);
		xpImage.gameObject.SetActive(false);
		xpMultiplier.gameObject.SetActive(false);
		newItem.gameObject.SetActive(false);
		lockedGroup.gameObject.SetActive(false);
		mainButton.gameObject.SetActive(true);
		mainButton.Interactable = true;
		xpImage.gameObject.SetActive(true);
		xpMultiplier.gameObject.SetActive(true);
		// The multiplier is looked up by the kitty's catId, and the XP row is always shown for
		// kitties.
		xpMultiplier.text = string.Format("{0}%", KittyManager.Instance.GetKittyItem(kitty.catId).Multiplier);
		infoText.gameObject.SetActive(false);
		SetItemImageEnabled(true);
		previewTitle.gameObject.SetActive(true);
	}

	/// <summary>
	/// Waits until the end of the current frame before setting the sprite; it must be started as a
	/// coroutine to run at all.
	/// </summary>
	private IEnumerator LoadCatSprite(CustomKittyAttributes kitty)
	{
		yield return new WaitForEndOfFrame();
		SetItemImage(ManagedSprite.GetParameterWrapper(kitty));
	}

}
