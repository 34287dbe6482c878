/*
 * Shop cell for a chest type. Configure stores the type, sets the selection callback and image,
 * and selecting the cell invokes that callback when one was set.
 */
using KittyKeeper;
using UnityEngine;

public class StoreChestsCell : InventoryShopPanelCell
{
    private KittyChestsManager.KittyChestType kittyChestType;

    public void Configure(KittyChestsManager.KittyChestType kittyChestType, OnCellSelectedDelegate cellSelected)
    {
        this.kittyChestType = kittyChestType;

        cellSelectedDelegate = cellSelected;

        SetItemImage(ManagedSprite.GetParameterWrapper(kittyChestType));
    }

    public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }
}
