/*
 * Extends the inventory shop panel with treat counters and can open straight onto a given item.
 * ShowWithSelectedItem stores the item and adds ShownWithItem to onShowDelegate before calling
 * Show; ShownWithItem picks the furniture or hat container, selects the item's cell and then
 * unregisters itself. UpdateAmounts refreshes the cookie, cupcake and jelly mice counters from
 * PlayerTreats, pulsing the matching icon when a single treat changed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StorePanel : InventoryShopBasePanel {
	[Header("Treats")]

    [SerializeField]
    private Transform treats;
    public Transform Treats { get { return treats; } }

	[SerializeField]
	private Transform cookie;

	[SerializeField]
	private TMPro.TextMeshProUGUI cookieAmount;

	[SerializeField]
	private Transform cupcake;

	[SerializeField]
	private TMPro.TextMeshProUGUI cupcakeAmount;

	[SerializeField]
	private Transform jellyMice;

	[SerializeField]
	private TMPro.TextMeshProUGUI jellyMiceAmount;

    [Header("Ribbon Bar")]
    [SerializeField]
    private Transform ribbonBar;
    public Transform RibbonBar { get { return ribbonBar; } }

    [SerializeField]
    private Transform frameBG;
    public Transform FrameBG { get { return frameBG; } }

    #region Variables

    /// <summary>
    /// Indices into containers for the furniture and hat categories, used by ShownWithItem.
    /// </summary>
    private int furnitureIndex = 0;
    private ShopItem showWithItemItem;
    private int hatIndex = 1;
    #endregion

    #region Method

    #region Generic
    public void ShowWithSelectedItem(ShopItem item)
    {
        showWithItemItem = item;
        onShowDelegate += ShownWithItem;

        Show();
    }

    /// <summary>
    /// Types are compared exactly, so subclasses of ShopFurnitureItem or ShopHatItem match neither
    /// branch and only the cleanup runs.
    /// </summary>
    private void ShownWithItem()
    {
        //Furniture
        if (showWithItemItem.GetType() == typeof(ShopFurnitureItem))
        {
            CategorySelected(containers[furnitureIndex]);
            // SubCategory is shifted down by one, so an enum value of 3 is passed as 2.
            ForceSubCategory(((int)((ShopFurnitureItem)showWithItemItem).SubCategory) - 1);
            InventoryShopPanelCell purchasableCell = ((StorePanelFurnitureContainer)CurrentInventoryCategoryContainer).GetCellForItem(showWithItemItem);
            if (purchasableCell != null)
            {
                purchasableCell.Interactable = true;
                purchasableCell.OnCellSelected();
            }
        }
        else if (showWithItemItem.GetType() == typeof(ShopHatItem)) //Hat
        {
            CategorySelected(containers[hatIndex]);
            InventoryShopPanelCell purchasableCell = ((StorePanelHatsContainer)CurrentInventoryCategoryContainer).GetCellForItem(showWithItemItem as ShopHatItem);
            if (purchasableCell != null)
            {
                purchasableCell.Interactable = true;
                purchasableCell.OnCellSelected();
            }
        }

        showWithItemItem = null;
        onShowDelegate -= ShownWithItem; //Unregister so it doesn't trigger with a normal show
    }
    #endregion

    #region Treats

    private void SetTrigger(ref Transform transform)
    {
        // Needs an Animator on the transform that has a TreatPulse trigger.
        transform.GetComponent<Animator>().SetTrigger("TreatPulse");
    }

    private string GetTreatAmount(string treatName)
    {
        return string.Format("{0}", PlayerTreats.Instance.GetTreat(treatName).amount);
    }

    public void UpdateAmounts(Treat treat = null)
    {
        // With no treat, all three counters refresh and no pulse plays.
        if (treat == null)
        {
            cookieAmount.text   = GetTreatAmount("Cookie");
            cupcakeAmount.text  = GetTreatAmount("Cupcake");
            jellyMiceAmount.text = GetTreatAmount("Jelly Mice");
            return;
        }
            
        // Only the three known names update; any other treat name leaves the counters unchanged.
        switch (treat.name)
        {
            case "Cookie":
                cookieAmount.text = GetTreatAmount(treat.name);
                SetTrigger(ref cookie);
                break;
            case "Cupcake":
                cupcakeAmount.text = GetTreatAmount(treat.name);
                SetTrigger(ref cupcake);
                break;
            case "Jelly Mice":
                jellyMiceAmount.text = GetTreatAmount(treat.name);
                SetTrigger(ref jellyMice);
                break;
        }
    }
    #endregion

    #endregion
}
