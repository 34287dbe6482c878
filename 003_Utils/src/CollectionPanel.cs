/*
 * Runs a cat collection screen. When shown, it builds one tab per rarity and fills a scroll list
 * with cells for the chosen rarity. Each cell's selection callback updates a profile area and
 * decides what the single action button will do. The selected cat is kept in cka, and OnAction
 * branches on it: it starts a purchase, opens the map, adds the cat to a room for coins, or moves
 * the camera to a cat already placed. Tabs and cells are rebuilt on every show and destroyed on
 * hide, and the tutorial methods lock or unlock buttons and neighbouring panels around these
 * flows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using TorvaRa;

public class CollectionPanel : Panel
{
    // Cat collection data collection
    [Header("Scroll-view")]
    [SerializeField] private CollectionCell collectionCellPrefab;
    [SerializeField] private Transform collectionScrollParent;

    /// <summary>
    /// Prefab copied once per Rarity enum value into collectionTabParent by FillTabs.
    /// </summary>
    [SerializeField] private CollectionTabButton collectionTabPrefab;
    [SerializeField] private Transform collectionTabParent;

    // Cat profile display
    [SerializeField] private TextMeshProUGUI catName;
    [SerializeField] private ManagedImage catImage;

    /// <summary>
    /// Label on the action button; the selection callback rewrites it with a coin price or a
    /// translated term depending on the cat's state.
    /// </summary>
    [SerializeField] private TextMeshProUGUI purchase;

    /// <summary>
    /// Both flags are reset to false at the start of every cell selection and set again only by
    /// that callback; OnAction reads Purchasable and BackToCollectionFromExplore reads Explorable.
    /// </summary>
    private bool purchasable = false;
    private bool explorable = false;
    private bool Purchasable { get { return purchasable; } }
    private bool Explorable { get { return explorable; } }
    
    /// <summary>
    /// The single action button; its Interactable state is set per selection and by the tutorial
    /// methods, and clicking it is expected to reach OnAction.
    /// </summary>
    [SerializeField] private KittyButton action;
    [SerializeField] private TextMeshProUGUI placedAmount;
    [SerializeField] private KittyButton closeButton;

    [SerializeField] private Image multiplierImage;
    [SerializeField] private TextMeshProUGUI multiplier;
    [SerializeField] private RewardsBadge rewardsBadge;
    
    [SerializeField] private Image mapImage;
    
    [SerializeField] private TextMeshProUGUI homeCount;
    [SerializeField] private TextMeshProUGUI collectionCount;
    [SerializeField] private TextMeshProUGUI findableCount;
    
    /// <summary>
    /// Cells of the currently shown rarity, in display order; the index into this list is the same
    /// cellIndex passed to each cell's Configure.
    /// </summary>
    private List<CollectionCell> collectionCells;
    private List<CollectionTabButton> collectionTabButtons;
    private CollectionTabButton selectedTabButton;
    
    /// <summary>
    /// Currently selected cat, assigned only inside the cell selection callback; OnAction,
    /// AddToHouse, CheckPlacement and OnInfoSelected all act on it, so it is null until a cell has
    /// been selected.
    /// </summary>
    private CustomKittyAttributes cka;
    
    /// <summary>
    /// Static, so the last selected cell index is shared by all instances and kept between
    /// openings; FillItems reselects it when it is in range.
    /// </summary>
    private static int selectionIndex;
    /// <summary>
    /// Coin cost of adding a cat, fetched in OnShow before the tabs are built so that the selection
    /// callback and the placement flows see a current value.
    /// </summary>
    private int placeCatCost;

    /// <summary>
    /// Set by OnAction when the map is opened for a missing cat, and cleared by
    /// BackToCollectionFromExplore once the preview is shown again.
    /// </summary>
    public bool explore;
    /// <summary>
    /// Passed by FillTabs as the clearSelection argument, so true makes the first cell of the first
    /// tab selected on open.
    /// </summary>
    public bool clearItems;
    
    public void Configure()
    {
        // With no common cats the count is 0 and the index becomes -1, which FillItems treats as
        // out of range and skips; with 4 commons it is 3, the last common cell.
        selectionIndex = GetCatsWithRarity(KittyController.Rarity.Common).Count - 1; // Content that's owned should appear first in the list and index
        clearItems = false;

        Show();
    }

    /// <summary>
    /// Opens the panel with the first cell of the first tab selected instead of the remembered
    /// selectionIndex.
    /// </summary>
    public void ConfigureItems()
    {
        clearItems = true;
        Show();
    }
    
    /// <summary>
    /// The cat is only remembered here; OnShow uses it after the tabs exist to pick the tab of its
    /// rarity and the cell holding the same object.
    /// </summary>
    public void Configure(CustomKittyAttributes focusOnCat)
    {
        focusOnOpen = focusOnCat;
        clearItems = false;

        Show();
    }

    private string PurchaseText(int amount)
    {
        // The TextMeshPro sprite tag puts a coin icon before the amount; the "n0" format adds
        // group separators and no decimals, e.g. 1500 becomes "1,500" under an English culture.
        return string.Format("<sprite name=\"Coin\">{0}", amount.ToString("n0"));
    }

    /// <summary>
    /// Builds the "x/y" progress text. For non-common rarities x is how many of the player's cats
    /// of that rarity exist and y is how many the game defines, e.g. "3/10". For Common both
    /// numbers come from the player's own common cats, x being the placed ones, e.g. 2 placed out
    /// of 5 gives "2/5".
    /// </summary>
    private string PlacedCount(KittyController.Rarity rarity = KittyController.Rarity.Common)
    {
        if (rarity != KittyController.Rarity.Common)
        {
            int allCertainRarityKittiesCount = KittyManager.Instance.GetKittiesWithRarity(rarity).Count;
            int allPlayerCertainRarityKittiesCount = GetCatsWithRarity(rarity).Count;
            return string.Format("{0}/{1}", allPlayerCertainRarityKittiesCount, allCertainRarityKittiesCount);
        }
        else // Common
        {
            int allCertainRarityKittiesCount = GetCatsWithRarity(rarity).Count;

            var kittiesWithCertainRarity = GetCatsWithRarity(rarity);

            int allPlayerCertainRarityKittiesCount = 0;

            foreach (var kitty in kittiesWithCertainRarity)
            {
                if (kitty.placed)
                    allPlayerCertainRarityKittiesCount++;
            }

            return string.Format("{0}/{1}", allPlayerCertainRarityKittiesCount, allCertainRarityKittiesCount);
        }
    }

    #region Items and Tabs

    #region Items

    /// <summary>
    /// Destroy in Unity takes effect at the end of the frame, so the old cell objects stay under
    /// the parent until then, while the list is emptied right away.
    /// </summary>
    private void ClearItems()
    {
        foreach (Transform transform in collectionScrollParent)
        {
            Destroy(transform.gameObject);
        }

        // Empty list
        if (collectionCells != null && collectionCells.Count > 0)
        {
            collectionCells.Clear();
        }
    }

    /// <summary>
    /// Writes the three counters for the given rarity straight from PlayerKitties.
    /// </summary>
    private void GetCounts(KittyController.Rarity rarity)
    {
        homeCount.text = string.Format("{0}", PlayerKitties.Instance.GetHomeCount(rarity));
        collectionCount.text = string.Format("{0}", PlayerKitties.Instance.GetCollectionCount(rarity));
        findableCount.text = string.Format("{0}", PlayerKitties.Instance.GetFindableCount(rarity));
    }

    /// <summary>
    /// Also refreshes the counters, so every fill of the list updates them. For non-common rarities
    /// it returns the player's cats merged with every defined cat of that rarity; Union keeps the
    /// player's entries first and the comparer drops catalog entries for cats already owned. Common
    /// returns only the player's cats.
    /// </summary>
    private List<CustomKittyAttributes> GetCatCollection(KittyController.Rarity rarity)
    {
        GetCounts(rarity);

        List<CustomKittyAttributes> catAttributes = GetCatsWithRarity(rarity);

        if (rarity != KittyController.Rarity.Common) // it's already there
        {
            catAttributes = catAttributes.Union(
                KittyManager.Instance.GetAttributesFromRarity(rarity),
                new CustomKittyAttributesComparer()).ToList();
            return catAttributes;
        }
        else
        {
            return catAttributes;
        }
    }

    /// <summary>
    /// Restores the preview only when the last selected cat was explorable, the map was opened from
    /// OnAction, and this panel is the active one again.
    /// </summary>
    public void BackToCollectionFromExplore()
    {
        if (Explorable && explore)
        {
            if (Singleton<PanelManager>.Instance.GetActivePanel() == this)
            {
                ShowPreviewUI(true);
                explore = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the cell list for one rarity and gives every cell the same selection callback; that
    /// callback is where the profile area, the action label and the button state are worked out.
    /// </summary>
    private void FillItemsWithRarity(KittyController.Rarity rarity)
    {
        // Create blank list
        if (collectionCells == null)
        {
            collectionCells = new List<CollectionCell>();
        }

        ClearItems();

        List<CustomKittyAttributes> attributes = GetCatCollection(rarity);

        // Limited edition cats are ordered by GetDailyRewardCatIndex, highest first; cats that are
        // not found get -1 and end up after all matched ones. List.Sort is not stable, so cats
        // with equal index may appear in any order.
        if (rarity == KittyController.Rarity.LimitedEdition)
        {
            // Sorts from newest to oldest. The higher the index in the array, the newer the cat
            attributes.Sort((x, y) => 
            {
                // We are using index as priority. The higher, the more recent
                int priorityX = GetDailyRewardCatIndex(x.catId);
                int priorityY = GetDailyRewardCatIndex(y.catId);

                int result = 0;

                if (priorityX > priorityY)
                    result = -1;
                else if (priorityY > priorityX)
                    result = 1;

                return result;
            });
        }

        // Increments once per created cell, so each cell's index matches its position in
        // collectionCells.
        int cellIndex = 0;

        foreach (CustomKittyAttributes attribute in attributes)
        {
            CollectionCell cell = Instantiate(collectionCellPrefab, collectionScrollParent);

            if (cell != null)
            {
                cell.Configure(attribute, cellIndex++);
                cell.SetSelectionDelegate((CustomKittyAttributes cka, int idx) =>
                {                    
                    // Everything below is recalculated for every selection, and later checks
                    // overwrite purchase.text set by earlier ones, so the order of these blocks
                    // decides the final label.
                    purchasable = false;
                    explorable = false;

                    this.cka = cka;

                    rewardsBadge.gameObject.SetActive(false);

                    catName.text = cka.Name;
                    if (catImage != null)
                    {
                        catImage.SetSpriteAsTransparent();
                        catImage.SetSprite(ManagedSprite.GetParameterWrapper(cka));
                    }

                    // Owned cat: if it is neither found in a room nor flagged placed, the label
                    // shows half the place cost, e.g. 1000 becomes 500, the same half that
                    // CheckPlacement charges; otherwise it shows the View term.
                    if(PlayerKitties.Instance.IsOwned(cka))
                    {
                        // Determine in which state we are if we own the cat
                        GameObject kitty = HouseController.Instance.FindCatInRooms(cka.catId);
                        purchase.text = (kitty == null && !cka.placed) ? PurchaseText(placeCatCost/2) : Translation.Get( "Panels/Common/Term/View" );

                        if (!action.Interactable)
                        {
                            action.Interactable = true;
                        }
                    }
                    else
                    {
                        purchase.text = PurchaseText(placeCatCost);
                        action.Interactable = true;
                    }

                    // A special cat that is in the collection but not placed is added for free by
                    // AddToHouse, so its label replaces the price with the Add term.
                    if (cka.rarity == KittyController.Rarity.Special && !cka.placed && PlayerKitties.Instance.ContainsKittyId(cka.catId))
                    {
                        purchase.text = Translation.Get( "Panels/Common/Term/Add" );
                    }

                    if (PlayerKitties.Instance.IsExploring(cka))
                    {
                        purchase.text = Translation.Get( "Panels/Common/Term/Find" );
                    }

                    bool containsCatInCollection = PlayerKitties.Instance.ContainsKittyId(cka.catId);

                    // For a cat missing from the collection, the button is disabled for Hero and
                    // LimitedEdition and enabled otherwise. Hero shows View; every other rarity
                    // shows Explore and becomes explorable, which lets OnAction open the map for
                    // it.
                    if (!containsCatInCollection)
                    {
                        action.Interactable = !containsCatInCollection && cka.rarity != KittyController.Rarity.Hero && cka.rarity != KittyController.Rarity.LimitedEdition;

                        if (cka.rarity == KittyController.Rarity.Hero)
                        {
                            purchase.text = Translation.Get( "Panels/Common/Term/View" );
                        }
                        else
                        {
                            purchase.text = Translation.Get( "Panels/Common/Term/Explore" );
                            explorable = true;
                        }
                    }

                    KittyItem kittyItem = KittyManager.Instance.GetKittyItem(cka.catId);
                    // A purchasable catalog entry overrides the Explore or View state: the button
                    // is enabled, the label becomes Purchase, and OnAction will route to
                    // PurchaseKitty.
                    if (!containsCatInCollection && kittyItem != null && kittyItem.Purchasable)
                    {
                        action.Interactable = true;
                        purchase.text = Translation.Get( "Panels/Common/Term/Purchase" );
                        purchasable = true;
                    }

                    // A missing limited edition cat found in the daily rewards shows the day term
                    // with its index, e.g. "Day 14" if the translation of Time/Day is "Day"; with
                    // -1 the earlier label stays.
                    if (!containsCatInCollection && cka.rarity == KittyController.Rarity.LimitedEdition)
                    {
                        int catIndexInRarity = GetDailyRewardCatIndex(cka.catId);
                        if (catIndexInRarity >= 0)
                        {
                            purchase.text = string.Format("{0} {1}", Translation.Get( "Time/Day" ),catIndexInRarity);
                        }
                    }

                    // The rewards badge, hidden at the start of each selection, shows a x2
                    // multiplier for any purchasable catalog cat, owned or not.
                    if (kittyItem != null && kittyItem.Purchasable)
                    {
                        rewardsBadge.gameObject.SetActive(true);
                        rewardsBadge.SetMultiplier(2);
                    }

                    selectionIndex = idx; // Remember for when player returns to panel

                    UpdateProfileUI(cka);
                });
                collectionCells.Add(cell);
            }
        }
    }

    /// <summary>
    /// Checks only the last reward slot (index 6) of the reward arrays for days 0, 7, 14, 21, 28
    /// and 35, returning 7, 14, 21, 28, 35 or 42 for the first match. For example, an identifier
    /// that matches the last reward of the day-14 array returns 21; an identifier that matches none
    /// returns -1.
    /// </summary>
    public int GetDailyRewardCatIndex(string identifier)
    {
        int rewardsPerDay = 7;

        DailyReward[] dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(0);
        if (identifier == dailyRewards[rewardsPerDay - 1].identifier)
            return rewardsPerDay * 1;

        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(7);
        if (identifier == dailyRewards[rewardsPerDay - 1].identifier)
            return rewardsPerDay * 2;

        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(14);
        if (identifier == dailyRewards[rewardsPerDay - 1].identifier)
            return rewardsPerDay * 3;

        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(21);
        if (identifier == dailyRewards[rewardsPerDay - 1].identifier)
            return rewardsPerDay * 4;

        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(28);
        if (identifier == dailyRewards[rewardsPerDay - 1].identifier)
            return rewardsPerDay * 5;

        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(35);
        if (identifier == dailyRewards[rewardsPerDay - 1].identifier)
            return rewardsPerDay * 6;

        return -1;
    }

    /// <summary>
    /// Shows or hides the name, image and action button together.
    /// </summary>
    private void ShowPreviewUI(bool show = true)
    {
        catName.gameObject.SetActive(show);
        catImage.gameObject.SetActive(show);
        action.gameObject.SetActive( show);
    }

    /// <summary>
    /// Both the icon and the text are shown only for a positive multiplier, e.g. 25 gives "+25%".
    /// </summary>
    private void ShowMultiplierUI(KittyItem kittyItem)
    {
        bool showMultiplier = kittyItem.Multiplier > 0;
        multiplierImage.gameObject.SetActive(showMultiplier);
        multiplier.gameObject.SetActive(showMultiplier);
        multiplier.text = showMultiplier ? string.Format("+{0}%", kittyItem.Multiplier) : "0%";
    }

    /// <summary>
    /// Starts by hiding the multiplier and map. The multiplier then returns only for a non-common
    /// cat in the collection that has a catalog item. The map image returns only for a cat missing
    /// from the collection whose rarity is neither Common nor Hero.
    /// </summary>
    private void UpdateProfileUI(CustomKittyAttributes kitty)
    {
        bool containsInCollection = PlayerKitties.Instance.ContainsKittyId(kitty.catId);

        ShowPreviewUI(true); 

        multiplierImage.gameObject.SetActive(false); 
        multiplier.gameObject.SetActive(false);

        mapImage.gameObject.SetActive(false);
        
        if (containsInCollection && kitty.rarity != KittyController.Rarity.Common)
        {
            KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
            if(kittyItem != null)
            {
                ShowMultiplierUI(kittyItem);
            }
        }
        
        if (!containsInCollection)
        {
            mapImage.gameObject.SetActive(kitty.rarity != KittyController.Rarity.Common && kitty.rarity != KittyController.Rarity.Hero);
        }
    }

    /// <summary>
    /// Returns the first location whose reward list holds the same KittyItem instance as the cat's
    /// catalog entry, or null when the cat, its item or a match is missing.
    /// </summary>
    private LocationItem FindLocationForRareCat(CustomKittyAttributes attributes)
    {
        if (attributes == null)
            return null;

        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(attributes.catId);
        if (kittyItem == null)
            return null;

        foreach (LocationItem location in LocationManager.Instance.Locations)
        {
            foreach (CatReward reward in location.LocationKitties)
            {
                if (reward.KittyItem == kittyItem) return location;
            }
        }

        return null;
    }

    /// <summary>
    /// Common returns every player cat of that rarity. Other rarities keep only player cats whose
    /// catId also appears in the rarity list from KittyManager, so the player's entries that the
    /// manager does not define for that rarity are left out.
    /// </summary>
    private List<CustomKittyAttributes> GetCatsWithRarity(KittyController.Rarity rarity = KittyController.Rarity.Common)
    {
        if (rarity == KittyController.Rarity.Common)
        {
            return PlayerKitties.Instance.CatCollection.Where(x => x.rarity == rarity).ToList();
        }
        else
        {
            List<CustomKittyAttributes> certainRarityKitties = new List<CustomKittyAttributes>();

            foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollection)
            {
                if (kitty.rarity != rarity)
                    continue;

                // The rarity list is fetched again for every matching cat in the loop.
                List<CustomKittyAttributes> attributesFromCertainRarity = KittyManager.Instance.GetAttributesFromRarity(rarity);

                if (attributesFromCertainRarity.FirstOrDefault(x => x.catId == kitty.catId) != null)
                {
                    certainRarityKitties.Add(kitty);
                }
            }
            return certainRarityKitties;
        }
    }

    /// <summary>
    /// Fills the list, then selects a cell. The remembered selectionIndex is used when it falls
    /// within 0 to Count-1. When clearSelection is true, cell 0 is selected after that, so it wins.
    /// With no cells the preview stays hidden.
    /// </summary>
    private void FillItems(KittyController.Rarity rarity = KittyController.Rarity.Common, bool clearSelection = false)
    {
        FillItemsWithRarity(rarity);
        ShowPreviewUI(collectionCells.Count > 0);

        // For cases where we need to select a cat that's not the first on the list (Post purchase screen)
        if (selectionIndex >= 0 && selectionIndex <= collectionCells.Count - 1)
        {
            collectionCells[selectionIndex].OnSelection();
        }

        if (clearSelection && collectionCells.Count > 0)
        {
            // Restart from the first cell. 
            collectionCells[0].OnSelection();
        }

        placedAmount.text = PlacedCount(rarity);

        //Reset scrollrect
        ScrollRect scrollRect = collectionScrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1;
    }
    #endregion 

    #region Tabs

    /// <summary>
    /// Same deferred destruction as ClearItems: tab objects vanish at the end of the frame, while
    /// the list is emptied now.
    /// </summary>
    private void ClearTabs()
    {
        foreach (Transform transform in collectionTabParent)
        {
            Destroy(transform.gameObject);
        }

        // Empty list
        if (collectionTabButtons != null && collectionTabButtons.Count > 0)
        {
            collectionTabButtons.Clear();
        }
    }

    /// <summary>
    /// Creates one tab per Rarity enum value in declaration order, then selects the first one,
    /// passing clearItems as clearSelection.
    /// </summary>
    private void FillTabs()
    {
        // Create blank list
        if (collectionTabButtons == null)
        {
            collectionTabButtons = new List<CollectionTabButton>();
        }

        foreach (KittyController.Rarity rarity in System.Enum.GetValues(typeof(KittyController.Rarity)))
        {
            CollectionTabButton tab = Instantiate(collectionTabPrefab, collectionTabParent);

            if (tab != null)
            {
                tab.ConfigureTab(rarity);
                collectionTabButtons.Add(tab);
            }
        }

        if (collectionTabButtons.Count > 0)
        {
            // Assign button callback for popups
            TabButtonSelected(collectionTabButtons[0], clearItems);
        }
    }

    #endregion
    #endregion

    #region Misc

    /// <summary>
    /// Opens the rename panel for the selected cat and updates the shown name when a new one is
    /// confirmed.
    /// </summary>
    public void OnInfoSelected()
    {
        NamePanel panel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        if (panel != null)
        {
            panel.Configure(cka);
            panel.SetConfirmDelegate((string name) =>
            {
                catName.text = name;
            });
        }
    }

    /// <summary>
    /// Every caller supplies the callback that runs once a room has been chosen.
    /// </summary>
    private void SelectRoom(CustomKittyAttributes kitty, RoomSelectorPanel.OnConfirmDelegate confirmDelegate)
    {
        RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (panel != null)
        {
            panel.Configure();
            panel.ConfigureWithCollection(kitty);
            panel.SetConfirmDelegate(confirmDelegate);
        }
    }

    /// <summary>
    /// The callback spends the full place cost before checking for space, unless the cat is
    /// Special, which is free. If the room is full, a refund of the same amount is added through
    /// the message callback. When the spend fails, nothing happens.
    /// </summary>
    private void AddToHouse()
    {
        MasterCamera.Instance.ReturnToPan();

        SelectRoom(cka, delegate (RoomManager room)
        {
            bool canSpend = false;

            if (cka.rarity == KittyController.Rarity.Special)
            {
                canSpend = true;
            }
            else
            {
                canSpend = PlayerCurrency.Instance.SpendCoins(placeCatCost, PlayerCurrency.SpendTypes.PlaceCat);
            }

            if (canSpend)
            {
                if (room.HasAvailableRoom)
                {
                    // Owned and placed are set and saved before the cat object is created in the
                    // room.
                    cka.owned = true;  
                    cka.placed = true;
                    PlayerKitties.Instance.SaveCats(false);

                    Singleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

                    // Common cats are offered a name right after being added.
                    if (cka.rarity == KittyController.Rarity.Common)
                    {
                        NamePanel panel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
                        if (panel != null)
                            panel.Configure(cka);
                    }

                    if (cka.rarity != KittyController.Rarity.Common)
                    {
                        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(cka.catId);
                        if (kittyItem != null)
                            kittyItem.AddKittyRig(room);
                    }
                    else
                    {
                        GameObject kitty = HouseController.Instance.AddKitty(cka, room);
                        if (kitty != null)
                        {
                            // The coroutine is started on MasterCamera, so it belongs to that
                            // object rather than to this panel, which hides a few lines later.
                            MasterCamera.Instance.StartCoroutine(SetCamNode(kitty));
                        }
                    }
                    StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddCollectionCatToHouse);
                    Hide();
                }
                else
                {
                    MessagePanel messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
                    messagePanel.SetMessageDelegate(() => 
                    {
                        if (cka.rarity != KittyController.Rarity.Special)
                            PlayerCurrency.Instance.AddCoins(placeCatCost, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
                    });
                }
            }
        });
    }

    /// <summary>
    /// A cat that already exists in a room moves the camera to it. Otherwise it is re-added through
    /// the room selector at half the place cost; Special cats are free, and a full room refunds the
    /// half through the message callback.
    /// </summary>
    private void CheckPlacement()
    {
        GameObject kitty = HouseController.Instance.FindCatInRooms(cka.catId);
        if (kitty != null)
        {
            // Should place mode
            MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>(), false);
            Hide();
        }
        else
        {
            // Add cat to house again
            MasterCamera.Instance.ReturnToPan();

            SelectRoom(cka, delegate (RoomManager room)
            {
                bool canSpend = false;

                if (cka.rarity == KittyController.Rarity.Special)
                {
                    canSpend = true;
                }
                else
                {
                    // Integer division: an odd cost rounds down, e.g. 1001 becomes 500.
                    canSpend = PlayerCurrency.Instance.SpendCoins(placeCatCost / 2, PlayerCurrency.SpendTypes.PlaceCat);
                }

                if (canSpend)
                {
                    if (room.HasAvailableRoom)
                    {
                        cka.placed = true;
                        PlayerKitties.Instance.SaveCats(false);

                        Singleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

                        if (cka.rarity != KittyController.Rarity.Common)
                        {
                            KittyItem kittyItem = KittyManager.Instance.GetKittyItem(cka.catId);
                            if (kittyItem != null)
                                kittyItem.AddKittyRig(room);
                        }
                        else
                        {
                            if (cka.rarity == KittyController.Rarity.Common)
                            {
                                NamePanel panel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
                                if (panel != null)
                                    panel.Configure(cka);
                            }

                            GameObject kitty = HouseController.Instance.AddKitty(cka, room);
                            if (kitty != null)
                            {
                                MasterCamera.Instance.StartCoroutine(SetCamNode(kitty));
                            }
                        }
                        MKLog.Log("Added existing cat to house");

                        // Both analytics values are differences between the current session totals
                        // and the values stored on the cat when it was created.
                        int ageInDays = MKAnalytics.SessionManager.DaysPlayed - cka.playerAgeOnCreation;
                        int sessionCount = MKAnalytics.SessionManager.SessionCount - cka.playerSessionCountOnCreation;
                        Dictionary<string, object> properties = new Dictionary<string, object>
                        {
                            {"cat_age_days", ageInDays},
                            {"cat_age_sessions", sessionCount}
                        };

                        MKAnalytics.ReportKittyEvent("added_cat_to_room", properties);
                        Hide();
                    }
                    else
                    {
                        MessagePanel messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
                        messagePanel.SetMessageDelegate(() => 
                        {
                            if (cka.rarity != KittyController.Rarity.Special)
                                PlayerCurrency.Instance.AddCoins(placeCatCost / 2, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
                        });
                    }
                }
            });
        }
    }

    /// <summary>
    /// Purchase completion callback: plays the coin sound, closes this panel and expires the
    /// special deal banner on the HUD.
    /// </summary>
    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
        Hide();
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().SpecialDealBanner.OfferExpired();
    }
    /// <summary>
    /// Finds the catalog item by the cat's display name and stops if it is missing or not
    /// purchasable. Only two specific names start a store purchase. For each, a pack product is
    /// chosen while an offer date is set and that offer has not yet been shown; otherwise the cat's
    /// own product is chosen. Any other name does nothing.
    /// </summary>
    private void PurchaseKitty(CustomKittyAttributes kitty)
    {
        KittyItem kittyItem = KittyManager.Instance.GetKittyItemWithName(kitty.GeneratedOrUserDefinedName);
        if (kittyItem == null)
        {
            return;
        }

        if (!kittyItem.Purchasable)
        {
            return;
        }

        if (kitty.GeneratedOrUserDefinedName.Equals("Tipple"))
        {
            if(DataController.Instance.SpecialCatTippleOfferTargetDate.Value > System.DateTime.MinValue && !DataController.Instance.HasShownSpecialCatTippleOffer.Value)
                MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack2.friendlyID, PlayCoinSound);
            else
                MKIAPManager.PurchaseItem(PurchaseManager.Instance.catTipple.friendlyID, PlayCoinSound);
        }

        if (kitty.GeneratedOrUserDefinedName.Equals("Kola"))
        {
            if (DataController.Instance.SpecialCatKolaOfferTargetDate.Value > System.DateTime.MinValue && !DataController.Instance.HasShownSpecialCatKolaOffer.Value)
                MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack3.friendlyID, PlayCoinSound);
            else
                MKIAPManager.PurchaseItem(PurchaseManager.Instance.catKola.friendlyID, PlayCoinSound);
        }
    }

    /// <summary>
    /// Any tutorial hand is removed first. The branches are then checked in order: a purchase for a
    /// purchasable cat missing from the collection; the map at the cat's own location while it is
    /// exploring; the map at its reward location for other missing cats except Hero and
    /// LimitedEdition; and placement or camera focus for cats in the collection.
    /// </summary>
    public void OnAction()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }

        bool containsCatInCollection = PlayerKitties.Instance.ContainsKittyId(cka.catId);

        if (!containsCatInCollection && Purchasable)
        {
            PurchaseKitty(cka);
        }
        else if (PlayerKitties.Instance.IsExploring(cka))
        {
            // Find location in map
            MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();

            if (mapPanel != null)
            {
                mapPanel.ShowWithLocation(cka.locationObject);
            }
        }
        else if (!containsCatInCollection)
        {
            // A missing card. If a rare cat, show the location where the cat is available
            if (cka.rarity != KittyController.Rarity.Hero && cka.rarity != KittyController.Rarity.LimitedEdition)
            {
                MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();

                if (mapPanel != null)
                {
                    mapPanel.ShowWithLocation(FindLocationForRareCat(cka));
                    explore = true;
                }
                else
                {
                    explore = false;
                }
            }
        }
        else
        {
            // Here IsOwned decides between the first placement and CheckPlacement.
            bool placed = PlayerKitties.Instance.IsOwned(cka);

            if (!placed)
            {
                // A special cat not yet placed goes straight to AddToHouse, before the coin check,
                // since that path charges nothing.
                if (cka.rarity == KittyController.Rarity.Special && !cka.placed && PlayerKitties.Instance.ContainsKittyId(cka.catId))
                {
                    AddToHouse();
                    return;
                }

                // This only checks the balance; the coins are taken inside the AddToHouse room
                // callback.
                bool canSpend = PlayerCurrency.Instance.CanSpendCoins(placeCatCost);

                if (!canSpend)
                {
                    Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, placeCatCost);
                }
                else
                {
                    AddToHouse();
                }
            }
            // Edit mode flow
            else
            {
                CheckPlacement();
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame before entering the cat camera on the newly added cat; a
    /// null object ends the coroutine at once.
    /// </summary>
    public IEnumerator SetCamNode(GameObject newKitty)
    {
        if (newKitty == null)
        {
            yield break;
        }

        // Wait just a frame then zoom right into newly made cat.
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>());
    }

    #endregion

    #region Events

    /// <summary>
    /// Tabs marked coming soon ignore the click. Otherwise all tabs are deselected before the new
    /// one is selected, and the cell list is rebuilt for its rarity.
    /// </summary>
    public void TabButtonSelected(CollectionTabButton button, bool clearSelection = false)
    {
        if (button.IsComingSoon)
            return;

        foreach (CollectionTabButton tabButton in collectionTabButtons)
        {
            tabButton.Deselect();
        }

        selectedTabButton = button;
        button.Select();

        FillItems(button.Rarity, clearSelection);
    }
    #endregion

    #region Defaults

    // Panel coming into view
    protected override void OnShow()
    {
        base.OnShow();

        // Must run before FillTabs, since filling the tabs selects a cell and the selection
        // callback uses this cost.
        placeCatCost = Utils.Currency.AddCatToHouseCost();

        FillTabs();

        //Reset scrollrect
        ScrollRect scrollRect = collectionScrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1;


        // The tutorial open callback runs once, after tabs and cells exist, and is then cleared.
        if (openedDelegate != null)
        {
            openedDelegate();
            openedDelegate = null;
        }

        // In the tutorial all tabs are disabled and any focusOnOpen cat is ignored. Otherwise the
        // tab matching the cat's rarity is opened, and the cell whose Attributes equal the stored
        // object is selected.
        if (shouldLockTabs)
        {
            foreach (CollectionTabButton tab in collectionTabButtons)
            {
                tab.Interactable = false;
            }
        }
        else
        {
            if (focusOnOpen != null)
            {
                for (int i = 0; i < collectionTabButtons.Count; i++)
                {
                    if (collectionTabButtons[i].Rarity == focusOnOpen.rarity)
                    {
                        TabButtonSelected(collectionTabButtons[i], false);

                        for (int cellIndex = 0; cellIndex < collectionCells.Count; cellIndex++)
                        {
                            if (collectionCells[cellIndex].Attributes == focusOnOpen)
                            {
                                collectionCells[cellIndex].OnSelection();
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    // Panel about to move out of view
    protected override void OnHide()
    {
        // Tabs and cells are rebuilt on each show, so they are torn down here. The focus cat is
        // cleared so that a later plain open does not jump to it.
        ClearItems();
        ClearTabs();
        ClearCatImageSprite();

        focusOnOpen = null;

        base.OnHide();
    }

    public override void OnBackPressed()
    {
        // Simulate close button
        CloseButtonPressed();
    }

    /// <summary>
    /// Blanks the profile image so the last cat is not shown when the panel opens again.
    /// </summary>
    private void ClearCatImageSprite()
    {
        if (catImage != null)
        {
            catImage.SetSpriteAsTransparent();
        }
    }

    #endregion

    #region Close Button

    public delegate void CollectionPanelOpenedDelegate();
    /// <summary>
    /// Cat to select on the next OnShow; set by Configure(CustomKittyAttributes) and cleared in
    /// OnHide.
    /// </summary>
    private CustomKittyAttributes focusOnOpen = null;

    /// <summary>
    /// Set by ConfigureForFTUStageOne and cleared by ReturnToNormal; while true, OnShow disables
    /// every tab.
    /// </summary>
    bool shouldLockTabs = false;
    bool shouldLockAction = false;

    /// <summary>
    /// Tap hand created by ConfigureForFTUStageTwo; OnAction removes it on the first press.
    /// </summary>
    TutorialHand tutorialHand;
    CollectionPanelOpenedDelegate openedDelegate = null;
    bool ignoreRestoreOnClose = false; // Just a flag to know if the close should be restored to the MyStuff or not

    /// <summary>
    /// Hides the panel, then shows MyStuffPanel unless IgnoreRestoreOnClose was called before.
    /// </summary>
    public void CloseButtonPressed()
    {
        HideThenDo(RestoreMyStuffPanel);
    }

    private void RestoreMyStuffPanel()
    {
        if (!ignoreRestoreOnClose)
        {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(MyStuffPanel));
        }

        // The flag is one-shot: it is reset on every close, so each close that should skip
        // MyStuffPanel needs its own call.
        ignoreRestoreOnClose = false; // Flag is reset
    }

    public void IgnoreRestoreOnClose()
    {
        ignoreRestoreOnClose = true;
    }

    #endregion

    #region Tutorial

    // When no cats are owned we lock some interaction until cat is placed
    public void ConfigureForFTUStageOne(CollectionPanelOpenedDelegate openedDelegate = null)
    {
        // Must be called before the panel is shown for the tab lock and the open callback to
        // apply, since OnShow reads them.
        shouldLockTabs = true;
        shouldLockAction = true;

        this.openedDelegate = openedDelegate;

        action.Interactable = false;
        closeButton.Interactable = false;
    }

    public void ConfigureForFTUStageTwo()
    {
        closeButton.Interactable = false;
        action.Interactable = true;
        action.Pulsing = true;
        
        // The hand points at the action button; 0.3f and 1.5f are passed to the tap hand and its
        // loop delay as given.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(action.transform as RectTransform, 0.3f);
        tutorialHand.LoopDelay = 1.5f;
        
        RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        // Both follow-up panels are locked against closing so the player finishes placing and
        // naming the cat; ReturnToNormal unlocks them.
        panel.LockClose(true);
        
        NamePanel namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        namePanel.LockClose(true);
    }

    // When we have cats, we don't want to interfere
    public void ConfigureForFullHouse(CollectionPanelOpenedDelegate openedDelegate = null)
    {
        // Only stores the open callback; no buttons are locked.
        this.openedDelegate = openedDelegate;
    }

    /// <summary>
    /// Undoes both tutorial stages: clears the lock flags and the open callback, enables the close
    /// button, stops the pulse and unlocks the two follow-up panels. The action button's
    /// Interactable state is left to the next selection.
    /// </summary>
    public void ReturnToNormal()
    {
        shouldLockTabs = false;
        shouldLockAction = false;

        closeButton.Interactable = true;
        action.Pulsing = false;

        if (openedDelegate != null)
        {
            openedDelegate = null;
        }

        RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        panel.LockClose(false);
        
        NamePanel nPanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        nPanel.LockClose(false);
    }
    #endregion
}
