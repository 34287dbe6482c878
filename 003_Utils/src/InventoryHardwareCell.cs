/*
 * Shows one hardware material with its name, picture and the player's count of it, and forwards
 * taps to the selection callback.
 */
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine;

public class InventoryHardwareCell : InventoryShopPanelCell, IPointerDownHandler
{
    #region Fields
    private const string amount = "{0}";

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private TextMeshProUGUI countText;
	#endregion

	#region Methods

	public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    public void Configure(MaterialItem materialItem, OnCellSelectedDelegate cellSelected)
    {
        cellSelectedDelegate = cellSelected;

        titleText.text = materialItem.Name;
        SetItemImage(ManagedSprite.GetParameterWrapper(materialItem, SpriteManager.TransparentSprite));
		itemImage.preserveAspect = true;
		// The count is read once here and is not refreshed until Configure runs again.
		countText.text = string.Format(amount, HardwareManager.Instance.GetHardwareCount(materialItem));
    }

	/// <summary>
	/// The empty handler makes this cell the receiver of pointer-down events, so they do not pass
	/// on to parent handlers.
	/// </summary>
	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
    }
	#endregion
}
