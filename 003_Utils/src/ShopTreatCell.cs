/*
 * A shop entry for one treat at a selectable pack size. Configure fills in the name, pack image,
 * count, cost, duration and first-tier multipliers. The arrow handlers step packAmount round the
 * three PlayerDataManager pack sizes and re-run Configure. OnBuy spends the pack cost in coins,
 * adds packAmount to the player's stored treat, saves, and refreshes the treat shop and inventory
 * panels; if spending fails, it opens the currency shop instead.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ShopTreatCell : MonoBehaviour
{
    public delegate void SelectionDelegate(ShopTreatCell cell, TreatItem treat, int packAmount);

    [SerializeField]
    private TextMeshProUGUI treatName = null;
    [SerializeField]
    private TextMeshProUGUI treatCost = null;
    [SerializeField]
    private MultipliersCell multipliers = null;

    [SerializeField]
    private ManagedImage packImage = null;
    [SerializeField]
    private TextMeshProUGUI packCount = null;

    [SerializeField]
    private TextMeshProUGUI duration = null;

    [SerializeField]
    private int allMultiplierSpacing = -80;
    [SerializeField]
    private int twoMultiplierSpacing = -30;

    private TreatItem treat;
    private int packAmount;
    public SelectionDelegate selectionDelegate;

    public void Configure(TreatItem treat, int packAmount)
    {
        this.treat = treat;
        this.packAmount = packAmount;

        packImage.SetSprite(ManagedSprite.GetParameterWrapper(treat, this.packAmount));
        packImage.preserveAspect = true;
        treatName.text = $"{treat.TreatDisplayName} ";
        // The "n0" format gives grouping separators and no decimals. It follows an inline
        // TextMeshPro coin sprite tag.
        treatCost.text = $"<sprite name=\"Coin\"> {GetTreatPackCost().ToString("n0")}";
        packCount.text = $"{this.packAmount}";

        // Duration and multipliers both come from the first tier only.
        duration.text = $"{treat.Tiers[0].duration} {Translation.Get("Time/hours")}";

        var tier = treat.Tiers[0];
        multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier, true, twoMultiplierSpacing, true);
    }

    public void SetSelectionDelegate(SelectionDelegate selectionDelegate)
    {
        this.selectionDelegate = selectionDelegate;
    }

    /// <summary>
    /// The cost depends on the pack size, so it is recomputed on each call rather than stored.
    /// </summary>
    private int GetTreatPackCost()
    {
        return PlayerDataManager.Instance.Treats.GetTreatCostWithPack(treat, packAmount);
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(this, treat, packAmount);
        }
    }

    /// <summary>
    /// Re-runs Configure with the current pack size. It does nothing before the first Configure,
    /// while treat is still null.
    /// </summary>
    private void UpdatePreview()
    {
        if (treat == null)
        {
            return;
        }

        Configure(treat, packAmount);
    }

    public void OnRightArrowClick()
    {
        OnArrowClick(false, true);
    }

    public void OnLeftArrowClick()
    {
        OnArrowClick(true, false);
    }

    /// <summary>
    /// Moves to the neighbouring pack index and wraps round indices 0 to 2. For example, left from
    /// 0 goes to 2, right from 2 goes to 0, and right from 1 goes to 2. The new amount is looked up
    /// in PackAmounts, so that list must hold at least three entries.
    /// </summary>
    private void OnArrowClick(bool left, bool right)
    {
        if (left)
        {
            int treatIndex = TreatItem.GetPackIndex(packAmount) - 1;
            if (treatIndex < 0)
                treatIndex = 2;

            packAmount = PlayerDataManager.Instance.Treats.PackAmounts[treatIndex];
        }
        else if (right)
        {
            int treatIndex = TreatItem.GetPackIndex(packAmount) + 1;
            if (treatIndex > 2)
                treatIndex = 0;

            packAmount = PlayerDataManager.Instance.Treats.PackAmounts[treatIndex];
        }

        UpdatePreview();
    }

    public void OnBuy()
    {
        // A false result from SpendCoins, such as when coins run short, opens the currency shop.
        if (PlayerCurrency.Instance.SpendCoins(GetTreatPackCost(), PlayerCurrency.SpendTypes.Treats, string.Empty, string.Empty))
        {
            Treat newTreat = PlayerTreats.Instance.GetTreat(treat.TreatId);
            // The amount is changed on the stored treat object and saved with SaveTreats before
            // the two panels refresh.
            if (newTreat != null)
            {
                newTreat.amount += packAmount;
                PlayerTreats.Instance.SaveTreats();

                Singleton<PanelManager>.Instance.GetPanel<ShopTreatsPanel>().UpdateAmounts(newTreat);
                Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Refresh();
            }
        }
        else
        {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopCurrencyPanel), false);
        }
    }
}
