/*
 * Store category asset where ribbons earned in kitty adventures buy kitty, furniture or hat
 * rewards. GetCells lists the adventure rewards and selects the first one. Selecting a cell stores
 * the reward, fills the preview, and sets the main button to its cost, enabled only when the
 * ribbons suffice. The main button deducts the cost from the ribbon balance, applies the reward,
 * reports an analytics event and closes the store and leaderboard panels.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using static InventoryShopPanelSubCategoryButton;

[CreateAssetMenuAttribute(fileName = "New Ribbon Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/RibbonsContainer")]
public class StorePanelRibbonsContainer : InventoryShopPanelCategoryContainer
{
    private StorePreviewCell previewCell;
    /// <summary>
    /// Reward picked in the list; stays set until another cell is selected.
    /// </summary>
    private KittyAdventuresReward selectedReward;

    /// <summary>
    /// Looked up from PanelManager on every access rather than cached.
    /// </summary>
    private StorePanel StorePanel => PanelManager.Instance.GetPanel<StorePanel>();

    public override void CategorySelected()
    {
        StorePanel.Treats.gameObject.SetActive(false);
        StorePanel.RibbonBar.gameObject.SetActive(true);

        var frameBorderMaterialPath = "Materials/PanelColours/PanelPink";
        StorePanel.FrameBG.gameObject.GetComponent<Image>().material = Resources.Load<Material>(frameBorderMaterialPath);
    }

    private List<KittyAdventuresReward> GetAdventureRewards() {
        List<KittyAdventuresReward> rewards = new List<KittyAdventuresReward>();
        // Without an adventures manager, the store shows no rewards.
        if (KittyAdventuresManager.Instance == null) {
            return rewards;
        }

        // Add kitty rewards
        foreach (KittyAdventuresReward reward in KittyAdventuresManager.Instance.AdventuresKittyRewards) {
            rewards.Add(reward);
        }
        // Add hat rewards
        foreach (KittyAdventuresReward reward in KittyAdventuresManager.Instance.AdventuresHatRewards) {
            rewards.Add(reward);
        }
        // The order is kitty rewards, then hat rewards; this is the cell order, so it decides
        // which reward is selected first.
        return rewards;
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {        
        if (previewCell == null) {
            previewCell = PanelManager.Instance.GetPanel<StorePanel>().PanelPreviewCell as StorePreviewCell;
        }

        cells = new List<InventoryShopPanelCell>();

        List<KittyAdventuresReward> rewards = GetAdventureRewards();
        foreach (KittyAdventuresReward reward in rewards) {
            if (reward == null) continue;

            GameObject cellObject = Instantiate(cellPrefab, cellParent);
            InventoryShopPanelCell cell = cellObject.GetComponent<InventoryShopPanelCell>();
            // The cell is added before Configure; it must be a StoreRibbonItemCell or the as-cast
            // leaves null.
            cells.Add(cell);

            (cell as StoreRibbonItemCell).Configure(reward, delegate (KittyAdventuresReward rewardItem, int ribbonAmount) {
                selectedReward = rewardItem;
                ConfigurePreviewCell();
                StorePanel.MainButton.SetText(GetMainButtonTitle());
                // The button is enabled only when CanSpendRibbon accepts the cost;
                // MainButtonPressed does not check the balance again.
                StorePanel.MainButton.Interactable = KittyAdventuresManager.Instance.CanSpendRibbon(selectedReward.RewardCost.CostAmount);

            }, 0);
        }
        // Select Primary item
        if (cells.Count > 0) {
            // Marks the first reward as selected whenever the list is non-empty.
            cells[0].OnCellSelected();
        }
        return cells;
    }

    private void ConfigurePreviewCell() {
        if (selectedReward == null) return;
        // Separate type checks: a reward of none of these types leaves the preview as it was.
        if (selectedReward.RewardItem is KittyItem) {
            previewCell.ConfigureForKittyItem((selectedReward.RewardItem as KittyItem).Attributes);
        }
        if (selectedReward.RewardItem is ShopFurnitureItem) {
            previewCell.ConfigureCellForFurnitureItem(selectedReward.RewardItem as ShopFurnitureItem);
        }
        if (selectedReward.RewardItem is ShopHatItem) {
            previewCell.ConfigureCellForHatItem(selectedReward.RewardItem as ShopHatItem);
        }
    }

    public override string GetMainButtonTitle() {
        if (selectedReward == null) {
            return string.Empty;
        }
        // CostString of the selected reward, or empty when nothing is selected; used as the main
        // button's text.
        return selectedReward.RewardCost.CostString;
    }

    public override string GetSecondaryButtonTitle() {
        return string.Empty;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent) {
        return null;
    }

    public override void MainButtonPressed()
    {
        // Nothing is bought or closed without a selection.
        if (selectedReward == null) return;

        if (selectedReward.RewardItem is KittyItem) {
            ProcessKittyItem(selectedReward.RewardItem as KittyItem, selectedReward.RewardCost.CostAmount);
        }
        // Furniture and hat rewards are both ShopItem subtypes, checked inside this outer test.
        if (selectedReward.RewardItem is ShopItem) {
            if (selectedReward.RewardItem is ShopFurnitureItem) {
                ProcessFurnitureItem(selectedReward.RewardItem as ShopFurnitureItem, selectedReward.RewardCost.CostAmount);
            }
            if (selectedReward.RewardItem is ShopHatItem) {
                ProcessHatItem(selectedReward.RewardItem as ShopHatItem, selectedReward.RewardCost.CostAmount);
            }
        }

        // Both panels are hidden after any selected reward, even one whose type matched no branch.
        PanelManager.Instance.HidePanel(typeof(StorePanel));
        PanelManager.Instance.HidePanel(typeof(KittyAdventuresLeaderboardPanel));
    }

    private void ProcessKittyItem(KittyItem kitty, int amount) {
        if (kitty == null) return;
        
        // Deducts directly from the observable ribbon balance before the reward is applied.
        KittyAdventuresManager.Instance.RibbonAmount.Value -= amount;
        // One cat with the source label RibbonStore, shown under PanelManager's ScalarParent.
        CatReward reward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "RibbonStore"), kitty, PanelManager.Instance.ScalarParent);
        reward.ApplyReward();
        ReportAnalyticsEvent("cat_ribbon_purchased", "Cat", kitty.Attributes.catId, kitty.Attributes.Name);
    }

    private void ProcessFurnitureItem(ShopFurnitureItem furniture, int amount) {
        if (furniture == null) return;

        KittyAdventuresManager.Instance.RibbonAmount.Value -= amount;
        FurnitureReward reward = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "RibbonStore"), furniture, true);
        reward.Parent = PanelManager.Instance.ScalarParent;
        reward.ApplyReward();
        ReportAnalyticsEvent("furniture_ribbon_purchased", "Furniture", furniture.ItemId, furniture.ItemName);
    }

    private void ProcessHatItem(ShopHatItem hat, int amount) {
        if (hat == null) return;

        KittyAdventuresManager.Instance.RibbonAmount.Value -= amount;
        // Hat and furniture rewards get ScalarParent as Parent after construction, while the cat
        // reward gets it through its constructor.
        HatReward reward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1, "RibbonStore"), hat, true);
        reward.Parent = PanelManager.Instance.ScalarParent;
        reward.ApplyReward();
        ReportAnalyticsEvent("hat_ribbon_purchased", "Hat", hat.ItemId, hat.ItemName);
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override void SubCategoryFillComplete() {}

    public override void SubCategorySelected(int tabIndex) { }

    private void ReportAnalyticsEvent(string key, string type, string identifier, string name) {
        // ribbonAmount is read after the deduction, so it is the remaining balance: 50 ribbons and
        // a cost of 20 report 30.
        Dictionary<string, object> parameters = new Dictionary<string, object> {
            { "type", type },
            { "identifier", identifier },
            { "name", name },
            { "ribbonAmount", KittyAdventuresManager.Instance.RibbonAmount.Value }
        };

        MKAnalytics.ReportKittyEvent(key, parameters);
    }
}
