/*
 * Lists the hardware materials as inventory cells, Normal ones first and then Special ones. Cells
 * do nothing on click, there are no sub-category tabs, and the preview buttons have empty titles
 * and no actions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Hardware Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/HardwareContainer")]
public class InventoryPanelHardwareContainer : InventoryShopPanelCategoryContainer
{
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        // One cell per non-null material; the prefab's cell must be an InventoryHardwareCell for
        // the cast below.
        cells = new List<InventoryShopPanelCell>();

        List<MaterialItem> hardwareList = GetHardwareList();

        foreach (MaterialItem hardware in hardwareList)
        {
            if(hardware == null)
            {
                continue;
            }

            GameObject cellGO = Instantiate(cellPrefab, cellParent);
            if(cellGO == null)
            {
                continue;
            }

            InventoryShopPanelCell cell = cellGO.GetComponent<InventoryShopPanelCell>();
            if (cell == null)
            {
                continue;
            }

            cells.Add(cell);

            ((InventoryHardwareCell)cell).Configure(hardware, delegate {

            });
        }

        return cells;
    }

    /// <summary>
    /// Hides the ad button, kitty counter and pagination strip.
    /// </summary>
    public override void CategorySelected()
    {
        InventoryPanel inventoryPanel = PanelManager.Instance.GetPanel<InventoryPanel>();
        if (inventoryPanel == null)
        {
            return;
        }

        inventoryPanel.WatchAdButton.gameObject.SetActive(false);
        inventoryPanel.KittieCount.gameObject.SetActive(false);
        inventoryPanel.ScrollViewPagination.Content.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sorts HardwareManager's AllHardware list in place by MaterialKey and returns that same list.
    /// </summary>
    List<MaterialItem> AlphabeticalSort()
    {
        List<MaterialItem> materials = HardwareManager.Instance.AllHardware;

        materials.Sort(delegate (MaterialItem x, MaterialItem y)
        {
            return x.MaterialKey.CompareTo(y.MaterialKey);
        });

        return materials;
    }

    /// <summary>
    /// Only Normal and Special materials are included, concatenated in that order.
    /// </summary>
    List<MaterialItem> CategorySort()
    {
        return
            HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Normal)
            .Concat(HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Special)).ToList();
    }

    /// <summary>
    /// sort defaults to true, so callers get the category order unless they ask for the raw list.
    /// </summary>
    List<MaterialItem> GetHardwareList(bool sort = true)
    {
        if(!sort)
        {
            return HardwareManager.Instance.AllHardware;
        }
        else
        {
            return CategorySort();
        }
    }

    /// <summary>
    /// Null rather than an empty list signals no sub-category tabs for hardware.
    /// </summary>
    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        return null;
    }

    public override void MainButtonPressed()
    {
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override void SubCategorySelected(int tabIndex)
    {
    }

    public override string GetMainButtonTitle()
    {
        return string.Empty;
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    public override void SubCategoryFillComplete()
    {
    }
}
