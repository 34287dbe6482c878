/*
 * Shop cell for buying a treat pack with coins. It shows the treat for the chosen pack size with
 * its coin cost, count, first-tier duration and multipliers, and its arrow buttons cycle through
 * three pack sizes. On buy it spends coins, adds the pack to the player's treats and refreshes the
 * treat, inventory and store panels. Each arrow click re-runs Configure with the stored treat,
 * amount and callback, so the display always matches packAmount.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreTreatsCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI treatName;
    [SerializeField]
    private TextMeshProUGUI treatCost;
    [SerializeField]
    private MultipliersCell multipliers;

    private TreatItem treat;
    /// <summary>
    /// Current pack size; after an arrow click it is one of PlayerDataManager's PackAmounts.
    /// </summary>
    private int packAmount;

    [SerializeField]
    private Image packImage;
    [SerializeField]
    private TextMeshProUGUI packCount;

    [SerializeField]
    private TextMeshProUGUI duration;

    [SerializeField]
    private int allMultiplierSpacing = -80;
    [SerializeField]
    private int twoMultiplierSpacing = -30;

    public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    public void Configure(TreatItem treat, int packAmount, OnCellSelectedDelegate cellSelected)
    {
        cellSelectedDelegate = cellSelected;
        this.treat = treat;
        this.packAmount = packAmount;

        // The image is chosen by pack index, so each pack size can show its own artwork.
        SetItemImage(ManagedSprite.GetParameterWrapper(treat, TreatItem.GetPackIndex(packAmount)));
        itemImage.preserveAspect = true;
        treatName.text = string.Format("{0} ", treat.TreatDisplayName);
        // The cost comes from the pack-aware lookup and is shown with group separators: 2500
        // becomes "2,500" under an en-US culture.
        treatCost.text = string.Format("<sprite name=\"Coin\"> {0}", GetTreatPackCost().ToString("n0"));

        packCount.text = string.Format("{0}", packAmount);
        // Always uses the plural hours key, whatever the duration.
        duration.text = string.Format("{0} {1}", treat.Tiers[0].duration, Translation.Get("Time/hours"));

        TreatTier tinyTier = treat.Tiers[0];

        multipliers.ConfigureMultipliers(tinyTier.explorationLuckMultiplier, tinyTier.coinMultiplier, tinyTier.xpMultiplier, true, twoMultiplierSpacing);
    }

    private int GetTreatPackCost()
    {
        return PlayerDataManager.Instance.Treats.GetTreatCostWithPack(treat, packAmount);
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
    /// Indices wrap over 0 to 2, so PackAmounts needs at least three entries. Left from index 0
    /// goes to 2, right from 2 goes to 0, and right from index 1 gives PackAmounts[2].
    /// </summary>
    private void OnArrowClick(bool left, bool right)
    {
        if (left)
        {
            int currentIndex = TreatItem.GetPackIndex(packAmount) - 1;
            if (currentIndex < 0)
            {
                currentIndex = 2;
            }
            packAmount = PlayerDataManager.Instance.Treats.PackAmounts[currentIndex];
        }
        else if (right)
        {
            int currentIndex = TreatItem.GetPackIndex(packAmount) + 1;
            if (currentIndex > 2)
            {
                currentIndex = 0;
            }
            packAmount = PlayerDataManager.Instance.Treats.PackAmounts[currentIndex];
        }

        UpdatePreview();
    }

    private void UpdatePreview()
    {
        // Before any Configure there is no treat, so arrow clicks only change packAmount.
        if (treat == null)
        {
            return;
        }

        Configure(treat, packAmount, cellSelectedDelegate);
    }

    public void OnBuy()
    {
        // SpendCoins decides whether the purchase goes ahead; when it fails, the currency shop
        // panel opens instead.
        if (PlayerCurrency.Instance.SpendCoins(GetTreatPackCost(), PlayerCurrency.SpendTypes.Treats))
        {
            Treat playerTreat = PlayerTreats.Instance.GetTreat(treat.TreatId);
            // The pack is added and saved, and the panels refreshed, only when the player has a
            // Treat entry for this id.
            if (playerTreat != null)
            {
                playerTreat.amount += packAmount;
                PlayerTreats.Instance.SaveTreats();

                Singleton<PanelManager>.Instance.GetPanel<ShopTreatsPanel>().UpdateAmounts(playerTreat);
                Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Refresh();
                StorePanel storeAdventurePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
                storeAdventurePanel.UpdateAmounts();
            }
        }
        else
        {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopCurrencyPanel), false);
        }
    }
}
