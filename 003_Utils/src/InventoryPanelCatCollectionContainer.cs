/*
 * Supplies the inventory panel's cat-collection category. It builds rarity tabs, fills a paged
 * scroll view with kitty cells, and picks the main button's label and action for the selected
 * kitty. SubCategorySelected resets pagination, maps the tab to a rarity and sets the item count.
 * GetCells then rebuilds the cells for the current page and wires each cell's selection callback,
 * which stores selectedKitty and reconfigures the panel's preview cell. GetMainButtonTitle and
 * MainButtonPressed both branch on that stored kitty and on the panel's CollectionType, where
 * AssignCard mode adds an all-cats tab and hides the main button. A repeating coroutine hosted on
 * HouseController asks each cell to check its sprite.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;



/// <summary>
/// Container for dealing with the Inventory Panel's cat collection UI
/// </summary>
[CreateAssetMenu(fileName = "New Cat Collection Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/CatCollectionContainer")]
public class InventoryPanelCatCollectionContainer : InventoryShopPanelCategoryContainer
{ 
    /// <summary>
    /// TranslateTerm appends each member's name to a localization path, so renaming a member
    /// changes the key it looks up. Daily is the exception and maps to a fixed key.
    /// </summary>
    private enum TranslationType { View, Explore, Purchase, Add, Find, Daily };

    /// <summary>
    /// Tab index as clicked, stored before the AssignCard shift, so GetCells can tell the all-cats
    /// tab (0) apart in AssignCard mode.
    /// </summary>
    private int tabIndex;
    private int index;

    /// <summary>
    /// Handle of the polling loop. The loop is started and stopped on HouseController's instance,
    /// because Unity stops a coroutine only through the MonoBehaviour that started it.
    /// </summary>
    private Coroutine onScreenRoutine;

    public KittyController.Rarity SelectedRarity
    {
        get
        {
            return selectedRarity;
        }
    }
    /// <summary>
    /// Set from the tab index in SubCategorySelected; GetCells reads it to choose which rarity's
    /// collection to list.
    /// </summary>
    private KittyController.Rarity selectedRarity;

    /// <summary>
    /// The selected kitty's attributes.
    /// </summary>
    //Upon Clicking on the cell
    private CustomKittyAttributes selectedKitty;

    private TranslationType translationType;

    /// <summary>
    /// Drops any selection whenever Unity enables this object, so a stale kitty cannot drive the
    /// main button.
    /// </summary>
    void OnEnable()
    {
        selectedKitty = null;
    }

    /// <summary>
    /// Polls every 0.1 s of real time, unaffected by Time.timeScale. The loop never ends by itself,
    /// so it runs until CleanupCatImageCheck or a new StartCatImageCheck stops it.
    /// </summary>
    IEnumerator OnScreenCheckIE()
    {
        MKLog.Log("STARTING ON SCREEN CHECK", "green");
        yield return new WaitForSecondsRealtime(0.1f);
        while (true)
        {
            if (cells != null && cells.Count > 0)
            {
                foreach (InventoryCatCollectionCell cell in cells)
                {
                    if (cell != null)
                    {
                        cell.CheckSprite();
                    }
                }
            }
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }

    public override void CategorySelected()
    {
        // The main button is usable only once a kitty has been selected. Switching into this
        // category also stops the sprite polling loop.
        InventoryCatCollectionPanel.PanelPreviewCell.MainButton.Interactable = selectedKitty != null;
        CleanupCatImageCheck();
    }

    public void StartCatImageCheck()
    {
        // Any earlier loop is stopped before a new one starts, so at most one polling coroutine
        // per container runs at a time.
        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
        }
        onScreenRoutine = HouseController.Instance.StartCoroutine(OnScreenCheckIE());
    }

    public void CleanupCatImageCheck()
    {
        MKLog.Log("STOPPING ON SCREEN CHECK", "green");
        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
        }
    }

    /// <summary>
    /// Looked up through PanelManager on every access rather than cached.
    /// </summary>
    private InventoryCatCollectionPanel InventoryCatCollectionPanel
    {
        get
        {
            return Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        }
    }

    /// <summary>
    /// Leaves the list untouched when the player owns the cat. Otherwise it removes the attributes
    /// instance that KittyManager returns for the id. The list passed in is modified in place and
    /// also returned.
    /// </summary>
    private List<CustomKittyAttributes> RemoveUnownedCat(List<CustomKittyAttributes> kitties, string identifier)
    {
        if( PlayerKitties.Instance.ContainsKittyId(identifier) == true)
        {
            return kitties;
        }

        bool removed = kitties.Remove(KittyManager.Instance.GetKittyAttributesWithId(identifier));
        if (removed == true)
        {
            Debug.LogErrorFormat("RemoveUnownedCat: SUCCESS");
        }

        return kitties;
    }

    /// <summary>
    /// Called to create the cells for the scroll view from the filtered list specified by the currently selected tab. Also refreshes the preview cell and panel icons.
    /// </summary>
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        // In AssignCard mode nothing can be listed until a kitty card has been chosen, so an empty
        // list is returned.
        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            if (InventoryCatCollectionPanel.SelectedKittyCard.HasValue == false)
            {
                return new List<InventoryShopPanelCell>();
            }
        }

        cells = new List<InventoryShopPanelCell>();




        // The base list is the selected rarity's collection. AssignCard's all-cats tab (tabIndex
        // 0) replaces it with the whole collection before the card filter runs.
        List<CustomKittyAttributes> collection = PlayerKitties.Instance.GetCollectionWithRarity(selectedRarity, true);

        if (tabIndex == 0 && InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            collection = PlayerKitties.Instance.CatCollection;
        }

        int i = 0;

        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            collection = Singleton<KittyCardManager>.Instance.FilteredList(InventoryCatCollectionPanel.SelectedKittyCard.Value, collection);
        }

        // In the first-time flow in AssignCard mode, the list becomes just PlayerKitties' Jude
        // entry, which overrides the card filter.
        if ( InventoryCatCollectionPanel.FtuMode && InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            List<CustomKittyAttributes> ftuList = new List<CustomKittyAttributes>();
            ftuList.Add(PlayerKitties.Instance.Jude);
            collection = ftuList;
        }

        DateTime now = Utils.Date.GetServerTime();
        // Cats not yet available at server time stay listed only if they are already owned.
        collection = collection.Where(x => CustomKittyAttributes.IsAvailableAt(x, now) || x.owned).ToList();

        if (KittyManager.Instance.HideStCatrick == true)
        {
            collection = RemoveUnownedCat(collection, PlayerKitties.Instance.StCatrickIdentifier);
        }

        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.Collection)
        {
            // In Collection mode, same-rarity cats away on visiting quests are added after the
            // filters. They land at the end of the list and bypass the availability and St Catrick
            // filters.
            List<CustomKittyAttributes> visitingCats = new List<CustomKittyAttributes>();
            foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.KittiesOnVisitingQuests)
            {
                if (kitty.rarity == selectedRarity)
                {
                    visitingCats.Add(kitty);
                }
            }
            collection.AddRange(visitingCats);
        }


        ScrollViewPagination scrollViewPagination = this.InventoryCatCollectionPanel.ScrollViewPagination;

        int startIndex = scrollViewPagination.PanelCatStart;
        // Only list positions in [startIndex, endIndex) become cells. Example: after
        // SubCategorySelected with 20 cells per page and 35 cats, start is 0 and end is min(20,
        // 35) = 20. Positions 0–19 are built, and i keeps counting the skipped ones.
        int endIndex = Mathf.Min(scrollViewPagination.PanelCatCount, collection.Count);

        foreach (CustomKittyAttributes kitty in collection)
        {
            if (i < startIndex || i >= endIndex)
            {
                i++;
                continue;
            }
            // Event cats the player does not own are hidden while an event runs. This skip still
            // advances i, so every cat keeps its position in the full list.
            if ((kitty.isSpecialEventCat && SpecialEventManager.CurrentSpecialEvent != null) && !PlayerKitties.Instance.ContainsKittyId(kitty.catId))
            {
                i++;
                continue;
            }
            // Each visible cat gets a new instance of cellPrefab under cellParent. The cell is
            // added to cells before its null check, so cells keeps creation order.
            GameObject go = GameObject.Instantiate(cellPrefab, cellParent);
            InventoryShopPanelCell cell = go.GetComponent<InventoryShopPanelCell>();

            cells.Add(cell);

            // Configure the cell
            if (cell != null)
            {
                ((InventoryCatCollectionCell)cell).Configure(kitty, i, (int index) =>
                {
                    // Called when a cell is selected

                    foreach (InventoryShopPanelCell c in cells)
                    {
                        c.Select(false);
                    }

                    selectedKitty = kitty;

                    // When NoRefreshCells is set, the panel and preview are left as they are for
                    // this one selection. The flag is cleared at the end of the callback, so it
                    // affects only a single selection.
                    if(NoRefreshCells == false)
                    {
                        InventoryCatCollectionPanel.FillItems(kitty);

                        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);

                        bool purchasable = kittyItem != null && kittyItem.Purchasable == true;
                        // This flag is also true for purchasable cats and for cats on visiting
                        // quests. It is passed as the last argument of the preview configuration.
                        bool owned = PlayerKitties.Instance.ContainsKittyId(kitty.catId) || purchasable || PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty);

                        InventoryCatCollectionPanel.ConfigurePreviewCell(ManagedSprite.GetParameterWrapper(kitty), kitty.Name, GetMainButtonTitle(), string.Empty, string.Empty, owned);
                        InventoryCatCollectionPanel.PanelPreviewCell.MainButton.Interactable = selectedKitty != null;

                        InventoryCatCollectionPreviewCell eventPreviewCell = (InventoryCatCollectionPreviewCell)InventoryCatCollectionPanel.PanelPreviewCell;
                        if (eventPreviewCell != null)
                        {
                            // The preview's XP badge and bonus view are shown only in Collection
                            // mode.
                            eventPreviewCell.ConfigurePreviewCellForCatCollection(selectedKitty, InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.Collection);
                        }

                        // Perform visual updates to reflect different selection
                        cell.Select(true);
                        // The main button is hidden while the kitty is on a visiting quest.
                        // AssignCard mode then hides it regardless.
                        this.InventoryCatCollectionPanel.MainButton.gameObject.SetActive(!PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty));
                    }

                    if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
                    {
                        this.InventoryCatCollectionPanel.MainButton.gameObject.SetActive(false);
                    }

                    NoRefreshCells = false;
                });
            }
            i++;
        }

        // With no cells, the empty message shows and the preview is cleared; otherwise the first
        // cell of the page is selected.
        this.InventoryCatCollectionPanel.EmptyMessage.gameObject.SetActive(cells.Count == 0);

        if (cells.Count == 0)
        {
            var di = (InventoryCatCollectionPreviewCell)this.InventoryCatCollectionPanel.PanelPreviewCell;
            if (di != null)
            {
                di.ClearPreviewCell();
            }
        }

        // Select the first cell
        if (cells.Count > 0)
        {
            cells[0].OnCellSelected();
        }

        return cells;
    }

    /// <summary>
    /// Translates the string referring to a type of kitty in the localization file. The term needed depends on the rarity of the selected kitty.
    /// </summary>
    /// <returns></returns>
    private string TranslateTerm(TranslationType type, string term = "Panels/Common/Term/")
    {
       

        if (type == TranslationType.Daily)
        {
            return Translation.Get("Time/Day");
        }

        // Builds the key as term plus the enum name. For example, Purchase with the default prefix
        // looks up "Panels/Common/Term/Purchase".
        return Translation.Get(term + Enum.GetName(typeof(TranslationType), type));
    }

    /// <summary>
    /// Creats a properly formated purchase text with a given cost.
    /// </summary>
    /// <param name="cost"></param>
    /// <returns></returns>
    private string PurchaseText(int cost)
    {
        // Puts a TextMeshPro sprite tag for the coin icon before the cost. "n0" adds group
        // separators and drops decimals, so 12500 shows as 12,500 under a culture that groups with
        // commas.
        return "<sprite name=\"Coin\">" + cost.ToString("n0");
    }

    /// <summary>
    /// Gets the title for the main button. This is deterministic and shouldn't change.
    /// </summary>
    /// <returns></returns>
    public override string GetMainButtonTitle()
    {
        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            // AssignCard mode has no main action, so the label is empty.
            return string.Empty;
        }
        //If no selected Kitty
        if (selectedKitty == null)
        {
            return TranslateTerm(TranslationType.View);
        }

        // Owned branch: exploring kitties get Find. Otherwise the label depends on whether the cat
        // is found in a room, on its rarity and on whether it is placed.
        if (IsKittyInCollection)
        {
            if (PlayerKitties.Instance.IsExploring(selectedKitty))
            {
                return TranslateTerm(TranslationType.Find);
            }

            GameObject kittyGo = HouseController.Instance.FindCatInRooms(selectedKitty.catId);
            if (kittyGo == null && selectedKitty.rarity != KittyController.Rarity.Special)
            {
                if (selectedKitty.placed == false)
                {
                    // An unplaced non-Special cat that is in no room shows half the add-to-house
                    // cost. With a cost of 1000 the label is the coin sprite followed by 500;
                    // integer division makes 1001 give 500 too.
                    return PurchaseText(Utils.Currency.AddCatToHouseCost() / 2);
                }
                else
                {
                    return TranslateTerm(TranslationType.View);
                }
            }

            if(kittyGo == null && selectedKitty.rarity == KittyController.Rarity.Special && selectedKitty.placed == true)
            {
                return TranslateTerm(TranslationType.View);
            }
            // Unplaced Special cats are labelled Add. An owned cat found in a room that matches
            // none of these cases falls through to View at the end.
            if (selectedKitty.rarity == KittyController.Rarity.Special && selectedKitty.placed == false)
            {
                return TranslateTerm(TranslationType.Add);
            }

        }
        else
        {
            // Unowned branch, checked in this order: purchasable item, limited-edition daily
            // reward, Hero, non-Common event cat, any other non-Common, and finally Common, which
            // shows the full add-to-house coin cost.
            if (GetKittyItem != null && GetKittyItem.Purchasable == true)
            {
                return TranslateTerm(TranslationType.Purchase);
            }

            if(selectedKitty.rarity  == KittyController.Rarity.LimitedEdition)
            {
                // A non-negative index yields the translated day term, a space and the number;
                // index 3 gives the day term followed by " 3".
                int dailyCatIndex =  InventoryCatCollectionPanel.GetDailyRewardCatIndex(selectedKitty.catId, 1);
                if(dailyCatIndex >= 0)
                {
                    string day = TranslateTerm(TranslationType.Daily);
                    return day + " " + dailyCatIndex;
                }
            }

            if (selectedKitty.rarity == KittyController.Rarity.Hero)
            {
                return TranslateTerm(TranslationType.View);
            }

            if(selectedKitty.rarity != KittyController.Rarity.Common && selectedKitty.isSpecialEventCat == true)
            {
                return TranslateTerm(TranslationType.View);
            }

            //If it's the wrong kitty type, then say explore
            if (selectedKitty.rarity != KittyController.Rarity.Common)
            {
                return TranslateTerm(TranslationType.Explore);
            }

            return PurchaseText(Utils.Currency.AddCatToHouseCost());
        }

        return TranslateTerm(TranslationType.View);
    }

    /// <summary>
    /// Secondary button has no function in the cat collection. Just returns string.Empty;
    /// </summary>
    /// <returns></returns>
    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }
            

    /// <summary>
    /// Generates subcategory buttons corresponding to each possible rarity.
    /// </summary>
    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        List<InventoryShopPanelSubCategoryButton> subCategoryButtons = new List<InventoryShopPanelSubCategoryButton>();

        var subCategoryButtonPrefab = this.InventoryCatCollectionPanel.SubCategoryButtonPrefab;

        GameObject go;
        InventoryShopPanelSubCategoryButton subCategoryButton;

        // AssignCard mode adds an all-cats button first. That is why SubCategorySelected treats
        // tab 0 as all cats and shifts the later tabs down by one.
        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            go = GameObject.Instantiate(subCategoryButtonPrefab, buttonParent);
            subCategoryButton = go.GetComponent<InventoryShopPanelSubCategoryButton>();
            subCategoryButtons.Add(subCategoryButton);
            if (subCategoryButton != null)
            {
                subCategoryButton.Configure("AllCats", "RarityBadges/Icon_", false);
            }
        }

        // One button per Rarity value, in the same enum order SubCategorySelected indexes into.
        // KittyAdventures is left out while that feature is disabled.
        foreach (KittyController.Rarity sk in Enum.GetValues(typeof(KittyController.Rarity)))
        {
            // skip the kitty adventures for the moment
            if (sk == KittyController.Rarity.KittyAdventures && KittyAdventuresManager.IsKittyAdventuresDisabled)
                continue;
            go = GameObject.Instantiate(subCategoryButtonPrefab, buttonParent);
            subCategoryButton = go.GetComponent<InventoryShopPanelSubCategoryButton>();
            subCategoryButtons.Add(subCategoryButton);

            // Configure the subcategory button
            if (subCategoryButton != null)
            {
                subCategoryButton.Configure(KittyController.GetNameOfRarityEnumValue(sk), KittyController.GetRarityBadgeImageResourcePathPrefix, true);
            }
        }

        // In the first-time flow with AssignCard, every tab is locked, which keeps the list on the
        // single entry GetCells forces.
        if (InventoryCatCollectionPanel.FtuMode && InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            foreach (var tab in subCategoryButtons)
            {
                if (tab != null)
                    tab.Interactable = false;
            }
        }

        return subCategoryButtons;
    }

    private bool IsKittyInCollection
    {
        // Checks ownership by id through PlayerKitties. No kitty or an empty id counts as not
        // owned.
        get
        {
            // Return that we don't own a kitty if our attributes are null or the id is empty
            if (selectedKitty == null || string.IsNullOrEmpty(selectedKitty.catId))
            {
                return false;
            }

            bool value = PlayerKitties.Instance.ContainsKittyId(selectedKitty.catId);
            return value;
        }
    }

    private KittyItem GetKittyItem
    {
        // Reads selectedKitty without a null check, so callers must first confirm that a kitty is
        // selected.
        get
        {
            return KittyManager.Instance.GetKittyItem(selectedKitty.catId);
        }
    }

    /// <summary>
    /// Every rarity except Hero and LimitedEdition counts as found by exploring the map.
    /// </summary>
    private bool IsExplorableCat(KittyController.Rarity rarity)
    {
        return rarity != KittyController.Rarity.Hero && rarity != KittyController.Rarity.LimitedEdition;
    }

    public override void MainButtonPressed()
    {
        // AssignCard mode has no main action.
        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            return;
        }

        if (selectedKitty == null)
            return;

        // An unowned non-Common cat with a purchasable item is bought outright, before any map or
        // placement logic runs.
        if (selectedKitty.rarity != KittyController.Rarity.Common && IsKittyInCollection == false && GetKittyItem != null && GetKittyItem.Purchasable == true)
        {
            InventoryCatCollectionPanel.PurchaseKitty(selectedKitty);
            return;
        }



        // A kitty that is exploring opens the map at its own location object.
        if (PlayerKitties.Instance.IsExploring(selectedKitty))
        {
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().ShowWithLocation(selectedKitty.locationObject);
            return;
        }

        if (IsKittyInCollection == false)
        {

            // Unowned explorable cats open the map at the location the panel finds for them. Event
            // cats do nothing while an event runs.
            if (IsExplorableCat(selectedKitty.rarity))
            {

                if (SpecialEventManager.CurrentSpecialEvent != null)
                {
                    if (selectedKitty.isSpecialEventCat)
                    {
                        return;
                    }
                }

                MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if (mapPanel != null)
                {
                    mapPanel.ShowWithLocation(InventoryCatCollectionPanel.FindLocationForRareCat(selectedKitty));
                }
            }

            // The St Catrick cat also opens the map at its rare-cat location. Every unowned cat
            // returns after these checks.
            if (selectedKitty.catId == PlayerKitties.Instance.StCatrickIdentifier)
            {
                MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if (mapPanel != null)
                {
                    mapPanel.ShowWithLocation(InventoryCatCollectionPanel.FindLocationForRareCat(selectedKitty));
                }
            }

            return;
        }


        // Owned cats: when IsOwned is true, placement is checked. Otherwise unplaced Special cats
        // are added with no coin check, and the rest must afford the full add-to-house cost before
        // AddToHouse runs.
        if (PlayerKitties.Instance.IsOwned(selectedKitty))
        {
            InventoryCatCollectionPanel.CheckPlacement();
        }
        else
        {
            if (selectedKitty.rarity == KittyController.Rarity.Special && selectedKitty.placed == false && IsKittyInCollection)
            {
                InventoryCatCollectionPanel.AddToHouse();
                return;
            }
            if (PlayerCurrency.Instance.CanSpendCoins(Utils.Currency.AddCatToHouseCost()) == false)
            {
                Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, 0);
                return;
            }

            InventoryCatCollectionPanel.AddToHouse();
        }
    }

    public override void SecondaryButtonPressed(){}

    private List<CustomKittyAttributes> GetFilteredKitties(List<CustomKittyAttributes> kitties)
    {
        // Applies the card and availability filters to get counts for pagination. An AssignCard
        // panel with no card chosen yields an empty list. Server time is read again for each
        // element.
        List<CustomKittyAttributes> cats = kitties;

        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            if (InventoryCatCollectionPanel.SelectedKittyCard.HasValue == false)
            {
                return new List<CustomKittyAttributes>();
            }
            cats = Singleton<KittyCardManager>.Instance.FilteredList(InventoryCatCollectionPanel.SelectedKittyCard.Value, cats);
        }

        cats = cats.Where(x => CustomKittyAttributes.IsAvailableAt(x, Utils.Date.GetServerTime()) || x.owned).ToList();

        return cats;
    }

    public override void SubCategorySelected(int tabIndex)
    {
        //On Tab Switched
        this.tabIndex = tabIndex;

        ScrollViewPagination scrollViewPagination = this.InventoryCatCollectionPanel.ScrollViewPagination;

        // Any tab switch returns to the first page and scrolls to the top (1 is the top of a
        // vertical ScrollRect).
        scrollViewPagination.PanelCatStart = 0;
        scrollViewPagination.PanelCatCount = scrollViewPagination.CellsPerPage;
        scrollViewPagination.PanelCurrentPage = 1;

        this.InventoryCatCollectionPanel.ScrollRect.verticalNormalizedPosition = 1;

        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.AssignCard)
        {
            // AssignCard tab 0 is the all-cats tab. It counts the whole filtered collection and
            // returns before selectedRarity changes.
            if (tabIndex == 0)
            {
                scrollViewPagination.CollectionCount = GetFilteredKitties(PlayerKitties.Instance.CatCollection).Count;
                scrollViewPagination.UpdatePageProgress();
                return;
            }

            // Shifts past the all-cats tab so that tab 1 maps to the first Rarity value. The field
            // this.tabIndex keeps the unshifted number.
            tabIndex -= 1;
        }

        InventoryCatCollectionPanel.PanelPreviewCell.MainButton.Interactable = selectedKitty != null;

        // Example: in Collection mode, tab 2 selects the third Rarity value in enum order.
        selectedRarity = ((KittyController.Rarity[])Enum.GetValues(typeof(KittyController.Rarity)))[tabIndex];

        InventoryCatCollectionPanel.GetCounts(selectedRarity);

        // The page total is the filtered rarity collection, minus St Catrick when hidden and
        // unowned, plus same-rarity cats on visiting quests in Collection mode.
        List<CustomKittyAttributes> countedKitties = GetFilteredKitties (PlayerKitties.Instance.GetCollectionWithRarity(selectedRarity));
        if (KittyManager.Instance.HideStCatrick == true)
        {
            countedKitties = RemoveUnownedCat(countedKitties, PlayerKitties.Instance.StCatrickIdentifier);
        }
        int countedTotal = countedKitties.Count;
        if (InventoryCatCollectionPanel.Type == InventoryCatCollectionPanel.CollectionType.Collection)
        {
            countedTotal += PlayerKitties.Instance.KittiesOnVisitingQuests.Where(k => k.rarity == selectedRarity).Count();
        }
        scrollViewPagination.CollectionCount = countedTotal;
        scrollViewPagination.UpdatePageProgress();
    }

    public override void SubCategoryFillComplete()
    {

    }
}
