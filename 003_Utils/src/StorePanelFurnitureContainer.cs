/*
 * ScriptableObject that fills the store's furniture tab. GetSubCategoryButtons builds one tab per
 * furniture subcategory except Findable, Any and WallItems. SubCategorySelected stores the
 * subcategory, and GetCells then builds sorted StoreFurnitureCell instances for it. Each cell is
 * wired so that picking it deselects the others, records selectedItem and configures the store's
 * shared preview cell. The main button either opens the map at the item's location or, when
 * affordable, starts a delayed placement coroutine on StorePanel. selectedItem is the shared
 * state: it is cleared on enable and on every category or subcategory change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName="New Furniture Container.asset", menuName="KittyKeeper/StoreCategoryContainers/FurnitureContainer")]
public class StorePanelFurnitureContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Holds the enum's zero value until SubCategorySelected first runs.
    /// </summary>
    private ItemManager.FurnitureSubCategories selectedSubCategory;

    private const string placeTerm = "Panels/Common/Term/Place";

    private ShopFurnitureItem selectedItem;
    private StorePreviewCell previewCell;

    /// <summary>
    /// On a ScriptableObject this runs when the asset is loaded or enabled. Clearing here keeps an
    /// earlier session's selection from carrying over.
    /// </summary>
    private void OnEnable()
    {
        this.selectedItem = null;
    }

    private List<ItemManager.FurnitureSubCategories> GetFurnitureSubCategories()
    {
        // Values come from Enum.GetValues in ascending order of their underlying numbers.
        // SubCategorySelected indexes into this list, so its order defines what each tab index
        // means.
        List<ItemManager.FurnitureSubCategories> list = Enumerable.ToList<ItemManager.FurnitureSubCategories>(Enumerable.Cast<ItemManager.FurnitureSubCategories>(Enum.GetValues(typeof(ItemManager.FurnitureSubCategories))));
        list.Remove(ItemManager.FurnitureSubCategories.Findable);
        return list;
    }

    public override void CategorySelected()
    {
        StorePanel panel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
        // The treats display and ribbon bar are hidden while furniture is shown.
        panel.Treats.gameObject.SetActive(false);
        panel.RibbonBar.gameObject.SetActive(false);
        // Clearing the selection disables the preview's main button. If any cells exist, the first
        // one is then selected, and its delegate sets selectedItem and fills the preview.
        this.selectedItem = null;
        if (this.previewCell == null)
        {
            this.previewCell = (StorePreviewCell)Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell;
        }
        this.previewCell.Clear();
        this.previewCell.MainButton.Interactable = this.selectedItem != null;
        if (this.selectedItem == null && this.cellPrefab != null && this.cells.Count > 0)
        {
            this.cells[0].OnCellSelected();
        }
        string path = "Materials/PanelColours/PanelOrange";
        // Loads the orange frame material from Resources on every category switch.
        panel.FrameBG.gameObject.GetComponent<UnityEngine.UI.Image>().material = Resources.Load<Material>(path);
        return;
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        if (this.previewCell == null)
        {
            this.previewCell = (StorePreviewCell)Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell;
        }
        // The cell list is replaced rather than appended to, so later lookups such as
        // GetCellForItem only see this fill.
        this.cells = new List<InventoryShopPanelCell>();
        List<ShopItem> itemsToSort = new List<ShopItem>();
        // The Any subcategory takes findable items sorted owned-first. Any other subcategory takes
        // that subcategory's items.
        if (this.selectedSubCategory != ItemManager.FurnitureSubCategories.Any)
        {
            itemsToSort = this.SortShopItems(ItemManager.Instance.AllItemsForSubCategory(this.selectedSubCategory));
        } else
        {
            itemsToSort = this.SortShopItems(ItemManager.Instance.AllFindableItems(), true);
        }
        // The server time is read once, so every item is checked against the same instant.
        DateTime serverTime = Utils.Date.GetServerTime();
        // The list is sorted again here with the default comparer. That order replaces the earlier
        // one, and because List.Sort is unstable, ties need not keep their previous order.
        using (List<ShopItem>.Enumerator enumerator = this.SortShopItems(itemsToSort).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                // Every item returned for the subcategory must be a ShopFurnitureItem, or this
                // cast throws.
                ShopFurnitureItem item = (ShopFurnitureItem)enumerator.Current;
                {
                    if (item.IsSpecialEventItem)
                    {
                        continue;
                    }
                    if (item.IsFindable)
                    {
                        continue;
                    }
                    if (!item.AvailableInStoreAt(serverTime))
                    {
                        Debug.Log(string.Format("ShopItem: {0}:{1} not available in the store", item.name, item.ItemName));
                        continue;
                    }
                    // Special-event, findable and currently unavailable items never get a cell.
                    // Every other item gets one prefab instance under cellParent.
                    GameObject obj = (GameObject)UnityEngine.Object.Instantiate(this.cellPrefab, cellParent);
                    InventoryShopPanelCell cell = obj.GetComponent<InventoryShopPanelCell>();
                    this.cells.Add(cell);
                    if (cell != null)
                    {
                        ((StoreFurnitureCell)cell).Configure(item, delegate {
                            foreach (InventoryShopPanelCell otherCell in this.cells)
                            {
                                otherCell.Select(false);
                            }
                            this.selectedItem = item;
                            this.previewCell.ConfigureCellForFurnitureItem(item);
                            cell.Select(true);
                        });
                    }
                }
            }
        }
        return this.cells;
    }

    private List<ShopItem> SortShopItems(List<ShopItem> itemsToSort, bool sortingFindable=false)
    {
        if (sortingFindable)
        {
            itemsToSort.Sort(delegate (ShopItem x, ShopItem y)
            {
                // Booleans order false before true, so comparing y to x puts owned items first.
                return ItemManager.Instance.GetItemOwned(y).CompareTo(ItemManager.Instance.GetItemOwned(x));
            });
        } else
        {
            itemsToSort.Sort(delegate (ShopItem x, ShopItem y)
            {
                // Unlocked items come before locked ones because false sorts first. Two locked
                // items, or any pair the branch below does not return for, fall through to
                // ascending minimum level.
                int locked = x.ItemLocked.CompareTo(y.ItemLocked);
                if (!x.ItemLocked && !y.ItemLocked)
                {
                    int costAmount = x.ItemCost.CostAmount.CompareTo(y.ItemCost.CostAmount);
                    // An item with an owned but unplaced copy goes first. For example, x costs 100
                    // with 1 owned and 0 placed, and y costs 50 with none owned: x gets -1 and
                    // sorts ahead despite its cost. When both or neither have spare copies, cost
                    // decides, and equal cost falls back to minimum level.
                    if (ItemManager.Instance.GetItemPlacedCount(x) < ItemManager.Instance.GetItemOwnedCount(x) && ItemManager.Instance.GetItemPlacedCount(y) < ItemManager.Instance.GetItemOwnedCount(y))
                    {
                        costAmount = x.ItemCost.CostAmount.CompareTo(y.ItemCost.CostAmount);
                    } else if (ItemManager.Instance.GetItemPlacedCount(x) < ItemManager.Instance.GetItemOwnedCount(x))
                    {
                        costAmount = -1;
                    } else if (ItemManager.Instance.GetItemPlacedCount(y) < ItemManager.Instance.GetItemOwnedCount(y))
                    {
                        costAmount = 1;
                    }
                    if (costAmount == -1)
                    {
                        return costAmount;
                    }
                    if (costAmount == 0)
                    {
                        return x.MinimumLevel.CompareTo(y.MinimumLevel);
                    }
                    if (costAmount == 1)
                    {
                        return costAmount;
                    }
                }
                if (locked == 0)
                {
                    return x.MinimumLevel.CompareTo(y.MinimumLevel);
                }
                return locked;
            });
        }
        return itemsToSort;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        List<InventoryShopPanelSubCategoryButton> list = new List<InventoryShopPanelSubCategoryButton>();
        GameObject subCategoryButtonPrefab = Singleton<PanelManager>.Instance.GetPanel<StorePanel>().SubCategoryButtonPrefab;
        foreach (ItemManager.FurnitureSubCategories furnitureSubCategories in this.GetFurnitureSubCategories())
        {
            // Any and WallItems get no button. Findable was already removed by
            // GetFurnitureSubCategories.
            if (furnitureSubCategories != ItemManager.FurnitureSubCategories.Any && furnitureSubCategories != ItemManager.FurnitureSubCategories.WallItems)
            {
                GameObject templateChildObject = UnityEngine.Object.Instantiate<GameObject>(subCategoryButtonPrefab, cellParent);
                InventoryShopPanelSubCategoryButton inventoryShopPanelSubCategoryButton = templateChildObject.GetComponent<InventoryShopPanelSubCategoryButton>();
                list.Add(inventoryShopPanelSubCategoryButton);
                if (inventoryShopPanelSubCategoryButton != null)
                {
                    // The subcategory name serves as the button's key, and the icon path prefix is
                    // passed alongside it.
                    inventoryShopPanelSubCategoryButton.Configure(furnitureSubCategories.ToString(), "InventorySubCategoryIcons/Icon_", false);
                }
            }
        }
        return list;
    }

    public override void MainButtonPressed()
    {
        // A cell must be selected first, because selectedItem is dereferenced. An unowned item
        // with a location opens the map instead of buying.
        if (!ItemManager.Instance.GetItemOwned(this.selectedItem) && this.selectedItem.Location != null)
        {
            MapPanel panel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            if (panel != null)
            {
                panel.ShowWithLocation(this.selectedItem.Location);
            }
        } else
        {
            if (!PlayerCurrency.Instance.CanAffordItem(this.selectedItem.ItemCost))
            {
                Utils.Currency.OnCannotAfford(this.selectedItem.ItemCost);
                return;
            }
            // A ScriptableObject cannot run coroutines, so the purchase runs on the StorePanel
            // MonoBehaviour.
            Singleton<PanelManager>.Instance.GetPanel<StorePanel>().StartCoroutine(this.PurchaseItemIE(this.selectedItem));
        }
    }

    private IEnumerator PurchaseItemIE(ShopItem item)
    {
        // Affordability is checked again inside the coroutine. Only an exact ShopFurnitureItem in
        // the Seating subcategory advances the BuySeat first-time quest trigger.
        if (PlayerCurrency.Instance.CanAffordItem(item.ItemCost))
        {
            if (item.GetType() == typeof(ShopFurnitureItem))
            {
                ShopFurnitureItem furnitureItem = (ShopFurnitureItem)item;
                if (furnitureItem.SubCategory == ItemManager.FurnitureSubCategories.Seating)
                {
                    FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.BuySeat);
                }
            }
            // The wait is in real time, so it runs even when the time scale is zero.
            yield return new WaitForSecondsRealtime(0.5f);
            this.PlaceItem(item);
        } else
        {
            Utils.Currency.OnCannotAfford(item.ItemCost);
        }
        yield break;
    }

    private void PlaceItem(ShopItem item)
    {
        // In the pan camera the player picks a room first. Confirming places the item there
        // through HouseController, cancelling does nothing, and the store is not hidden on this
        // path.
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            if (panel != null)
            {
                panel.Configure(true, false);
                panel.ConfigureWithShop(item);
                panel.SetConfirmDelegate(delegate (RoomManager room)
                {
                    MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, item as ShopFurnitureItem, true));
                }, delegate
                {
                });
                return;
            }
        }
        if (item.GetType() == typeof(ShopFurnitureItem))
        {
            // Otherwise the item is placed through ItemPlacement after a 0.2 s real-time wait. The
            // store is hidden immediately here and again when the coroutine finishes.
            MasterCamera.Instance.StartCoroutine(this.PlaceFurnitureItem(HouseController.Instance.CurrentRoom, item as ShopFurnitureItem));
            Singleton<PanelManager>.Instance.HidePanel(typeof(StorePanel));
        }
        return;
    }

    private IEnumerator PlaceFurnitureItem(RoomManager room, ShopFurnitureItem item)
    {
        yield return new WaitForSecondsRealtime(0.2f);
        ItemPlacement.Instance.PlaceFurnitureItem(item, true);
        Singleton<PanelManager>.Instance.HidePanel(typeof(StorePanel));
        yield break;
    }

    public override void SecondaryButtonPressed()
    {
        TorvaRa.MKLog.Log("Secondary Button Pressed on Furniture Panel", null);
    }

    public override void SubCategorySelected(int tabIndex)
    {
        this.selectedItem = null;
        // Clearing the selection disables the main button. tabIndex indexes the list without
        // Findable, and an index past its end throws.
        Singleton<PanelManager>.Instance.GetPanel<StorePanel>().PanelPreviewCell.MainButton.Interactable = this.selectedItem != null;
        this.selectedSubCategory = (this.GetFurnitureSubCategories()[tabIndex]);
    }

    public override string GetMainButtonTitle()
    {
        return Translation.Get("Panels/Common/Term/Place", new object[0]);
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    /// <summary>
    /// Uses a linear search by reference equality. It returns null when no cells exist or none hold
    /// the item, and expects every cell to be a StoreFurnitureCell.
    /// </summary>
    public InventoryShopPanelCell GetCellForItem(ShopItem item)
    {
        if (this.cells == null || this.cells.Count == 0)
        {
            return null;
        }
        foreach (InventoryShopPanelCell inventoryShopPanelCell in this.cells)
        {
            if (((StoreFurnitureCell)inventoryShopPanelCell).Item == item)
            {
                return inventoryShopPanelCell;
            }
        }
        return null;
    }

    public override void SubCategoryFillComplete()
    {
        // After a subcategory fills, the first cell is selected automatically unless something is
        // already selected.
        if (this.selectedItem == null && this.cellPrefab != null && this.cells.Count > 0)
        {
            this.cells[0].OnCellSelected();
        }
        return;
    }

    /// <summary>
    /// The furniture store always opens on its first tab.
    /// </summary>
    public override int PreferredStartingSubCategory()
    {
        return 0;
    }
}
