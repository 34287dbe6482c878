/*
 * Preview panel for an inventory item: Clear hides every part, and ConfigureMultipliers shows the
 * XP bonus badge only for items whose XP multiplier is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryPreviewCell : InventoryShopPanelPreviewCell
{
    [SerializeField] Image xpImage = null;
    [SerializeField] TextMeshProUGUI xpMultiplier = null;

    /// <summary>
    /// Hides the main button too, so the preview has no action until an item is configured again.
    /// </summary>
    public void Clear()
    {
        mainButton.gameObject.SetActive(false);
        infoText.gameObject.SetActive(false);
        SetItemImageEnabled(false);
        previewTitle.gameObject.SetActive(false);
        xpImage.gameObject.SetActive(false);
        xpMultiplier.gameObject.SetActive(false);
    }

    public void ConfigureMultipliers(ShopItem item)
    {
        if(item == null)
        {
            return;
        }

        // A zero or negative multiplier hides both XP elements.
        bool hasXPMultiplier = item.XpMultiplier > 0f;

        if (xpImage != null)
        {
            xpImage.gameObject.SetActive(hasXPMultiplier);
        }

        if (xpMultiplier != null)
        {
            xpMultiplier.gameObject.SetActive(hasXPMultiplier);

            if(item is ShopHatItem)
            {
                // Hats show XpPercent; other items show the raw multiplier, so 5 gives "+5%".
                xpMultiplier.text = hasXPMultiplier ? string.Format("+{0}%", ((ShopHatItem)item).XpPercent) : "0%";
            }
            else
            {
                xpMultiplier.text = hasXPMultiplier ? string.Format("+{0}%", item.XpMultiplier) : "0%";
            }
        }
    }
}
