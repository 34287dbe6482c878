/*
 * Shop cell for a hat. Configure stores the item and callback and fills in the price, XP percent,
 * lock level and an exploration map icon; selecting the cell forwards to the callback only once an
 * item is set.
 */
using TorvaRa;
using SpecialEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreHatCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private TextMeshProUGUI xpText;
    [SerializeField]
    private TextMeshProUGUI durationText;
    [SerializeField]
    private Image mapIcon;
    [SerializeField]
    private TextMeshProUGUI lockedText;

    private ShopHatItem item;

    public ShopHatItem Item
    {
        get
        {
            return item;
        }
    }

    public override void OnCellSelected()
    {
        // Before Configure has run, selection does nothing.
        if (item == null) { return; }
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    public void Configure(ShopHatItem item, OnCellSelectedDelegate cellSelected)
    {
        this.item = item;

        cellSelectedDelegate = cellSelected;

        SetItemImage(ManagedSprite.GetParameterWrapper(item));
        priceText.text = item.ItemCost.CostString;
        xpText.text = string.Format("{0}%", item.XpPercent);
        // Duration is always blank for hats.
        durationText.text = string.Empty;
        lockedText.gameObject.SetActive(item.ItemLocked);
        lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), item.MinimumLevel);
        // Price and level text exclude each other: a locked hat shows its level, an unlocked one
        // its price.
        priceText.gameObject.SetActive(!item.ItemLocked);

        // Exploration-reward hats show the map icon instead, hiding both price and lock text
        // whatever their lock state.
        if (item.ExplorationReward)
        {
            mapIcon.gameObject.SetActive(item.ExplorationReward);
            priceText.gameObject.SetActive(false);
            lockedText.gameObject.SetActive(false);
        }

        // Passes true only when a HatManager exists and reports the hat as not unlocked; with no
        // HatManager it passes false.
        SetItemImageColour(HatManager.Instance != null && !HatManager.Instance.IsHatUnlocked(item));
    }
}
