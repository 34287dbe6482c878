/*
 * Store category asset for treats. GetCells builds one cell per treat in TreatsManager. Selecting
 * the category shows the treats bar, hides the ribbon bar, refreshes the store amounts and sets an
 * orange frame. It has no sub-categories, button titles or button actions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static InventoryShopPanelSubCategoryButton;

[CreateAssetMenuAttribute(fileName = "New Treats Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/TreatsContainer")]
public class StorePanelTreatsContainer : InventoryShopPanelCategoryContainer
{
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {        
        cells = new List<InventoryShopPanelCell>();
        foreach (TreatItem item in TreatsManager.Instance.Treats)
        {
            GameObject cellObject = Instantiate(cellPrefab, cellParent);
            // Cells whose object or component is missing are skipped and not listed.
            if (cellObject == null) continue;

            InventoryShopPanelCell cell = cellObject.GetComponent<InventoryShopPanelCell>();
            if (cell == null) continue;
            
            ((StoreTreatsCell)(object)cell).Configure(item, PlayerDataManager.Instance.Treats.PackAmounts[0], () => {});
            cells.Add(cell);
        }
        return cells;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        return null;
    }

    public override void CategorySelected()
    {
        StorePanel storePanel = PanelManager.Instance.GetPanel<StorePanel>();
        // With no store panel there is nothing to update.
        if (storePanel == null) return;

        storePanel.Treats.gameObject.SetActive(true);
        storePanel.RibbonBar.gameObject.SetActive(false);
        storePanel.UpdateAmounts(null);
        
        var frameBorderMaterialPath = "Materials/PanelColours/PanelOrange";
        storePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(frameBorderMaterialPath);
    }

    public override void MainButtonPressed()
    {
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
