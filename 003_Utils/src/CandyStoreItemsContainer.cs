/*
 * Fills a special-event candy store with the event's purchasable cats, its purchasable furniture
 * and its exploration hats, tracks which reward is selected, and turns main-button presses into
 * candy purchases, views or offer panels. GetCells builds one cell per reward and wires each
 * cell's callback to record the selected item and its candy price, refresh the shared preview
 * cell, and set the main button's text and interactable state. MainButtonPressed acts on that same
 * selection. During a Christmas event with the gift-box bar enabled, a candy purchase first
 * animates one bar step in a coroutine, and only then deducts candy and applies the reward.
 * CheckIAP, started when the category is selected, replays one bar step for each pending bought
 * item.
 */
using System.Collections;
using System.Collections.Generic;
using KittyKeeper;
using SpecialEvents;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

[CreateAssetMenu(fileName = "New Candy Store Items Container.asset", menuName = "KittyKeeper/StoreCategoryContainers/CandyStoreItemsContainer")]
public class CandyStoreItemsContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Preview cell taken from the CandyStorePanel on the first GetCells call and reused to show
    /// whichever reward is selected.
    /// </summary>
    private StorePreviewCell previewCell;

    /// <summary>
    /// Event whose rewards and currency are shown. It is refreshed from SpecialEventManager in
    /// CategorySelected and GetCells, and read by FillGiftBoxStep and the cell callbacks, which
    /// expect it to be non-null.
    /// </summary>
    private SpecialEvent specialEvent;
    /// <summary>
    /// Selection written by the cell callback in GetCells. While it is null the main button title
    /// is empty and presses do nothing.
    /// </summary>
    private ScriptableObject selectedRewardItem;
    private int selectedCandyAmount;

    /// <summary>
    /// Looked up from the PanelManager on every access rather than cached.
    /// </summary>
    private CandyStorePanel CandyStorePanel
    {
        get
        {
            return Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>();
        }
    }

    private void Awake()
    {
    }

    /// <summary>
    /// TextMeshPro sprite tag named after the current event's currency, so prices render with that
    /// currency's icon.
    /// </summary>
    private string PriceFormatIcon
    {
        get
        {
            return string.Format("<sprite name=\"{0}\">", SpecialEventManager.GetCurrencyName(specialEvent));
        }
    }

    /// <summary>
    /// Composite format string with the price as its only placeholder; CandyCostText fills it in,
    /// giving the icon tag followed by " 1,500", for example.
    /// </summary>
    private string PriceFormat
    {
        get
        {
            return PriceFormatIcon + " {0}";
        }
    }

    /// <summary>
    /// When non-empty, this overrides every other title source in ContainerTitle; it starts empty.
    /// </summary>
    private string specialEventShopTitle = string.Empty;

    /// <summary>
    /// Title precedence: the stored event shop title first, then the translated title keyed by the
    /// current event's name, then the base container's title.
    /// </summary>
    public override string ContainerTitle
    {
        get
        {
            if (!string.IsNullOrEmpty(specialEventShopTitle))
            {
                return specialEventShopTitle;
            }

            if (specialEvent != null)
            {
                return Translation.Get("SpecialEvents/{0}/CandyStorePanel/Title", specialEvent.name);
            }
            return base.ContainerTitle;
        }
    }

    /// <summary>
    /// Refreshes the event, then runs CheckIAP on HouseController, because this CreateAssetMenu
    /// asset is not a MonoBehaviour and cannot start coroutines itself.
    /// </summary>
    public override void CategorySelected()
    {
        specialEvent = SpecialEventManager.CurrentSpecialEvent;
        HouseController.Instance.StartCoroutine(CheckIAP());
    }

    //Refreshed on category initiate
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        // The preview cell is looked up once and kept for all later calls.
        if (previewCell == null)
        {
            previewCell = Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().PanelPreviewCell as StorePreviewCell;
        }

        // Replaces the cell list on each call. With no current event, an empty list is returned
        // and nothing is instantiated.
        cells = new List<InventoryShopPanelCell>();
        specialEvent = SpecialEventManager.CurrentSpecialEvent;
        if (specialEvent == null) { return cells; }

        // Cells appear in this order: purchase cats, then purchase furniture, then exploration
        // hats.
        List<IReward<PlayerReward>> landSideCats = specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat, SpecialEventManager.RewardGiverType.Purchase);
        List<IReward<PlayerReward>> landSideShopItems = specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture, SpecialEventManager.RewardGiverType.Purchase);
        List<IReward<PlayerReward>> explorationHats = specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat, SpecialEventManager.RewardGiverType.Exploration);

        List<IReward<PlayerReward>> allRewards = new List<IReward<PlayerReward>>();
        allRewards.AddRange(landSideCats);
        allRewards.AddRange(landSideShopItems);
        allRewards.AddRange(explorationHats);

        foreach (IReward<PlayerReward> item in allRewards)
        {
            // A cell is created and listed for every reward, but only rewards that are
            // SpecialEventReward get configured.
            GameObject cellObject = Instantiate(cellPrefab, cellParent);
            InventoryShopPanelCell inventoryShopCell = cellObject.GetComponent<InventoryShopPanelCell>();
            cells.Add(inventoryShopCell);

            SpecialEventReward seItem = item as SpecialEventReward;
            if (seItem == null) { continue; }

            (inventoryShopCell as CandyStoreItemCell).Configure(seItem, delegate (ScriptableObject rewardItem, int candyAmount)
            {
                //Update selected item.
                selectedRewardItem = rewardItem;
                // The preview is configured by runtime type; an item matching none of the three
                // types leaves the preview unchanged.
                selectedCandyAmount = candyAmount;

                if (rewardItem is KittyItem)
                {
                    previewCell.ConfigureForKittyItem((rewardItem as KittyItem).Attributes);
                }

                if (rewardItem is ShopFurnitureItem)
                {
                    previewCell.ConfigureCellForFurnitureItem(rewardItem as ShopFurnitureItem);
                }

                if (rewardItem is ShopHatItem)
                {
                    previewCell.ConfigureCellForHatItem(rewardItem as ShopHatItem);
                }
                //Prep the main panel button.
                CandyStorePanel.MainButton.SetText(GetMainButtonTitle());
                // Candy affordability can only turn an interactable button off here, never turn a
                // disabled one on. The owned-cat and IAP-furniture checks below may then force it
                // back on.
                if (CandyStorePanel.MainButton.Interactable)
                {
                    CandyStorePanel.MainButton.Interactable = Singleton<CandyManager>.Instance.CanSpendCandy(selectedCandyAmount);
                }

                KittyItem kitty = rewardItem as KittyItem;
                // Owned cats are always pressable, since pressing views them instead of buying.
                if (kitty != null && PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
                {
                    CandyStorePanel.MainButton.Interactable = true;
                }

                ShopFurnitureItem furniture = rewardItem as ShopFurnitureItem;
                if (furniture != null)
                {
                    // Non-IAP furniture keeps the candy-based state set above.
                    if (!furniture.IapItem) { return; }
                    // While the event's special-offer IAP exists and is not yet bought, IAP
                    // furniture stays pressable so that a press can open the offer. Otherwise it
                    // depends only on candy.
                    if (specialEvent.SpecialOfferIAP != null && !MKIAPManager.HasPurchasedItem(specialEvent.SpecialOfferIAP.friendlyID))
                    {
                        this.CandyStorePanel.MainButton.Interactable = true;
                    }
                    else
                    {
                        CandyStorePanel.MainButton.Interactable = Singleton<CandyManager>.Instance.CanSpendCandy(selectedCandyAmount);
                    }
                }
            }, PriceFormat);
        }

        //Select the first item by default.
        if (cells.Count > 0)
        {
            // Selecting the first cell (a cat, when the event has any) gives the panel an initial
            // selection.
            cells[0].OnCellSelected();
        }

        return cells;
    }

    public InventoryShopPanelCell GetCellForItem(ShopItem item)
    {
        // Returns the first cell whose configured item equals the given item, or null when none
        // matches or no cells were built.
        if (cells == null || cells.Count == 0) { return null; }
        foreach (InventoryShopPanelCell inventoryShopPanelCell in cells)
        {
            if ((inventoryShopPanelCell as CandyStoreItemCell).Item == item) { return inventoryShopPanelCell; }
        }
        return null;
    }

    //Refreshed on sub category initiate
    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        // This category has no sub-category tabs; callers receive null rather than an empty list.
        return null;
    }

    /// <summary>
    /// Picks the label in the same order MainButtonPressed acts. A purchasable unowned cat reads
    /// Purchase, an owned cat reads View, the Snowy cat gets no text but shows the mini gift boxes,
    /// and any other cat shows its candy price. Unowned IAP furniture reads Purchase.
    /// </summary>
    public override string GetMainButtonTitle()
    {
        //Setting mini gift boxes to inactive, only activate if we have to display them.
        Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().miniGiftBoxes.gameObject.SetActive(false);

        if (selectedRewardItem == null)
        {
            return string.Empty;
        }

        if (selectedRewardItem is KittyItem)
        {
            KittyItem kitty = selectedRewardItem as KittyItem;

            // A purchasable cat that is already owned falls through to View.
            if (kitty.Purchasable && !PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
            {
                return Translation.Get("Panels/Common/Term/Purchase");
            }

            if (PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
            {
                return Translation.Get("Panels/Common/Term/View");
            }

            // Only reached for unowned cats that are not purchasable.
            if (kitty.Attributes.catId == PlayerKitties.Instance.SnowyIdentifier)
            {
                Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().miniGiftBoxes.gameObject.SetActive(true);
                return string.Empty;
            }

            return CandyCostText();
        }

        if (selectedRewardItem is ShopFurnitureItem)
        {
            ShopFurnitureItem furniture = selectedRewardItem as ShopFurnitureItem;

            if (furniture.IapItem && !ItemManager.Instance.GetItemOwned(furniture))
            {
                return Translation.Get("Panels/Common/Term/Purchase");
            }

            return CandyCostText();
        }

        if (selectedRewardItem is ShopHatItem)
        {
            return CandyCostText();
        }
        return string.Empty;
    }

    private string CandyCostText()
    {
        // Example: selectedCandyAmount 1500 with "n0" gives "1,500" under an en-US culture (no
        // decimals, group separators per the current culture), placed after the currency sprite
        // tag.
        return string.Format(PriceFormat, selectedCandyAmount.ToString("n0"));
    }

    /// <summary>
    /// Sends one analytics event under key, with the item's type, id, display name and a candy
    /// figure.
    /// </summary>
    private void ReportAnalyticsEvent(string key, string type, string identifier, string name, int candyAmount)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>
        {
            {"type", type },
            {"identifier", identifier },
            {"name", name },
            {"candyAmount", candyAmount }
        };
        MKAnalytics.ReportKittyEvent(key, dict);
    }

    /// <summary>
    /// For an owned cat no candy is spent. The camera follows the cat if it is found in a room;
    /// otherwise the collection panel opens filtered to the cat's rarity. The store panel closes in
    /// both cases.
    /// </summary>
    private void ProcessKittyItem(KittyItem kitty)
    {
        if (PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
        {
            GameObject character = HouseController.Instance.FindCatInRooms(kitty.Attributes.catId);
            if (character != null)
            {
                MasterCamera.Instance.EnterKittyCam(character.GetComponent<KittyController>(), false);
            }
            else
            {
                Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>().ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection, null, kitty.Attributes.rarity);
            }
            CandyStorePanel.CanHideMapPanel = true;
            CandyStorePanel.Hide();
            return;
        }

        // Deducts the selected price, then grants the cat as a reward shown under the panel
        // manager's ScalarParent.
        Singleton<CandyManager>.Instance.CandyAmount.Value -= selectedCandyAmount;
        CatReward reward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "CandyStore"), kitty, Singleton<PanelManager>.Instance.ScalarParent);
        reward.ApplyReward();
        CandyStorePanel.CanHideMapPanel = true;
        CandyStorePanel.Hide();

        // The candyAmount sent is the balance after the deduction, not the price paid.
        ReportAnalyticsEvent("cat_candy_purchased", "Cat", kitty.Attributes.catId, kitty.Attributes.Name, Singleton<CandyManager>.Instance.CandyAmount.Value);
    }

    /// <summary>
    /// Same flow as a new cat purchase: deduct candy, apply a furniture reward, close the panel and
    /// report the remaining balance.
    /// </summary>
    private void ProcessFurnitureItem(ShopFurnitureItem item)
    {
        Singleton<CandyManager>.Instance.CandyAmount.Value -= selectedCandyAmount;
        FurnitureReward reward = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "CandyStore"), item, true);
        reward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        reward.ApplyReward();
        CandyStorePanel.CanHideMapPanel = true;
        CandyStorePanel.Hide();

        ReportAnalyticsEvent("furniture_candy_purchased", "Furniture", item.ItemId, item.ItemName, Singleton<CandyManager>.Instance.CandyAmount.Value);
    }

    /// <summary>
    /// Same flow for hats: deduct, apply a hat reward, close and report the remaining balance.
    /// </summary>
    private void ProcessHatItem(ShopHatItem hat)
    {
        Singleton<CandyManager>.Instance.CandyAmount.Value -= selectedCandyAmount;
        HatReward reward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1, "CandyStore"), hat, true);
        reward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        reward.ApplyReward();
        CandyStorePanel.CanHideMapPanel = true;
        CandyStorePanel.Hide();

        ReportAnalyticsEvent("hat_candy_purchased", "Hat", hat.ItemId, hat.ItemName, Singleton<CandyManager>.Instance.CandyAmount.Value);
    }

    /// <summary>
    /// Order matters: purchasable unowned cats open the offer panel, owned cats are viewed,
    /// gift-box cats show dialogue, others are bought with candy (under Christmas through a step of
    /// the gift-box bar).
    /// </summary>
    public override void MainButtonPressed()
    {
        // With nothing selected, the press is ignored.
        if (selectedRewardItem == null)
        {
            return;
        }
        if (selectedRewardItem is KittyItem)
        {
            KittyItem kitty = selectedRewardItem as KittyItem;
            if (kitty.Purchasable && !PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
            {
                // The offer panel handles this purchase; no candy is spent here.
                Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>().ShowWithKitty(kitty);
                return;
            }
            if (PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
            {
                ProcessKittyItem(kitty);
            }
            else
            {
                // Gift-box cats are not bought with candy; Snowy's dialogue is shown instead.
                if (kitty.IsGiftBoxItem)
                {
                    Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Snowy, new DialogueComponent()
                    {
                        expression = DialoguePanel.Expressions.Neutral,
                        text = Translation.Get("Panels/CandyStorePanel/FindYeti")
                    });
                }
                else if (!FillGiftBoxStep())
                {
                    // Reached only when no gift-box step was started. Otherwise
                    // IncrementGiftBoxProgress processes the cat after its animation.
                    ProcessKittyItem(kitty);
                }
            }
            return;
        }
        if (selectedRewardItem is ShopFurnitureItem)
        {
            ShopFurnitureItem furniture = selectedRewardItem as ShopFurnitureItem;
            if (furniture.IapItem && !ItemManager.Instance.GetItemOwned(furniture))
            {
                // An unowned IAP furniture item opens the event's special-offer package cat panel
                // instead of spending candy. With no current event, nothing happens.
                SpecialEvent seToDisplay = SpecialEventManager.CurrentSpecialEvent;
                if (seToDisplay != null)
                {
                    Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>().ShowWithKitty(seToDisplay.SpecialOfferPackageCat);
                }
                return;
            }

            // A true result means the coroutine now owns this purchase, so it must not also be
            // processed here.
            if (!FillGiftBoxStep())
            {
                ProcessFurnitureItem(furniture);
            }
            return;
        }
        if (selectedRewardItem is ShopHatItem)
        {
            ShopHatItem hat = selectedRewardItem as ShopHatItem;
            if (!FillGiftBoxStep())
            {
                ProcessHatItem(hat);
            }
            return;
        }
    }

    /// <summary>
    /// Under Christmas a candy purchase first fills a step of the gift-box bar, and
    /// IncrementGiftBoxProgress then processes the selected item.
    /// </summary>
    private bool FillGiftBoxStep()
    {
        // Returns false outside Christmas events, or when the bar may not be shown, which tells
        // the caller to process the purchase at once. specialEvent must already be set.
        if (specialEvent.EventCategory != SpecialEventManager.EventCategory.Christmas || !SpecialEventManager.CanShowGiftBoxProgressBar)
        {
            return false;
        }
        HouseController.Instance.StartCoroutine(IncrementGiftBoxProgress(0.5f));
        return true;
    }

    private IEnumerator IncrementGiftBoxProgress(float animDelay = 0.5f)
    {
        // Disables the main button first, so no second press can start another step while the bar
        // animates.
        Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().MainButton.Interactable = false;
        // Waits for the bar's own step animation, run as a nested coroutine on HouseController.
        yield return HouseController.Instance.StartCoroutine(CandyStorePanel.GiftBoxProgressBar.IncrementProgress(animDelay));
        // While IAP-bought steps are pending (see CheckIAP), a step only fills the bar and no
        // candy item is processed.
        if (Singleton<CandyManager>.Instance.ItemsBoughtCount > 0)
        {
            yield break;
        }
        // Reads the selection after the wait, so it processes whatever is selected when the
        // animation ends.
        if (selectedRewardItem is KittyItem)
        {
            ProcessKittyItem(selectedRewardItem as KittyItem);
        }
        else if (selectedRewardItem is ShopFurnitureItem)
        {
            ProcessFurnitureItem(selectedRewardItem as ShopFurnitureItem);
        }
        else if (selectedRewardItem is ShopHatItem)
        {
            ProcessHatItem(selectedRewardItem as ShopHatItem);
        }
    }

    /// <summary>
    /// Fills one bar step per pending bought item, one after another. Example: ItemsBoughtCount 2
    /// runs two steps, dropping the count to 1 and then 0. The count stays above zero during each
    /// step, so none of those steps processes a selected item.
    /// </summary>
    public IEnumerator CheckIAP()
    {
        if (SpecialEventManager.CanShowGiftBoxProgressBar)
        {
            CandyManager candyManager = Singleton<CandyManager>.Instance;
            while (candyManager.ItemsBoughtCount > 0)
            {
                yield return HouseController.Instance.StartCoroutine(IncrementGiftBoxProgress(0.5f));
                candyManager.ItemsBoughtCount--;
            }
        }
        yield break;
    }

    /// <summary>
    /// This category has no secondary action: an empty title and empty handlers.
    /// </summary>
    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override void SubCategorySelected(int tabIndex)
    {
    }
    public override void SubCategoryFillComplete()
    {
    }

    /// <summary>
    /// Sets the title override that ContainerTitle checks first; a null event clears it so
    /// ContainerTitle falls back to its other sources.
    /// </summary>
    private void UpdateShopTitle(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            specialEventShopTitle = string.Empty;
            return;
        }

        specialEventShopTitle = Translation.Get("SpecialEvents/{0}/CandyStorePanel/Title", specialEvent.name);
    }
}
