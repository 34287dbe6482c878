/*
 * Store category asset for hats. GetCells lists the hats on sale now; each cell selects itself,
 * deselects the rest and fills the store's preview cell. The chosen hat stays in selectedItem
 * between selections of the category, and CategorySelected restores it or picks the first cell.
 * The main button either opens the map for exploration hats or buys the hat with coins and closes
 * the store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static InventoryShopPanelSubCategoryButton;

[CreateAssetMenuAttribute(fileName = "New Hats Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/HatsContainer")]
public class StorePanelHatsContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Last hat picked; null until a cell is selected.
    /// </summary>
    private ShopHatItem selectedItem;
    private StorePreviewCell previewCell;

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        if (previewCell == null) {
            previewCell = (StorePreviewCell)PanelManager.Instance.GetPanel<StorePanel>().PanelPreviewCell;
        }

        cells = new List<InventoryShopPanelCell>();

        // Read once, so every hat is checked against the same server instant.
        DateTime time = Utils.Date.GetServerTime();
        foreach (ShopHatItem item in HatManager.Instance.HatItems)
        {
            if (item.IsSpecialEventItem) {
                SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
                if (specialEvent != null && item.SpecialEventId == specialEvent.Identifier) {   
                    // don't show this item because we'll show the special event item in the Event category of the store
                    continue;
                }
            }

            // Quest reward hats appear only once unlocked.
            if (item.QuestReward && !HatManager.Instance.IsHatUnlocked(item)) continue;

            if (!item.AvailableInStoreAt(time)) {
                Debug.Log(string.Format("ShopItem: {0}:{1} not available in the store", item.name, item.ItemName));
                continue;
            }

            GameObject cellObject = Instantiate(cellPrefab, cellParent);
            InventoryShopPanelCell cell = cellObject.GetComponent<InventoryShopPanelCell>();
            if (cell != null) {
                ((StoreHatCell)(object)cell).Configure(item, () => {
                    foreach (InventoryShopPanelCell c in cells) {
                        c.Select(false);
                    }

                    selectedItem = item;
                    previewCell.ConfigureCellForHatItem(item);
                    cell.Select(true);
                });
                cells.Add(cell);
            }	
        }
        return cells;
    }

    /// <summary>
    /// Linear search for the cell whose hat equals item; returns null when no cells were built or
    /// none match.
    /// </summary>
    public InventoryShopPanelCell GetCellForItem(ShopHatItem item) {
        if (cells == null || cells.Count == 0) {
            return null;
        }
        foreach (InventoryShopPanelCell cell in cells) {
            if (((StoreHatCell)(object)cell).Item == item) {
                return cell;
            }
        }
        return null;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        return null;
    }

    public override void CategorySelected()
    {
        StorePanel storePanel = PanelManager.Instance.GetPanel<StorePanel>();
        storePanel.Treats.gameObject.SetActive(false);
        storePanel.RibbonBar.gameObject.SetActive(false);

        if (previewCell == null) {
            previewCell = (StorePreviewCell)PanelManager.Instance.GetPanel<StorePanel>().PanelPreviewCell;
        }
        previewCell.Clear();
        previewCell.MainButton.Interactable = selectedItem != null;

        // Reads cells, so GetCells must have run before this category is selected; with no saved
        // pick, the first listed hat is selected.
        if (selectedItem == null && cellPrefab != null && cells.Count > 0) {
            cells[0].OnCellSelected();
        } else {
            previewCell.ConfigureCellForHatItem(selectedItem);
        }
        // Set again so the button reflects any selection made by selecting the first cell above.
        previewCell.MainButton.Interactable = selectedItem != null;

        var frameBorderMaterialPath = "Materials/PanelColours/PanelOrange";
        storePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(frameBorderMaterialPath);
    }

    public override void MainButtonPressed()
    {
        // Requires a selected hat. Exploration hats are not bought; the map opens at the hat's
        // location instead.
        if (selectedItem.ExplorationReward) {
            MapPanel map = PanelManager.Instance.GetPanel<MapPanel>();
            if (map != null) {
                map.ShowWithLocation(selectedItem.Location);
            }
        }
        else if (!PlayerCurrency.Instance.CanAffordItem(selectedItem.ItemCost)) {
            Utils.Currency.OnCannotAfford(selectedItem.ItemCost);
            return;
        }else {
            PurchaseItem(selectedItem);
        }
    }

    private void PurchaseItem(ShopHatItem item)
    {
        // SpendCoins reports success; only then is the owned count raised, the hat given and the
        // store hidden, otherwise the cannot-afford flow runs.
        if (PlayerCurrency.Instance.SpendCoins(item.ItemCost.CostAmount, PlayerCurrency.SpendTypes.Hats, string.Empty, string.Empty))
        {
            BuyHat(item);
            HatManager.Instance.GiveHat(item);
            StorePanel storePanel = PanelManager.Instance.GetPanel<StorePanel>();
            storePanel.Hide();
        }
        else {
            Utils.Currency.OnCannotAfford(item.ItemCost);
        }
    }

    private void BuyHat(ShopHatItem item) {
        HatManager.Instance.IncreaseHatOwned(item);
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override void SubCategorySelected(int tabIndex) { }
    public override string GetMainButtonTitle() {
        return string.Empty;
    }
    public override string GetSecondaryButtonTitle() {
        return string.Empty;
    }

    public override void SubCategoryFillComplete() {}
}
