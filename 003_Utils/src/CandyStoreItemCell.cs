/*
 * Shows one special-event reward, either a kitty or a shop item, as a cell with its candy price,
 * themed for the current special event. Configure must run before selection: it stores the
 * reward's item and candy amount and decides what the price line shows. It also decides whether
 * the Christmas or Easter candy marker is visible, which depends on ownership. OnCellSelected then
 * passes that stored item and amount to the selection callback.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CandyStoreItemCell : InventoryShopPanelCell
{
    #region Fields
    /// <summary>
    /// Typed copies of Item, filled only in the matching branch of Configure.
    /// </summary>
    KittyItem kitty;
    ShopItem shopItem;
    /// <summary>
    /// Taken from the reward; it is both the displayed price and the value passed to the selection
    /// callback.
    /// </summary>
    int candyAmount;

    [SerializeField]
    private TextMeshProUGUI priceText;

    [SerializeField]
    private Image candyImage;

    [SerializeField]
    private Image easterCandyImage;

    [SerializeField]
    private Transform giftBoxCollection;

    [SerializeField]
    private List<ThemeUIGroup> themes;

	#endregion

	#region Properties

	public ScriptableObject Item { get; private set; }

	public Transform GiftBoxCollection { get => giftBoxCollection; set => giftBoxCollection = value; }
	private List<ThemeUIGroup> Themes {get => themes;}

	private bool IsKittyItem { get => Item is KittyItem; }

	private bool IsShopItem { get => Item is ShopItem; }

    public CellItemSelectionDelegate cellItemSelectionDelegate;
	#endregion

	#region Methods

	public override void OnCellSelected()
	{
		if (cellSelectedDelegate != null)
		{
			cellSelectedDelegate.Invoke();
		}

		if (cellItemSelectionDelegate != null)
		{
			// Runs after the base cell delegate, so the generic selection handling always happens
			// before the item-specific one.
			cellItemSelectionDelegate(Item, candyAmount);
		}
	}

	/// <summary>
	/// The price argument receives candyAmount.
	/// </summary>
	public delegate void CellItemSelectionDelegate(ScriptableObject item, int price);

    const string DefaultPriceFormat = "<sprite name=\"Candy\"> {0}";
    string priceFormat = string.Empty;
    /// <summary>
    /// A null or empty custom format falls back to the candy-sprite default; for example, 1500
    /// candies renders as the sprite followed by "1,500" under a culture with comma grouping.
    /// </summary>
    string PriceFormat
    {
		get
		{
            if(string.IsNullOrEmpty(priceFormat))
			{
                return DefaultPriceFormat;
			} else
			{
                return priceFormat;
			}
		}
	}

    /// <summary>
    /// Price text and gift box start hidden, and each item branch turns back on only what it needs;
    /// call this again to reconfigure a cell.
    /// </summary>
    public void Configure(SpecialEventReward reward, CellItemSelectionDelegate cellSelected, string priceFormat = "")
    {
        Item = reward.RewardItem;
		candyAmount = reward.CandyAmount;

		cellItemSelectionDelegate = cellSelected;

        this.priceFormat = priceFormat;

        priceText.gameObject.SetActive(false);
        giftBoxCollection.gameObject.SetActive(false);
        // With no current event, each "?." category check below is false, so neither candy marker
        // is touched.
        var defaultSe = SpecialEventManager.CurrentSpecialEvent;
        if (defaultSe != null)
        {
            ThemeUIGroup.UpdateThemeUI(Themes, defaultSe);
        }

		if (IsKittyItem)
		{
			kitty = Item as KittyItem;
			SetItemImage(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
			// The Snowy kitty shows a gift box in place of a price.
			if (kitty.Attributes.catId == PlayerKitties.Instance.SnowyIdentifier)
			{
                priceText.text = string.Empty;
                giftBoxCollection.gameObject.SetActive(true);
                if (defaultSe?.EventCategory == SpecialEventManager.EventCategory.Christmas)
                {
                    candyImage.gameObject.SetActive(false);
				}
                if (defaultSe?.EventCategory == SpecialEventManager.EventCategory.Easter)
                {
                    easterCandyImage.gameObject.SetActive(false);
				}
			}
			else
			{
                priceText.gameObject.SetActive(true);
				priceText.text = string.Format(PriceFormat, candyAmount.ToString("n0"));
			}

			// A kitty the player already owns, or one marked Purchasable, ends with an empty price
			// whatever was set above.
			if(PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
			{
				priceText.text = string.Empty;
			}

			if(kitty.Purchasable)
			{
				priceText.text = string.Empty;
			}

            // The candy marker is shown only when the player owns this kitty.
            if (defaultSe?.EventCategory == SpecialEventManager.EventCategory.Christmas)
            {
                candyImage.gameObject.SetActive(PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId));
			} 
            if (defaultSe?.EventCategory == SpecialEventManager.EventCategory.Easter)
            {
                easterCandyImage.gameObject.SetActive(PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId));
			}
		}

		if (IsShopItem)
		{
			shopItem = Item as ShopItem;
			SetItemImage(ManagedSprite.GetParameterWrapper(shopItem, true, SpriteManager.TransparentSprite));
			priceText.text = candyAmount.ToString("n0");
			// An in-app-purchase furniture item the player does not own shows no candy price.
			if (shopItem is ShopFurnitureItem && ((ShopFurnitureItem)shopItem).IapItem && !ItemManager.Instance.GetItemOwned(shopItem))
			{
				priceText.text = string.Empty;
			}

			if(shopItem is ShopFurnitureItem)
            {
				if(defaultSe?.EventCategory == SpecialEventManager.EventCategory.Christmas)
                {
					candyImage.gameObject.SetActive(ItemManager.Instance.GetItemOwned(shopItem));
				} 
				if(defaultSe?.EventCategory == SpecialEventManager.EventCategory.Easter)
                {
					easterCandyImage.gameObject.SetActive(ItemManager.Instance.GetItemOwned(shopItem));
				}
			}
            if(shopItem is ShopHatItem)
			{
				if(defaultSe?.EventCategory == SpecialEventManager.EventCategory.Christmas)
                {
					candyImage.gameObject.SetActive(HatManager.Instance.IsHatUnlocked(shopItem as ShopHatItem));
				} 
				if(defaultSe?.EventCategory == SpecialEventManager.EventCategory.Easter)
                {
					easterCandyImage.gameObject.SetActive(HatManager.Instance.IsHatUnlocked(shopItem as ShopHatItem));
				}
			}

			priceText.gameObject.SetActive(true);
			// The price is written again here, after the marker checks; the following IAP check
			// keeps unowned IAP furniture blank.
			priceText.text = string.Format(PriceFormat, candyAmount.ToString("n0"));
			if (shopItem is ShopFurnitureItem && ((ShopFurnitureItem)shopItem).IapItem && !ItemManager.Instance.GetItemOwned(shopItem))
			{
				priceText.text = string.Empty;
			}

		}
	}
	#endregion
}
