/*
 * Shows one kitty card in the inventory with its name and owned count. Selection is forwarded only
 * for cards the player has found or owns.
 */
using TMPro;
using UnityEngine;

public class InventoryCardCell : InventoryShopPanelCell
{
    #region Fields
    /// <summary>
    /// Composite format used for the count, so the number appears as is.
    /// </summary>
    private const string amount = "{0}";

    [Header("Inventory Card Cell")]
    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI countText;

    [SerializeField]
    private KittyCardCell kittyCardCell;

    private KittyCard kittyCard;
    #endregion

    #region Methods

    public override void OnCellSelected()
    {
        // Cards neither found nor owned ignore taps.
        if(!CanSelectCard())
		{
            return;
		}

        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    private bool CanSelectCard()
    {
        return KittyCard.HasBeenFound(kittyCard) || KittyCard.OwnedCount(kittyCard) > 0;
	}

    /// <summary>
    /// "new" hides the base Configure; the card's picture comes from the nested kittyCardCell, so
    /// the cell's own item image is turned off.
    /// </summary>
    public new void Configure(KittyCard kittyCard, OnCellSelectedDelegate cellSelected)
    {
        this.kittyCard = kittyCard;
        cellSelectedDelegate = cellSelected;
        itemImage.enabled = false;
        titleText.text = kittyCard.DisplayName;
        countText.text = string.Format(amount, KittyCardManager.Instance.GetOwnedCardCount(kittyCard));

        if (KittyCardManager.Instance.GetOwnedCardCount(this.kittyCard) > 0)
        {
            // The cell pulses only when at least one copy is owned; it is not reset to false here.
            Pulsing = true;
        }

        // Taps on the nested card reach OnCellSelected only when the card is owned, which is
        // stricter than CanSelectCard.
        kittyCardCell.Configure(kittyCard, 0, true, (int _, KittyCard _1) => {
            if (KittyCard.Owned(kittyCard))
            {
                OnCellSelected();
            }
        }, shownInInventory: true);
    }
    #endregion
}
