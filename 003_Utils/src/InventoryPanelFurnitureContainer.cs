/*
 * Builds the furniture tab of the inventory panel: one button per shown furniture sub-category,
 * and one cell per item in the chosen sub-category, with the preview cell showing the clicked
 * item. The panel calls SubCategorySelected with a button index, then GetCells, then
 * SubCategoryFillComplete, which auto-selects the first cell. The selected item is kept in a field
 * and cleared whenever the category or sub-category changes. MainButtonPressed places that item,
 * either through the room selector when the camera is in Pan mode or directly through
 * ItemPlacement.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Furniture Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/FurnitureContainer")]
public class InventoryPanelFurnitureContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Set only by SubCategorySelected; GetCells reads it to choose which item list to show.
    /// </summary>
    ItemManager.FurnitureSubCategories selectedSubCategory;
    const string placeTerm = "Panels/Common/Term/Place";
    /// <summary>
    /// Null means nothing is picked; the preview's main button is kept non-interactable while it is
    /// null.
    /// </summary>
    ShopItem selectedItem;
    /// <summary>
    /// Fetched lazily from the inventory panel by CategorySelected or GetCells, whichever runs
    /// first.
    /// </summary>
    InventoryPreviewCell previewCell;

    /// <summary>
    /// The container is a ScriptableObject asset, so its fields outlive the panel; this drops any
    /// selection left from an earlier load.
    /// </summary>
    private void OnEnable()
    {
        selectedItem = null;
    }

    /// <summary>
    /// Returns every enum value except Findable, in declaration order; GetSubCategoryButtons,
    /// SubCategorySelected and GetFirstNonEmptySubCat all start from this list, so their indexes
    /// line up.
    /// </summary>
    List<ItemManager.FurnitureSubCategories> GetFurnitureSubCategories()
    {
        List<ItemManager.FurnitureSubCategories> subCats = System.Enum.GetValues(typeof(ItemManager.FurnitureSubCategories)).Cast<ItemManager.FurnitureSubCategories>().ToList();

        if(subCats == null)
        {
            return new List<ItemManager.FurnitureSubCategories>();
        }

        // We have a dedicated find tab to fit other items into, so remove it
        subCats.Remove(ItemManager.FurnitureSubCategories.Findable);
        
        return subCats;
    }

    /// <summary>
    /// Hides the ad button, kitty counter and pagination strip, resets the selection and empties
    /// the preview.
    /// </summary>
    public override void CategorySelected()
    {
        InventoryPanel inventoryPanel = PanelManager.Instance.GetPanel<InventoryPanel>();
        if(inventoryPanel == null)
        {
            return;
        }

        inventoryPanel.WatchAdButton.gameObject.SetActive(false);
        inventoryPanel.KittieCount.gameObject.SetActive(false);
        inventoryPanel.ScrollViewPagination.Content.gameObject.SetActive(false);

        selectedItem = null;
        
        if (previewCell == null)
        {
            // Same cast as in GetCells; the panel's preview cell must be an InventoryPreviewCell
            // or this throws.
            previewCell = (InventoryPreviewCell)PanelManager.Instance.GetPanel<InventoryPanel>().PanelPreviewCell;
        }

        previewCell.MainButton.Interactable = selectedItem != null;
        previewCell.Clear();

        // Cells come from the last GetCells call; clicking the first one fills the preview so the
        // tab never opens blank. selectedItem was just nulled, so only the prefab and cell checks
        // matter here.
        if(selectedItem == null && cellPrefab != null && cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }
    }

    /// <summary>
    /// Runs the same queries as GetCells for a sub-category, so a button is enabled only when its
    /// tab would list items.
    /// </summary>
    int GetCellCount(ItemManager.FurnitureSubCategories furnitureSubCategory)
    {
        if(furnitureSubCategory == ItemManager.FurnitureSubCategories.Findable)
        {
            return ItemManager.Instance.AllFindableItems(false, false, false, true, false).Count;
        }

        return ItemManager.Instance.AllItemsForSubCategory(furnitureSubCategory, true, true).Count;
    }

    /// <summary>
    /// Replaces the cells list with fresh cells under cellParent; the cell prefab must carry an
    /// InventoryFurnitureCell or the cast below throws.
    /// </summary>
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        if(previewCell == null)
        {
            previewCell = (InventoryPreviewCell)PanelManager.Instance.GetPanel<InventoryPanel>().PanelPreviewCell;
        }

        cells = new List<InventoryShopPanelCell>();

        List<ShopItem> items = new List<ShopItem>();

        if(selectedSubCategory != ItemManager.FurnitureSubCategories.Findable)
        {
            items = ItemManager.Instance.AllItemsForSubCategory(selectedSubCategory, true, true);
        }
        else
        {
            items = ItemManager.Instance.AllFindableItems(false, false, false, true, false);
        }

        foreach(ShopItem item in items)
        {
            GameObject cellGO = Instantiate(cellPrefab, cellParent);
            if(cellGO == null)
            {
                continue;
            }

            InventoryShopPanelCell cell = cellGO.GetComponent<InventoryShopPanelCell>();
            if(cell == null)
            {
                continue;
            }

            cells.Add(cell);

            ((InventoryFurnitureCell)cell).Configure(item, delegate
            {
                foreach(InventoryShopPanelCell c in cells)
                {
                    c.Select(false);
                }

                // Copies not yet placed in a room; for example 3 owned and 1 placed gives 2.
                int available = ItemManager.Instance.GetItemOwnedCount(item) - ItemManager.Instance.GetItemPlacedCount(item);

                string infoTop = string.Format("{0} {1}", Translation.Get("Panels/InventoryPanelFurnitureContainer/Available"), available);

                selectedItem = item;
                PanelManager.Instance.GetPanel<InventoryPanel>().ConfigurePreviewCell(ManagedSprite.GetParameterWrapper(item, true, null), item.ItemName, Translation.Get(placeTerm), string.Empty, infoTop, true);
                // Turns the main button on now that selectedItem is set.
                PanelManager.Instance.GetPanel<InventoryPanel>().PanelPreviewCell.MainButton.Interactable = selectedItem != null;

                previewCell.ConfigureMultipliers(item);

                cell.Select(true);
            });
        }

        return cells;
    }

    /// <summary>
    /// Creates buttons only for sub-categories that pass the ignore filter; an empty sub-category
    /// still gets a button, greyed and not clickable.
    /// </summary>
    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        List<InventoryShopPanelSubCategoryButton> buttons = new List<InventoryShopPanelSubCategoryButton>();

        GameObject buttonPrefab = PanelManager.Instance.GetPanel<InventoryPanel>().SubCategoryButtonPrefab;

        if(buttonPrefab == null)
        {
            return buttons;
        }

        // Buttons are created only for sub-categories that are not ignored. Their order matches
        // the filtered list SubCategorySelected indexes.
        foreach(ItemManager.FurnitureSubCategories subCategory in GetFurnitureSubCategories())
        {
            if(CanIgnoreFurnitureSubCategory(subCategory))
            {
                continue;
            }

            GameObject buttonGO = Instantiate(buttonPrefab, cellParent);
            if(buttonGO == null)
            {
                continue;
            }

            InventoryShopPanelSubCategoryButton button = buttonGO.GetComponent<InventoryShopPanelSubCategoryButton>();
            if(button == null)
            {
                continue;
            }

            buttons.Add(button);

            button.Configure(subCategory.ToString(), "InventorySubCategoryIcons/Icon_", false);

            button.Interactable = GetCellCount(subCategory) > 0;

            Image image = button.GetComponent<Image>();
            if(image != null)
            {
                Color color = image.color;
                // Full opacity when the sub-category has items, a quarter when empty, matching the
                // Interactable flag above.
                color.a = GetCellCount(subCategory) > 0 ? 1f : 0.25f;

                image.color = color;
            }
        }

        return buttons;
    }

    /// <summary>
    /// Does nothing until a cell has been clicked.
    /// </summary>
    public override void MainButtonPressed()
    {
        MKLog.Log("Main Button Pressed on Furniture Panel", null);

        if(selectedItem == null)
        {
            return;
        }

        // In Pan mode the player first picks a room; the chosen room and item go to
        // HouseController as a coroutine run on the camera.
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            RoomSelectorPanel roomSelectorPanel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
            if (roomSelectorPanel != null)
            {
                roomSelectorPanel.ConfigureWithShop(selectedItem);

                RoomSelectorPanel.OnCancelDelegate CancelCallback = delegate { };
                roomSelectorPanel.SetConfirmDelegate(delegate (RoomManager room)
                {
                    // selectedItem is read when the room is confirmed, not when the main button
                    // was pressed.
                    MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, selectedItem as ShopFurnitureItem));
                }, CancelCallback);
                return;
            }
        }

        // Exact type check, so subclasses of ShopFurnitureItem skip this branch and the panels
        // stay open.
        if (selectedItem.GetType() == typeof(ShopFurnitureItem))
        {
            ItemPlacement.Instance.PlaceFurnitureItem((ShopFurnitureItem)selectedItem, false);

            PanelManager.Instance.HidePanel(typeof(InventoryPanel));
            PanelManager.Instance.HidePanel(typeof(StorePanel));
        }
    }

    public override void SecondaryButtonPressed()
    {
        MKLog.Log("Secondary Button Pressed on Furniture Panel", null);
    }

    /// <summary>
    /// Clears the selection before the new sub-category's cells are built.
    /// </summary>
    public override void SubCategorySelected(int tabIndex)
    {
        selectedItem = null;
        PanelManager.Instance.GetPanel<InventoryPanel>().PanelPreviewCell.MainButton.Interactable = selectedItem != null;
        // tabIndex indexes the list of shown buttons, so ignored sub-categories are skipped.
        selectedSubCategory = GetFurnitureSubCategories().Where(s => !CanIgnoreFurnitureSubCategory(s)).ToList()[tabIndex];
    }

    public override string GetMainButtonTitle()
    {
        return Translation.Get("Panels/Common/Term/View");
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    /// <summary>
    /// Runs after the panel has filled the new sub-category's cells; empties the preview, then
    /// auto-selects the first cell if no item is picked.
    /// </summary>
    public override void SubCategoryFillComplete()
    {
        InventoryPreviewCell previewCell = (InventoryPreviewCell)PanelManager.Instance.GetPanel<InventoryPanel>().PanelPreviewCell;

        if (previewCell != null)
        {
            previewCell.Clear();
        }

        if(selectedItem == null && cellPrefab != null && cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }
    }

    /// <summary>
    /// Any and WallItems never get a tab; SubCategorySelected and GetFirstNonEmptySubCat use the
    /// same test so indexes stay aligned with buttons.
    /// </summary>
    bool CanIgnoreFurnitureSubCategory(ItemManager.FurnitureSubCategories furnitureSubCategory)
    {
        return
            furnitureSubCategory == ItemManager.FurnitureSubCategories.Any ||
            furnitureSubCategory == ItemManager.FurnitureSubCategories.WallItems;
    }

    /// <summary>
    /// Counts only sub-categories that get a button, so the result is a button index; returns 0
    /// when every one is empty.
    /// </summary>
    int GetFirstNonEmptySubCat()
    {
        int index = 0;

        foreach(ItemManager.FurnitureSubCategories subCategory in GetFurnitureSubCategories())
        {
            if(CanIgnoreFurnitureSubCategory(subCategory))
            {
                continue;
            }

            if(ItemManager.Instance.AllItemsForSubCategory(subCategory, true, true).Count > 0)
            {
                return index;
            }

            index++;
        }

        return 0;
    }

    public override int PreferredStartingSubCategory()
    {
        return GetFirstNonEmptySubCat();
    }
}
