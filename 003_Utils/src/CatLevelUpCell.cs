/*
 * Shows one item unlocked by a cat level-up. When tapped, it opens the panel where that item can
 * be found and then closes the level-up panel. The item's runtime type picks the destination.
 */
using UnityEngine;

public class CatLevelUpCell : MonoBehaviour
{
    [SerializeField]
    ManagedImage item;

    ScriptableObject unlockItem;

    #region Public Methods

    public void ConfigureCell(ScriptableObject unlockItem, ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        this.unlockItem = unlockItem;
        item.SetSprite(spriteParameterWrapper);
    }

    #endregion

    #region Private Methods

    public void OnItemSelect()
    {
        // The type checks are separate ifs, not else-if, and the level-up panel is hidden after
        // all of them, including for items that match none.
        if (unlockItem is ShopFurnitureItem)
        {
            ShopFurnitureItem furnitureItem = unlockItem as ShopFurnitureItem;
            // Findable furniture opens the map, focused on the location holding it when one is
            // found; other furniture opens the store with it selected.
            if (furnitureItem.IsFindable)
            {
                var locationItem = ItemManager.Instance.FindLocationForItem(furnitureItem);
                if (locationItem != null)
                {
                    Singleton<PanelManager>.Instance.GetPanel<MapPanel>().ShowWithLocation(locationItem);
                }
                else
                {
                    Singleton<PanelManager>.Instance.GetPanel<MapPanel>().Show();
                }
            }
            else
            {
				Singleton<PanelManager>.Instance.GetPanel<StorePanel>().ShowWithSelectedItem(furnitureItem);
			}
        }
        if (unlockItem is LocationItem)
        {
            // The map and inventory panels are null-checked before use; the store and level-up
            // panels are not.
            var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            if (mapPanel != null)
            {
                mapPanel.ShowWithLocation(unlockItem as LocationItem);
            }
        }
        if (unlockItem is KeepsakeItem)
        {
            var inventoryPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
            if (inventoryPanel != null)
            {
                inventoryPanel.ShowWithCategory(4);
            }
        }

        Singleton<PanelManager>.Instance.GetPanel<CatLevelUpPanel>().Hide();
    }

    #endregion
}
