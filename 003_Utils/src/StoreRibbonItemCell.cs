/*
 * Shop cell for a KittyAdventuresReward. Configure stores the reward and an amount, shows the
 * reward item's image, turns on the ribbon image when the player already has the item, and shows
 * the reward's cost string. Selection calls the base callback first and then the item callback
 * with the reward and the stored amount.
 */
using System;
using KittyKeeper;
using TorvaRa;
using SpecialEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreRibbonItemCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private Image ribbonImage;

    /// <summary>
    /// Set by Configure and passed to the item-selection callback.
    /// </summary>
    public KittyAdventuresReward Item { get; set; }
    private KittyItem kitty;
    private ShopItem shopItem;
    private int ribbonAmount;

    public CellItemSelectionDelegate cellItemSelectionDelegate;

    public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }

        if (cellItemSelectionDelegate != null)
        {
            // Passes ribbonAmount as the delegate's price argument; it is 0 when Configure was
            // called without one.
            cellItemSelectionDelegate(Item, ribbonAmount);
        }
    }

    public void Configure(KittyAdventuresReward reward, CellItemSelectionDelegate cellSelected = null, int ribbonAmount = 0)
    {
        this.Item = reward;
        this.ribbonAmount = ribbonAmount;
        cellItemSelectionDelegate = cellSelected;

        // The two type checks are independent; an item of neither type gets no image and no ribbon
        // update.
        if (reward.RewardItem is KittyItem)
        {
            ProcessKittyItem(reward.RewardItem as KittyItem);
        }

        if (reward.RewardItem is ShopItem)
        {
            ProcessShopItem(reward.RewardItem as ShopItem);
        }

        // Price text comes from the reward's own cost, not from ribbonAmount.
        priceText.text = Item.RewardCost.CostString;
    }
    #region Processing
    private void ProcessKittyItem(KittyItem reward)
    {
        kitty = reward;

        SetItemImage(ManagedSprite.GetParameterWrapper(kitty));
        // The ribbon marks a cat the player already owns.
        ribbonImage.gameObject.SetActive(PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId));
    }

    private void ProcessShopItem(ShopItem reward)
    {
        shopItem = reward;

        SetItemImage(ManagedSprite.GetParameterWrapper(shopItem));

        if (shopItem is ShopFurnitureItem)
        {
            // Furniture counts as owned through ItemManager, and hats through HatManager's unlock
            // state. Other ShopItem types leave the ribbon unchanged.
            ribbonImage.gameObject.SetActive(ItemManager.Instance.GetItemOwned(shopItem));
        }
        if (shopItem is ShopHatItem)
        {
            ribbonImage.gameObject.SetActive(HatManager.Instance.IsHatUnlocked(shopItem as ShopHatItem));
        }
    }
    #endregion
    #region Delegate
    public delegate void CellItemSelectionDelegate(KittyAdventuresReward item, int price);
    #endregion
}
