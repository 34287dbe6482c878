/*
 * Drives a furniture purchase popup. Given a shop item, it shows the item's sprite, how many spare
 * copies the player holds, and either a coin price or a free label. On confirm it spends coins and
 * hands the item to ItemPlacement. Spare copies are the owned count minus the placed count from
 * ItemManager, and any positive spare makes the item free with the button reading Place instead of
 * Buy. Configure must run first, because the cost, confirm and button methods return early or
 * disable the button while ShopItem is null. After a confirm or a removal the cost is recomputed,
 * since both change the placed count.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using TorvaRa;

public class FurniturePurchasePopup : MonoBehaviour
{
    [SerializeField]
    private ManagedImage itemImage;

    [SerializeField, Header("Text")]
    private TextMeshProUGUI itemAmount;

    [SerializeField]
    private TextMeshProUGUI itemCost;

    [SerializeField, Header("Buttons")]
    private KittyTextButton buyButton;
    public KittyTextButton BuyButton { get { return buyButton; } }

    const string freeTerm = "Panels/Common/Status/Free";
    const string placeTerm = "Panels/Common/Term/Place";
    const string buyTerm = "Panels/Common/Term/Buy";


    [SerializeField]
    private TextMeshProUGUI inventoryText;

    [SerializeField]
    private List<FurnitureItem> furnitureItems;
    public List<FurnitureItem> FurnitureItems { get { return furnitureItems; } }

    /// <summary>
    /// Invoked on confirming an item of which only one copy is allowed, then cleared, so it must be
    /// assigned again before each such confirm.
    /// </summary>
    public PlaceSingleItemDelegate placeSingleItemDelegate;

    public ShopItem ShopItem { get; private set; }

    private string ItemAmountFormat { get { return "{0}"; } }
    /// <summary>
    /// Puts TextMeshPro's coin sprite tag in front of the amount or the free label.
    /// </summary>
    private string ItemCostFormat { get { return "<sprite name=\"Coin\">{0}"; } }

    /// <summary>
    /// Looked up from translation each time it is read, so a language change shows on the next
    /// recalculation.
    /// </summary>
    private string InventoryFormat { get { return Translation.Get("Panels/MainHudPanel/FurniturePopUpPurchase/InventoryCount/Text"); } }

    public void Configure(ShopItem shopItem)
    {
        ShopItem = shopItem;

        if (furnitureItems == null)
        {
            furnitureItems = new List<FurnitureItem>();
        }

        else
        {
            // Clearing keeps the same list object that FurnitureItems hands out, instead of
            // replacing it.
            furnitureItems.Clear();
        }

        if (shopItem == null)
        {
            return;
        }

        // Setup Image
        this.itemImage.SetSprite(ManagedSprite.GetParameterWrapper(ShopItem, true, null));
        this.itemImage.preserveAspect = true;

        CalculateFurnitureCost();
    }

    private void DisplayFurnitureCost(int furnitureCost)
    {

        if (buyButton == null)
        {
            return;
        }        

        // Zero covers both a spare copy in inventory and a shop price that is itself zero; either
        // way the label is the free term and the button says Place.
        if (furnitureCost == 0)
        {
            itemCost.text = string.Format(ItemCostFormat, Translation.Get(freeTerm));

            buyButton.SetText(Translation.Get(placeTerm));
        }

        else
        {
            // n0 uses group separators and no decimals in the current culture, e.g. 1500 shows as
            // 1,500 under English formatting.
            itemCost.text = string.Format(ItemCostFormat, furnitureCost.ToString("n0"));

            buyButton.SetText(Translation.Get(buyTerm));
        }
    }

    private int GetInventoryCount()
    {
        if (ShopItem == null)
        {
            return 0;
        }

        // Example: owned 3 and placed 1 gives 2 spare. The result goes negative if placed exceeds
        // owned, so callers clamp it or compare it to zero.
        return ItemManager.Instance.GetItemOwnedCount(ShopItem) - ItemManager.Instance.GetItemPlacedCount(ShopItem);
    }   

    public void CalculateFurnitureCost()
    {
        if (ShopItem == null)
        {
            return;
        }

        MKLog.Log("ITEM OWNED COUNT: " + ItemManager.Instance.GetItemOwnedCount(ShopItem));
        MKLog.Log("ITEM PLACED COUNT: " + ItemManager.Instance.GetItemPlacedCount(ShopItem));

        var inventoryCount = GetInventoryCount();

        if (inventoryText != null)
        {
            // The count is clamped at zero for display, so placed 2 and owned 1 shows 0 rather
            // than -1.
            inventoryText.text = string.Format("{0} {1}", InventoryFormat, Mathf.Max(0, inventoryCount));
        }

        // Example: owned 1 and placed 1 gives 0 spare, so the full CostAmount is shown; owned 2
        // and placed 1 gives 1 spare and a cost of 0.
        int itemCost = inventoryCount > 0 ? 0 : ShopItem.ItemCost.CostAmount;

        DisplayFurnitureCost(itemCost);
    }

    private bool NeedToPurchaseItem()
    {
        var inventoryCount = GetInventoryCount();

        // True only for exactly zero spare; a negative count counts as not needing a purchase.
        return inventoryCount.Equals(0);
    }

    public void OnConfirmPurchase()
    {
        // Non-furniture shop items, and a null ShopItem, end the confirm here with nothing spent
        // or placed.
        var furnitureItem = ShopItem as ShopFurnitureItem;
        if (furnitureItem == null)
        {
            return;
        }

        if (NeedToPurchaseItem())
        {
            MKLog.Log("CONFIRMING PURCHASE. SPENDING COINS" + furnitureItem.ItemCost.CostAmount, "yellow");

            // Confirm Purchase, spend coins
            if (PlayerCurrency.Instance.SpendCoins(furnitureItem.ItemCost.CostAmount, PlayerCurrency.SpendTypes.Furniture, ShopItem.ItemNameAsUniqueID, ShopItem.ItemCategory.ToString()))
            {
                // The sound plays only when SpendCoins reports success.
                MKAudioManager.Play("buy furniture");
            }
        }

        // Make sure all other furnitures are finalised and turned into permanent items
        ItemPlacement.Instance.FinaliseItems(false, false, false, false, false);

        // Continue with placing furniture on the grid
        ItemPlacement.Instance.PlaceFurnitureItem(furnitureItem, NeedToPurchaseItem() && !ItemManager.Instance.OneItemAllowed(furnitureItem));

        if (ItemManager.Instance.OneItemAllowed(furnitureItem))
        {
            if (placeSingleItemDelegate != null)
            {
                placeSingleItemDelegate();
            }
            // Cleared after use so one assignment fires at most once.
            placeSingleItemDelegate = null;

            ItemPlacement.Instance.CancelPurchase();
        }

        else
        {
            // Refreshes the price and inventory text, since placing changed the placed count.
            CalculateFurnitureCost();

            var hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
            // Only while this popup is showing and the next copy would cost coins.
            if (hudPanel != null && hudPanel.FurniturePurchasePopup.gameObject.activeSelf && NeedToPurchaseItem())
            {
                hudPanel.SwitchCancelAndDoneButtons(true);
            }            
        }
    }

    public void OnRemove()
    {
        ItemPlacement.Instance.RemoveItem(ItemPlacement.Instance.CurrentlySelectedFurniture);

        // With no placement guides left, the items are finalised and the camera returns to the
        // room; otherwise finalising runs with a different flag set and placement continues.
        if (ItemPlacement.Instance.PlacementGuides.Count == 0)
        {
            ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
            MasterCamera.Instance.ReturnToRoom(false);
        }
        else
        {
            ItemPlacement.Instance.FinaliseItems(false, false, true, true, true);
        }

        // Removal changes the placed count, so the price and inventory are refreshed.
        CalculateFurnitureCost();
    }

    public void Clear()
    {
        ShopItem = null;
        furnitureItems.Clear();
    }

    public void SetBuyButtonStatus(bool valid)
    {
        if (buyButton == null)
        {
            return;
        }

        if (ShopItem == null)
        {
            buyButton.Interactable = false;
            return;
        }


        // Enabled only when the caller reports the spot valid and the player either has a spare
        // copy or CanSpendCoins accepts the price; 0 spare with CanSpendCoins false leaves it
        // disabled.
        if (valid && (!NeedToPurchaseItem() || PlayerCurrency.Instance.CanSpendCoins(ShopItem.ItemCost.CostAmount)))
        {
            buyButton.Interactable = true;
        }
            
        else
        {
            buyButton.Interactable = false;
        }
    }

    public delegate void PlaceSingleItemDelegate();
}
