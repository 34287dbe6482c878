/*
 * Shows one hat with its name, picture, owned count and XP percent, and forwards taps only when a
 * hat is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryHatCell : InventoryShopPanelCell
{
    #region Fields
    const string amount = "{0}";

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI countText;

    [SerializeField]
    private Image xpImage;

    [SerializeField]
    private TextMeshProUGUI xpMultiplier;

	private ShopHatItem hat;
	#endregion

	#region Methods

	public override void OnCellSelected()
    {
        if (hat == null)
            return;
        
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    /// <summary>
    /// A null hat leaves the texts and picture from any earlier configuration in place.
    /// </summary>
    public new void Configure(ShopHatItem hat, OnCellSelectedDelegate cellSelected)
    {
        this.hat = hat;
        cellSelectedDelegate = cellSelected;

        if (hat != null)
        {
            titleText.text = hat.ItemName;
            SetItemImage(ManagedSprite.GetParameterWrapper(hat, true, SpriteManager.TransparentSprite));
			itemImage.preserveAspect = true;
			countText.text = string.Format(amount, HatManager.Instance.GetHatOwnedCount(hat));
			// The percent is shown as is with no plus sign; for example, 10 gives "10%". Nothing
			// here changes xpImage.
			xpMultiplier.text = $"{hat.XpPercent}%";

		}
    }
	#endregion
}
