/*
 * Store category asset for chests. Selecting it hides the treats and ribbon bars and sets an
 * orange frame, and GetCells builds one chest cell per value of KittyChestType. Chests have no
 * sub-categories, button titles or button actions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static InventoryShopPanelSubCategoryButton;

[CreateAssetMenu(fileName = "New Store Chests Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/ChestsContainer")]
public class StorePanelChestsContainer : InventoryShopPanelCategoryContainer 
{
    public override void CategorySelected()
    {
        StorePanel storePanel = PanelManager.Instance.GetPanel<StorePanel>();
        storePanel.Treats.gameObject.SetActive(false);
        storePanel.RibbonBar.gameObject.SetActive(false);
        
        var frameBorderMaterialPath = "Materials/PanelColours/PanelOrange";
        // Loaded from Resources on each selection; the path must exist under a Resources folder,
        // or the loaded material is null.
        storePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(frameBorderMaterialPath);
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {            
        cells = new List<InventoryShopPanelCell>();
        foreach (KittyChestsManager.KittyChestType chestType in System.Enum.GetValues(typeof(KittyChestsManager.KittyChestType))) {
            GameObject cellObject = Instantiate(cellPrefab, cellParent);
            InventoryShopPanelCell cell = cellObject.GetComponent<InventoryShopPanelCell>();
            if (cell != null) {
                var chestsCell = cell as StoreChestsCell;
                // The prefab's cell must be a StoreChestsCell, since the as-cast gives null
                // otherwise; the empty callback means picking a chest does nothing from here.
                chestsCell.Configure(chestType, () => {});
                cells.Add(chestsCell);
            }
        }
        return cells;
    }

    public override string GetMainButtonTitle() {
        return string.Empty;
    }

    public override string GetSecondaryButtonTitle() {
        return string.Empty;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent) {
        return null;
    }

    public override void MainButtonPressed() {
    }

    public override void SecondaryButtonPressed() {
    }

    public override void SubCategorySelected(int tabIndex) { }

    public override void SubCategoryFillComplete() {}
}
