/*
 * Panel for a single IAP special. On show, it enables purchase only when an item is set, loads a
 * prefab container for that item from Resources, and fills in the store price. Hiding destroys the
 * container and opens the shop currency panel on its Specials tab.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using KittyKingdom.Buttons;

public class SpecialsInfoPanel : Panel
{
    [SerializeField]
    private IAPItem iapItem;
    [SerializeField]
    private Transform container;
    [SerializeField]
    private KittyButton purchaseButton;
    [SerializeField]
    private TextMeshProUGUI price;

    /// <summary>
    /// Instance created by LoadContainerWithIAPItem under container and destroyed in OnHide.
    /// </summary>
    private SpecialsContainerPanel panel;

    /// <summary>
    /// Sets the item before Show so that OnShow sees it.
    /// </summary>
    public void ShowWithIAPItem(IAPItem item)
    {
        this.iapItem = item;
        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();

        // save that at least one has been shown before.
        MKPlayerPrefs.SetBool("ShopCurrencyPanel_HasShownXPDoublerOffer", true);

        // With no item, the button is disabled and no container or price is loaded.
        if (purchaseButton != null)
            purchaseButton.Interactable = (iapItem != null);

        if(iapItem != null)
        {
            LoadContainerWithIAPItem(iapItem);
            if(price != null)
            {
                price.text = MKIAPManager.GetPriceForItem(this.iapItem.friendlyID);
            }
        }
    }

    protected override void OnHide()
    {
        if(this.panel != null)
        {
            Destroy(this.panel.gameObject);
        }
        
        // show the shop currency panel to leave
        ShopCurrencyPanel.ShowForType(ShopCurrencyPanel.ShopCurrencyType.Specials);
        base.OnHide();
    }

    public override void OnBackPressed()
    {
        Hide();
    }

    #region Purchasing
    /// <summary>
    /// Starts the purchase and hides at once, without waiting for the purchase result.
    /// </summary>
    public void OnPurchase()
    {
        if (this.iapItem == null)
            return;

        MKIAPManager.PurchaseItem(iapItem.friendlyID);
        Hide();
    }
    #endregion

    #region Loading Panel as Container
    /// <summary>
    /// Only the XP doubler item maps to a prefab, giving "Prefabs/Containers/XPDoublerContainer";
    /// any other item, or null, gives empty and so no container.
    /// </summary>
    string GetContainerPath(IAPItem item, string path = "Prefabs/Containers/")
    {
        if (item == null)
            return string.Empty;
        if (item.friendlyID == PurchaseManager.Instance.xpDoubler.friendlyID)
        {
            return path + "XPDoublerContainer";
        }
        return string.Empty;
    }

    void LoadContainerWithIAPItem(IAPItem item)
    {
        if (item == null)
            return;

        string containerResourcePath = GetContainerPath(item);
        if (!string.IsNullOrEmpty(containerResourcePath))
        {
            // A missing or wrongly typed resource loads as null and is skipped.
            SpecialsContainerPanel panelToInstantiate = Resources.Load<SpecialsContainerPanel>(containerResourcePath);
            if (panelToInstantiate != null)
            {
                this.panel = Instantiate<SpecialsContainerPanel>(panelToInstantiate, this.container);
            }
        }
    }
    #endregion
}
