using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System.Linq;

/// <summary>
/// Used in the HardwarePanel to show Hardware for the player
/// Referenced mostly in BlueprintPanel
/// </summary>
public class HardwareCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage item;

    [SerializeField]
    private TMPro.TextMeshProUGUI amount;

    [SerializeField]
    private TMPro.TextMeshProUGUI gemCount;

    [SerializeField]
    private Image purchaseBG;

    [SerializeField]
    private Image tick;

    private RoomUnlock.RequiredMaterial hardware;

    /// <summary>
    /// planning on having this as a delgate triggered by the blueprint panel
    /// so that it can recalc values and close itself
    /// </summary>
    public delegate void OnItemChange();

    /// <summary>
    /// function that talks to the blueprint panel
    /// </summary>
    private OnItemChange onItemChangeDelegate;

    /// <summary>
    /// Recomputed in Configure; the field's starting value is used only if a purchase happens
    /// before Configure.
    /// </summary>
    int gemsCost = 1; // This will be set if all hardware wasn't bought.

    /// <summary>
    /// This is sort of a Fake-Configure (we don't have any RoomUnlockData, just the hardware we need and the amount we already have)
    /// but lets CandyLab just get away with this.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="hardware"></param>
    /// <param name="onItemChangeDelegate"></param>
    /// <param name="hidePurchase"></param>
    public void Configure(int index, RoomUnlock.RequiredMaterial hardware, OnItemChange onItemChangeDelegate, bool hidePurchase = false)
    {
        this.hardware = hardware;
        this.onItemChangeDelegate = onItemChangeDelegate;

        item.SetSprite(ManagedSprite.GetParameterWrapper(hardware.material, null));

        tick.gameObject.SetActive(false);
        // FormatAmount also switches the tick and purchase button, so it must run after the tick
        // reset.
        amount.text = FormatAmount(GetOwnedCount(), hardware.cost);

        // Price is captured at configure time; it is not refreshed if the owned count changes
        // before purchase.
        gemsCost = TotalGemCost();
        gemCount.text = gemsCost.ToString("n0");

        // Runs after FormatAmount so a hidden purchase button stays hidden even when hardware is
        // short.
        if(hidePurchase)        {
            purchaseBG.gameObject.SetActive(false);
        }
    }

    private int GetOwnedCount()
    {
        return HardwareManager.Instance.GetHardwareCount(hardware.material);
    }

    private string FormatAmount(int numerator, int denominator)
    {
        tick.gameObject.SetActive(numerator >= denominator);
        purchaseBG.gameObject.SetActive(numerator < denominator);
        // Owned count is white when enough is held, dark red otherwise. Example: 3 of 5 reads
        // "3/5" in red.
        string highlight = (numerator >= denominator) ? "<color=white>" : "<color=#800000>";
        return string.Format("{0}{1}</color>/{2}", highlight, numerator.ToString("n0"), denominator.ToString("n0"));
    }

    /// <summary>
    /// Takes gems to pay for however much hardware we need to buy, and calls the BlueprintPanels delegate.
    /// </summary>
    public void OnIncrementHardware()
    {
        if(PlayerCurrency.Instance.CanSpendGems(gemsCost))
        {
            PlayerCurrency.Instance.SpendGems(gemsCost, hardware.material.ID, "buyHardware");

            // Adds just the shortfall; reading the owned count again after spending gives the
            // amount still missing.
            HardwareManager.Instance.AddHardware(hardware.material, hardware.cost - GetOwnedCount());
            amount.text = FormatAmount(GetOwnedCount(), hardware.cost);

            if (onItemChangeDelegate != null)
            {
                onItemChangeDelegate.Invoke();
            }
        }
        else
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, gemsCost);
        }
    }

    private void InsufficientCurrency(int index)
    {
        ShopCurrencyPanel panel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
        if (panel != null)
            panel.SelectTab(index);
    }

    /// <summary>
    /// The amount of gems it costs to purchase the remaining hardware
    /// </summary>
    /// <returns></returns>
    int TotalGemCost()
    {
        // Shortfall times the per-unit gem price, never negative. Example: need 5, own 3, price 4
        // gives 8 gems.
        return Mathf.Max(0, hardware.cost - GetOwnedCount()) * PlayerDataManager.Instance.Hardware.GemsCost;
    }
}
