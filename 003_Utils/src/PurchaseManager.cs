/*
 * Handles in-app purchase results: it registers with MKIAPManager as a listener, and its start,
 * success, failure and restore callbacks turn store events into rewards and UI. Each callback
 * compares the item name with the friendlyID of the IAPItem fields set in the inspector, sorting
 * it into consumables (coin and gem tiers, special bundles) or non-consumables (special packs,
 * cats, chest slots, XP doubler). It then grants currency, kitties, furniture, chest slots or the
 * XP doubler through the game's singleton managers. Non-consumables are recorded in
 * purchasedNonConsumables, so a repeated success for the same item is ignored. The
 * expectingPurchase and willRestore flags decide whether dialogues are shown and whether rewards
 * go quietly into collections, and panel hiding and dialogues run as coroutines timed by frame
 * ends.
 */
using TorvaRa;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;


/// <summary>
/// Must sit on a scene object; it receives store callbacks only between Awake and OnDestroy, while
/// registered.
/// </summary>
public class PurchaseManager : MonoBehaviour, IPurchaseEventsListener
{
    public static PurchaseSuccessDelegate onPurchaseSuccessful; 

    /// <summary>
    /// Both headers label this first field in the inspector. Every IAPItem field below must be
    /// assigned, because the classification methods read friendlyID from each one with no null
    /// check.
    /// </summary>
    [Header("Coins")]
    [Header("Consumables")]
    public IAPItem pileOfCoinsItem;
    public IAPItem stackOfCoinsItem;
    public IAPItem bagOfCoinsItem;
    public IAPItem basketOfCoinsItem;
    public IAPItem boxOfCoinsItem;
    public IAPItem trunkOfCoinsItem;



    [Header("Gems")]
    public IAPItem pileOfGemsItem;
    public IAPItem stackOfGemsItem;
    public IAPItem bagOfGemsItem;
    public IAPItem basketOfGemsItem;
    public IAPItem boxOfGemsItem;
    public IAPItem trunkOfGemsItem;

    [Header("Special Bundles")]
    public IAPItem purrfectBundle;
    public IAPItem megaValueBundle;

    [Header("Special packs")]
    [Header("Non-consumables")]
    public IAPItem coinsGemsSpecialPack1;
    public IAPItem coinsGemsSpecialPack2;
    public IAPItem coinsGemsSpecialPack3;
    public IAPItem halloweenPack;
    public IAPItem christmasPack;

    [Header("Cats")]
    public IAPItem catTipple;
    public IAPItem catKola;

    [Header("Chest Slots")]
    public IAPItem chestSlot1;
    public IAPItem chestSlot2;

    [Header("Specials")]
    public IAPItem xpDoubler;

    /// <summary>
    /// Assigned in Awake with no check for an existing instance, so the manager that ran Awake last
    /// wins.
    /// </summary>
    public static PurchaseManager Instance { get; private set; }

    /// <summary>
    /// Passed as the source label to every currency, kitty and furniture grant below.
    /// </summary>
    string iapStoreName = "IAPStore";
    /// <summary>
    /// Set true by OnPurchaseStart and OnRestoreStart. While false, callbacks show no dialogues,
    /// and non-consumable rewards are added with ignoreDialogues true.
    /// </summary>
    bool expectingPurchase;
    
    /// <summary>
    /// True from OnRestoreStart until OnPurchasesRestored. While true, AddCat and AddFurniture take
    /// their collection and inventory branches instead of the presenting ones.
    /// </summary>
    private bool willRestore;
    private const string purchasedItemsPref = "IAP_Non_Consumables_Purchased_";
    private const string pendingPurchaseSuccessfulTerm = "IAP/Common/Term/PendingPurchaseSuccessful";

    /// <summary>
    /// Keyed by item friendlyID with a default of false. Only non-consumables are ever set true
    /// here, so the guard at the top of OnPurchaseSuccess never skips a consumable.
    /// </summary>
    readonly ObservablePrefDictionary<ObservablePrefBool, bool> purchasedNonConsumables =
        new ObservablePrefDictionary<ObservablePrefBool, bool>(purchasedItemsPref, false);

    protected void Awake()
    {
        Instance = this;
        // Registering here and asking for pending purchases in Start means the listener is already
        // in place when queued purchases are processed.
        MKIAPManager.RegisterListener(this);
    }

    protected void Start()
    {
        MKIAPManager.ReadyAndProcessPendingPurchases();
    }

    protected void OnDestroy()
    {
        // Unregisters so the IAP manager stops calling into a destroyed object.
        MKIAPManager.UnregisterListener(this);
    }

    public IAPItem GetSpecialPackForKitty(string name)
    {
        // Maps a kitty name to the pack that grants it. Rudolph and SantaPaws share the Christmas
        // pack, and any other name returns null.
        switch (name)
        {
            case "Tipple":
                return coinsGemsSpecialPack2;
            case "Kola":
                return coinsGemsSpecialPack3;
            case "Nosfurratu":
                return halloweenPack;
            case "Rudolph":
            case "SantaPaws":
                return christmasPack;
        }

        return null;
    }

    /// <summary>
    /// Packs and bundles reuse the coin amounts of the consumable tiers from
    /// PlayerDataManager.Instance.IAP. For example, the Halloween, Christmas and purrfect items all
    /// give the StackOfCoins amount. Any unlisted name, including coinsGemsSpecialPack1, gives 0.
    /// </summary>
    public int GetCoinsFromSpecialPack(string itemName)
    {
        if (itemName == coinsGemsSpecialPack2.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.BagOfCoins;
        }

        if (itemName == coinsGemsSpecialPack3.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.BasketOfCoins;
        }

        if (itemName == halloweenPack.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.StackOfCoins;
        }

        if (itemName == christmasPack.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.StackOfCoins;
        }

        if (itemName == purrfectBundle.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.StackOfCoins;
        }

        if (itemName == megaValueBundle.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.BoxOfCoins;
        }

        return 0;
    }

    public int GetGemsFromSpecialPack(string itemName)
    {
        // Packs 2 and 3 share the StackOfGems amount. As with coins, an unlisted name gives 0.
        if (itemName == coinsGemsSpecialPack2.friendlyID || itemName == coinsGemsSpecialPack3.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.StackOfGems;
        }

        if (itemName == halloweenPack.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.PileOfGems;
        }

        if (itemName == christmasPack.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.StackOfGems;
        }

        if (itemName == purrfectBundle.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.BagOfGems;
        }

        if (itemName == megaValueBundle.friendlyID)
        {
            return PlayerDataManager.Instance.IAP.BoxOfGems;
        }

        return 0;
    }

    /// <summary>
    /// Every failure is logged. A dialogue appears only when a purchase or restore was started, and
    /// the loading panel is hidden in every case.
    /// </summary>
    public void OnPurchaseFailure(string itemName, PurchaseFailureReason error)
    {
        Debug.LogError(string.Format("Expecting Purchase: [{0}] : {1}", expectingPurchase ? "y" : "n", itemName));
        if (expectingPurchase)
        {
            switch (error)
            {
                // A cancel gets its own message; any other reason is logged with the reason and
                // shows a generic error.
                case PurchaseFailureReason.UserCancelled:
                    StartCoroutine(ShowDialogue("IAP/Common/Term/PurchaseCancelled"));
                    break;
                default:
                    MKLog.LogError("Purchase failed because " + error);
                    StartCoroutine(ShowDialogue("IAP/Common/Term/UnknownError"));
                    break;
            }
        }

        StartCoroutine(HidePurchasePanel());
    }

    /// <summary>
    /// This is the only classification list that includes coinsGemsSpecialPack1. Like the others,
    /// it throws if itemName is null.
    /// </summary>
    bool IsSpecialPackItem(string itemName)
    {
        return itemName.Equals(this.coinsGemsSpecialPack1.friendlyID) ||
               itemName.Equals(this.coinsGemsSpecialPack2.friendlyID) ||
               itemName.Equals(this.coinsGemsSpecialPack3.friendlyID) ||
               itemName.Equals(this.halloweenPack.friendlyID) ||
               itemName.Equals(this.christmasPack.friendlyID);
    }

    bool IsCatItem(string itemName)
    {
        return itemName.Equals(this.catTipple.friendlyID) ||
               itemName.Equals(this.catKola.friendlyID);
    }

    bool IsChestSlotItem(string itemName)
    {
        return itemName.Equals(this.chestSlot1.friendlyID) ||
               itemName.Equals(this.chestSlot2.friendlyID);
    }

    bool IsCoinItem(string itemName)
    {
        return itemName.Equals(this.pileOfCoinsItem.friendlyID) ||
               itemName.Equals(this.stackOfCoinsItem.friendlyID) ||
               itemName.Equals(this.bagOfCoinsItem.friendlyID) ||
               itemName.Equals(this.basketOfCoinsItem.friendlyID) ||
               itemName.Equals(this.boxOfCoinsItem.friendlyID) ||
               itemName.Equals(this.trunkOfCoinsItem.friendlyID);
    }

    bool IsGemItem(string itemName)
    {
        return itemName.Equals(this.pileOfGemsItem.friendlyID) ||
               itemName.Equals(this.stackOfGemsItem.friendlyID) ||
               itemName.Equals(this.bagOfGemsItem.friendlyID) ||
               itemName.Equals(this.basketOfGemsItem.friendlyID) ||
               itemName.Equals(this.boxOfGemsItem.friendlyID) ||
               itemName.Equals(this.trunkOfGemsItem.friendlyID);
    }

    bool IsSpecialBundleItem(string itemName)
    {
        return itemName.Equals(this.purrfectBundle.friendlyID) ||
               itemName.Equals(this.megaValueBundle.friendlyID);
    }

    /// <summary>
    /// Returns the tier amount for one of the six coin items. Any other name gives 0, including
    /// bundles, whose amounts come from GetCoinsFromSpecialPack.
    /// </summary>
    public int GetCoinAmounts(string itemName)
    {
        if (itemName.Equals(this.pileOfCoinsItem.friendlyID)) 
        {
            return PlayerDataManager.Instance.IAP.PileOfCoins;
        }

        if (itemName.Equals(this.stackOfCoinsItem.friendlyID)) 
        {
            return PlayerDataManager.Instance.IAP.StackOfCoins;
        }

        if (itemName.Equals(this.bagOfCoinsItem.friendlyID)) 
        {
            return PlayerDataManager.Instance.IAP.BagOfCoins;
        }

        if (itemName.Equals(this.basketOfCoinsItem.friendlyID))
          {
               return PlayerDataManager.Instance.IAP.BasketOfCoins;
          }

        if (itemName.Equals(this.boxOfCoinsItem.friendlyID))
          {
               return PlayerDataManager.Instance.IAP.BoxOfCoins;
          }

        if (itemName.Equals(this.trunkOfCoinsItem.friendlyID))
          {
               return PlayerDataManager.Instance.IAP.TrunkOfCoins;
          }

        return 0;
    }
    
    /// <summary>
    /// Same pattern as GetCoinAmounts, for the six gem tiers. Unmatched names give 0.
    /// </summary>
    public int GetGemAmounts(string itemName)
    {
        if (itemName.Equals(this.pileOfGemsItem.friendlyID)) 
        {
            return PlayerDataManager.Instance.IAP.PileOfGems;
        }

        if (itemName.Equals(this.stackOfGemsItem.friendlyID)) 
        {
            return PlayerDataManager.Instance.IAP.StackOfGems;
        }

        if (itemName.Equals(this.bagOfGemsItem.friendlyID)) 
        {
            return PlayerDataManager.Instance.IAP.BagOfGems;
        }

        if (itemName.Equals(this.basketOfGemsItem.friendlyID))
        {
            return PlayerDataManager.Instance.IAP.BasketOfGems;
        }

        if (itemName.Equals(this.boxOfGemsItem.friendlyID))
        {
            return PlayerDataManager.Instance.IAP.BoxOfGems;
        }

        if (itemName.Equals(this.trunkOfGemsItem.friendlyID))
        {
            return PlayerDataManager.Instance.IAP.TrunkOfGems;
        }

        return 0;
    }

    /// <summary>
    /// Returns the matching coin item's Description, or string.Empty, which
    /// ShowConsumableCurrencyDialogue treats as "no match".
    /// </summary>
    private string GetCoinDescription(string itemName)
    {
        if (itemName.Equals(this.pileOfCoinsItem.friendlyID))
        {
            return this.pileOfCoinsItem.Description;
        }

        if (itemName.Equals(this.stackOfCoinsItem.friendlyID))
        {
            return this.stackOfCoinsItem.Description;
        }

        if (itemName.Equals(this.bagOfCoinsItem.friendlyID))
        {
            return this.bagOfCoinsItem.Description;
        }

        if (itemName.Equals(this.basketOfCoinsItem.friendlyID)) 
        {
            return this.basketOfCoinsItem.Description;
        }

        if (itemName.Equals(this.boxOfCoinsItem.friendlyID)) 
        {
            return this.boxOfCoinsItem.Description;
        }

        if (itemName.Equals(this.trunkOfCoinsItem.friendlyID)) 
        {
            return this.trunkOfCoinsItem.Description;
        }

        return string.Empty;
    }

    private string GetGemDescription(string itemName)
    {
        if (itemName.Equals(this.pileOfGemsItem.friendlyID))
        {
            return this.pileOfGemsItem.Description;
        }

        if (itemName.Equals(this.stackOfGemsItem.friendlyID))
        {
            return this.stackOfGemsItem.Description;
        }

        if (itemName.Equals(this.bagOfGemsItem.friendlyID))
        {
            return this.bagOfGemsItem.Description;
        }

        if (itemName.Equals(this.basketOfGemsItem.friendlyID))
        {
            return this.basketOfGemsItem.Description;
        }

        if (itemName.Equals(this.boxOfGemsItem.friendlyID))
        {
            return this.boxOfGemsItem.Description;
        }

        if (itemName.Equals(this.trunkOfGemsItem.friendlyID)) 
        {
            return this.trunkOfGemsItem.Description;
        }

        return string.Empty;
    }


    /// <summary>
    /// The first branch presents the kitty. It runs only when all tutorial groups are done, no
    /// restore is running and dialogues are wanted; otherwise the kitty goes straight to the
    /// collection and ignoreDialogues is passed on. Pack 2 and the Tipple item both give Tipple,
    /// and pack 3 and the Kola item both give Kola.
    /// </summary>
    void AddCat(string itemName, bool ignoreDialogues=false)
    {
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted() && !willRestore && !ignoreDialogues)
        {
            if (itemName.Equals(this.coinsGemsSpecialPack2.friendlyID) || itemName.Equals(this.catTipple.friendlyID))
            {
                PlayerKitties.Instance.AddTipple(iapStoreName, itemName);
            }
            else if (itemName.Equals(this.coinsGemsSpecialPack3.friendlyID) || itemName.Equals(this.catKola.friendlyID))
            {
                PlayerKitties.Instance.AddKola(iapStoreName, itemName);
            }
            else if (itemName.Equals(this.halloweenPack.friendlyID))
            {
                PlayerKitties.Instance.AddNosfurratu(iapStoreName, itemName, true);
            }
            else if (itemName.Equals(this.christmasPack.friendlyID))
            {
                // ignoreDialogues is always false inside this branch, so the literal false matches
                // it. Christmas furniture is added only after AddChristmasCats runs this callback.
                PlayerKitties.Instance.AddChristmasCats(iapStoreName, itemName, false, delegate () 
                {
                    AddFurniture(itemName, ignoreDialogues);
                });
            }
        }
        else
        {
            if (itemName.Equals(this.coinsGemsSpecialPack2.friendlyID) || itemName.Equals(this.catTipple.friendlyID))
            {
                PlayerKitties.Instance.AddTippleToCollection(iapStoreName, itemName, ignoreDialogues);
            }
            else if (itemName.Equals(this.coinsGemsSpecialPack3.friendlyID) || itemName.Equals(this.catKola.friendlyID))
            {
                PlayerKitties.Instance.AddKolaToCollection(iapStoreName, itemName, ignoreDialogues);
            }
            else if (itemName.Equals(this.halloweenPack.friendlyID))
            {
                PlayerKitties.Instance.AddNosfurratuToCollection(iapStoreName, itemName, ignoreDialogues);
            }
            else if (itemName.Equals(this.christmasPack.friendlyID))
            {
                PlayerKitties.Instance.AddChristmasCats(iapStoreName, itemName, ignoreDialogues, delegate ()
                {
                    AddFurniture(itemName, ignoreDialogues);
                });
            }
        }
    }

    /// <summary>
    /// Uses the same gate as AddCat. Only the Halloween and Christmas packs give furniture, so any
    /// other name adds nothing. Christmas furniture uses the same call in both branches.
    /// </summary>
    void AddFurniture(string itemName, bool ignoreDialogues=false)
    {
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted() && !willRestore && !ignoreDialogues)
        {
            if (itemName.Equals(this.halloweenPack.friendlyID))
            {
                ItemManager.Instance.AddCoffin(iapStoreName, itemName, true);
            }
            else if (itemName.Equals(this.christmasPack.friendlyID))
            {
                ItemManager.Instance.AddChristmasFurniture(iapStoreName, itemName, ignoreDialogues);
            }
        }
        else
        {
            if (itemName.Equals(this.halloweenPack.friendlyID))
            {
                ItemManager.Instance.AddCoffinToInventory(iapStoreName, itemName, ignoreDialogues);
            }
            else if (itemName.Equals(this.christmasPack.friendlyID))
            {
                ItemManager.Instance.AddChristmasFurniture(iapStoreName, itemName, ignoreDialogues);
            }
        }
    }

    /// <summary>
    /// OnPurchaseSuccess tests this set first. A name that is in neither set is only logged, and
    /// the loading panel stays open.
    /// </summary>
    bool IsConsumableItem(string itemName)
    {
        return IsCoinItem(itemName) || IsGemItem(itemName) || IsSpecialBundleItem(itemName);
    }

    bool IsNonConsumableItem(string itemName)
    {
        return IsSpecialPackItem(itemName) || IsCatItem(itemName) || IsChestSlotItem(itemName) ||
               itemName == xpDoubler.friendlyID;
    }

    /// <summary>
    /// Handles live purchases, restores and pending purchases processed after Start through the
    /// same path.
    /// </summary>
    public void OnPurchaseSuccess(string itemName)
    {
        // An entry that has not been seen converts to false. A non-consumable already recorded is
        // ignored, so a restore or replay never grants it twice.
        if ((bool) purchasedNonConsumables[itemName])
        {
            return;
        }

        // Logged at error level, including on success, with whether a purchase was expected.
        Debug.LogError(string.Format("Expecting Purchase: [{0}] : {1}", expectingPurchase ? "y" : "n", itemName));


        if (IsConsumableItem(itemName))
        {
            string term = "IAP/Common/Term/PurchaseSuccessful";
            if (IsCoinItem(itemName))
            {
                PlayerCurrency.Instance.AddCoins(GetCoinAmounts(itemName), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName);
            }

            if (IsGemItem(itemName))
            {
                PlayerCurrency.Instance.AddGems(GetGemAmounts(itemName), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName);
            }

            if (IsSpecialBundleItem(itemName))
            {
                PlayerCurrency.Instance.AddCoins(GetCoinsFromSpecialPack(itemName),
                    PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName);
                PlayerCurrency.Instance.AddGems(GetGemsFromSpecialPack(itemName),
                    PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName);
                // The bundle cells are refreshed only when the shop panel exists.
                ShopCurrencyPanel shopCurrency = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
                if (shopCurrency != null) {
                    shopCurrency.PurchaseBundle(itemName);
                    shopCurrency.UpdateIAPBundleCells();
                }
            }

            StartCoroutine(HidePurchasePanel());
            // Skips the dialogue for successes that nobody started and for any success arriving in
            // the first five frames, such as a pending purchase delivered at startup.
            if (expectingPurchase && Time.frameCount > 5)
            {
                StartCoroutine(ShowDialogue(term));
            }
        }
        else if (IsNonConsumableItem(itemName))
        {
            // Recorded before any reward is granted, so a second delivery of this item stops at
            // the guard.
            purchasedNonConsumables[itemName].Value = true;
            
            if (IsChestSlotItem(itemName))
            {
                if (itemName.Equals(this.chestSlot1.friendlyID)) {
                    // Chest slot 1 opens chest index 3 on Treasure Trail and slot 2 opens index 4
                    // on Mount Meow. These are the only indices AddChestSlot accepts.
                    AddChestSlot("Treasure Trail", 3);
                }
                
                if (itemName.Equals(this.chestSlot2.friendlyID)) {
                    AddChestSlot("Mount Meow", 4);
                }

                // Refreshes the map's chest cells and saves chest state after the slots change.
                Singleton<PanelManager>.Instance.GetPanel<MapPanel>().UpdateChestCells();
                Singleton<KittyChestsManager>.Instance.SaveKittyChests();


                StartCoroutine(HidePurchasePanel());

                if (expectingPurchase && Time.frameCount > 5)
                {
                    StartCoroutine(ShowDialogue("IAP/Common/Term/PurchaseSuccessful"));
                }
            }
            else
            {
                // Special packs grant both currencies on top of their kitty and furniture rewards.
                if (IsSpecialPackItem(itemName))
                {                    
                    PlayerCurrency.Instance.AddCoins(GetCoinsFromSpecialPack(itemName), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName);
                    PlayerCurrency.Instance.AddGems(GetGemsFromSpecialPack(itemName), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName);
                }

                if (itemName == xpDoubler.friendlyID)
                {
                    // Enables the doubler, shows its HUD icon, and updates the shop button's
                    // interactable state from CanUnlockXPDoubler and marks it purchased, each
                    // panel only if it exists.
                    PlayerLevel.Instance.HasXPDoubler = true;
                    HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
                    if (hud != null)
                    {
                        hud.XPDoubler.gameObject.SetActive(true);
                    }

                    ShopCurrencyPanel shopCurrency = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
                    if (shopCurrency != null)
                    {
                        shopCurrency.XPDoublerButton.Interactable = ShopCurrencyPanel.CanUnlockXPDoubler();
                        shopCurrency.XPDoublerButton.UpdatePurchaseInfo(true);
                    }
                }


                // HasChristmasItems is checked before AddCat adds the Christmas cats in this same
                // call. So ItemsBoughtCount rises by 3 only when the player did not already own
                // both Christmas cats and the sleigh.
                if (itemName == christmasPack.friendlyID && !HasChristmasItems())
                {
                    Singleton<CandyManager>.Instance.ItemsBoughtCount+=3;
                }

                // The Christmas pack is left out because AddCat adds its furniture through a
                // callback. The XP doubler has no furniture and no cat.
                if (itemName != christmasPack.friendlyID && itemName != xpDoubler.friendlyID)
                {
                    // With !expectingPurchase, rewards from a success the player did not start
                    // this session are added without dialogues.
                    AddFurniture(itemName, !expectingPurchase);
                }


                if (itemName != xpDoubler.friendlyID)
                {
                    AddCat(itemName, !expectingPurchase);
                }


                StartCoroutine(HidePurchasePanel());

                if (expectingPurchase && Time.frameCount > 5)
                {
                    StartCoroutine(ShowDialogue("IAP/Common/Term/PurchaseSuccessful"));
                }
            }
        }
    }

    /// <summary>
    /// True only when the player owns both the SantaPaws and Rudolph kitties and the SantaSleigh
    /// item.
    /// </summary>
    private bool HasChristmasItems()
    {
        return PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.SantaPawsIdentifier) &&
               PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.RudolphIdentifier) && ItemManager.Instance.GetItemOwned(ItemManager.Instance.SantaSleigh);
    }

    /// <summary>
    /// Rejects an empty island name or any index other than 3 or 4. LockedChestsCount drops by one,
    /// clamped at 0: for example, 2 becomes 1 and 0 stays 0.
    /// </summary>
    private void AddChestSlot(string islandName, int chestIndex)
    {
        if (string.IsNullOrEmpty(islandName) || (chestIndex != 3 && chestIndex != 4))
        {
            return;
        }

        Singleton<KittyChestsManager>.Instance.LockedChestsCount.Value = Mathf.Max((int)Singleton<KittyChestsManager>.Instance.LockedChestsCount - 1, 0);

        // The slot is overwritten with a new small chest in the Locate state, whatever it held
        // before.
        Singleton<KittyChestsManager>.Instance.FoundChests[chestIndex] = new KittyChestsManager.KittyChestItem()
        {
            chestType = KittyChestsManager.KittyChestType.Small,
            foundState = KittyChestsManager.ChestFoundStates.Locate
        };

        // Unlocks the island and saves locked locations right away.
        LocationManager.Instance.SetIslandLockState(islandName, false);
        LocationManager.Instance.SaveLockedLocations();
    }

    /// <summary>
    /// Waits one frame end, one fewer than ShowDialogue. So when both are started together, the
    /// loading panel closes before the dialogue opens.
    /// </summary>
    IEnumerator HidePurchasePanel()
    {
        yield return new WaitForEndOfFrame();
        Singleton<PanelManager>.Instance.GetPanel<LoadingPurchasePanel>().Hide();
    }

    /// <summary>
    /// If an item matched both lists, the gem description would win. With no description it falls
    /// back to the generic success term; otherwise the translated pending term is formatted with
    /// the description as {0}.
    /// </summary>
    IEnumerator ShowConsumableCurrencyDialogue(string term, string itemName)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        string currencyText = string.Empty;
        if (IsCoinItem(itemName))
        {
            currencyText = GetCoinDescription(itemName);
        }

        if (IsGemItem(itemName))
        {
            currencyText = GetGemDescription(itemName);
        }

        if (string.IsNullOrEmpty(currencyText))
        {
            StartCoroutine(ShowDialogue("IAP/Common/Term/PurchaseSuccessful"));
        }
        else
        {
            StartCoroutine(ShowDialogue(string.Format(Translation.Get(pendingPurchaseSuccessfulTerm), currencyText)));
        }
    }

    /// <summary>
    /// After two frame ends, shows the translated term spoken by Jude with a neutral expression.
    /// </summary>
    IEnumerator ShowDialogue(string term)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,new DialogueComponent {text=Translation.Get(term),term=term,expression=DialoguePanel.Expressions.Neutral});
    }

    /// <summary>
    /// Enables success and failure dialogues and the presenting reward branches, then shows the
    /// loading panel.
    /// </summary>
    public void OnPurchaseStart (string itemName)
    {
        expectingPurchase = true;

        Singleton<PanelManager>.Instance.ShowPanel(typeof(LoadingPurchasePanel), false);
    }

    /// <summary>
    /// Also sets willRestore, so restored kitties and furniture go into the collection and
    /// inventory.
    /// </summary>
    public void OnRestoreStart()
    {
        expectingPurchase = true;
        willRestore = true;

        Singleton<PanelManager>.Instance.ShowPanel(typeof(LoadingPurchasePanel), false);
    }

    /// <summary>
    /// The result dialogue appears only when a purchase or restore was started. willRestore is
    /// cleared either way.
    /// </summary>
    public void OnPurchasesRestored(bool success, int restoreCount)
    {
        if (expectingPurchase)
        {
            StartCoroutine(HidePurchasePanel());
            StartCoroutine(ShowDialogue(success ?
                "IAP/Common/Term/PurchaseRestoreSuccess" : "IAP/Common/Term/PurchaseRestoreFail"));
        }

        willRestore = false;
    }

    /// <summary>
    /// The listener interface requires this method; it does nothing.
    /// </summary>
    public void OnPurchasesInitialized()
    {
    }

    /// <summary>
    /// Signature used by the static onPurchaseSuccessful field: it takes the purchased item's name.
    /// </summary>
    public delegate void PurchaseSuccessDelegate(string itemName);
}
