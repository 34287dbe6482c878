/*
 * Shows one owned furniture item with its picture and an XP bonus badge, and forwards taps only
 * once an item is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryFurnitureCell : InventoryShopPanelCell
{
    #region Fields
    [SerializeField]
    private Image xpImage;

    [SerializeField]
    private TextMeshProUGUI xpMultiplier;

	private ShopItem item;
	#endregion

	#region Methods

	public override void OnCellSelected()
    {
        if(item == null)
		{
            return;
		}

        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    /// <summary>
    /// A null item clears the stored item, so selection is ignored, but the previous picture and
    /// badge stay as they were.
    /// </summary>
    public new void Configure(ShopItem item, OnCellSelectedDelegate cellSelected)
    {
        this.item = item;
        cellSelectedDelegate = cellSelected;

        if (item != null)
        {
            SetItemImage(ManagedSprite.GetParameterWrapper(item, true, SpriteManager.TransparentSprite));
            itemImage.preserveAspect = true;
			GetMultipliers();
        }
    }

	private void GetMultipliers()
	{
        // A bonus of 15 shows "+15%"; zero or less hides both badge parts.
        var showXPMultiplier = item.XpMultiplier > 0;

        if (xpImage != null)
        {
            xpImage.gameObject.SetActive(showXPMultiplier);
		}

		if (xpMultiplier != null)
		{
            xpMultiplier.gameObject.SetActive(showXPMultiplier);
            xpMultiplier.text = showXPMultiplier ? $"+{item.XpMultiplier}%" : "0%";
		}
	}
	#endregion
}
