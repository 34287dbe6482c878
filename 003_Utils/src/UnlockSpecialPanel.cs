/*
 * Shows a freshly unlocked cat, furniture item or hat and lets the player add it to the house or
 * the collection. A Configure method fills the shared item fields and flags and draws the details;
 * OnShow then applies any forced choice, and the button callbacks run AddToHouse or
 * AddToCollection, which branch on whichever item field is set. Cats cost coins to place and go
 * through the room selector, with the collection as the fallback, while lucky spin items skip the
 * charge and report back through a one-shot delegate. Cat images may not be ready at once, so
 * Update polls each frame until a real sprite arrives. OnHide resets button state, runs house and
 * daily-reward follow-ups, and destroys the panel when a flow has set canDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using System.Collections;
using TMPro;

public class UnlockSpecialPanel : Panel {

    public delegate void AddedToCollectionDelegate(CustomKittyAttributes kitty);
    /// <summary>
    /// Static, so subscribers hear about cats from every instance of the panel. It is raised by the
    /// house paths and the non-lucky-spin collection path, but not by AddLuckySpinItemToCollection.
    /// </summary>
    public static event AddedToCollectionDelegate onCatAddedToCollection;

    #region Hat specific data
    public delegate void HatFoundDelegate();
    /// <summary>
    /// Called by UseHat after the hat is given, and cleared in OnHide so it cannot fire for a later
    /// item.
    /// </summary>
    private HatFoundDelegate hatFoundDelegate;
    #endregion

    #region Lucky Spin specific data
    public delegate void LuckySpinDelegate();
    /// <summary>
    /// Used at most once per item: each place that calls it sets it to null straight afterwards.
    /// </summary>
    private LuckySpinDelegate luckySpinDelegate;
    #endregion
    
    #region References

    [Header("Rarity / Badge")]
    [SerializeField] private ManagedImage rarityBadge = null;
    [SerializeField] private Image badgeContainer = null;

    [Header("Item Data")]
    [SerializeField] private TextMeshProUGUI itemName = null;
    [SerializeField] private ManagedImage itemImage = null;
    [SerializeField] private TextMeshProUGUI rarityUnlocked = null;
    [SerializeField] private TextMeshProUGUI unlocked = null;

    [SerializeField]
    [Header("Effects")]
    private Image lightRays;
    [SerializeField] private ParticleSystem particles = null;

    [Header("Add Buttons")]
    [SerializeField] private KittyButton addToHouseButton = null;
    [SerializeField] private TextMeshProUGUI addToHouseCost = null;
    [SerializeField] private KittyButton addToCollectionButton = null;
    [SerializeField] private KittyButton addItemButton;

    #endregion
    
    /// <summary>
    /// AddToHouse checks these in a fixed order: a common kitty first, then kittyItem, then
    /// furniture, then the hat. A rare cat sets both kittyItem and kitty, so foundRareCat decides
    /// which branch runs.
    /// </summary>
    private KittyItem kittyItem;
    private ShopFurnitureItem shopFurnitureItem;
    private ShopHatItem shopHatItem;
    private CustomKittyAttributes kitty;

    private TutorialHand tutorialHand;

    /// <summary>
    /// True when configured from a KittyItem (rare) and false when configured from bare attributes
    /// (common); IsCommonCat and IsRareCat are built on it.
    /// </summary>
    private bool foundRareCat = false;
    /// <summary>
    /// When this is set before Hide, OnHide destroys the whole GameObject instead of keeping the
    /// panel for reuse.
    /// </summary>
    private bool canDestroy = false;
    /// <summary>
    /// Set by ShowCatDetails; Update keeps re-requesting the sprite while it is true and clears it
    /// once a real sprite is shown.
    /// </summary>
    private bool needCatImage = false;
    /// <summary>
    /// Read in OnShow and passed to the room selector; OnHide resets it, but forceAddToCollection
    /// is only replaced by the next Configure call.
    /// </summary>
    private bool forceAddToHouse;
    private bool forceAddToCollection;
    private bool isLuckySpin = false;

    /// <summary>
    /// In hat FTU mode the add-to-house button is disabled and OnShow opens a dialogue with
    /// hatFtuText.
    /// </summary>
    private bool hatFtuMode;
    private string hatFtuText;
    
    #region Configure & Show

    /// <summary>
    /// Adventure kitties take a separate path. Any other cat is registered in the collection
    /// unplaced straight away, except the Herbert id, which is instead forced into the house when
    /// the panel shows. isIap adds the "IAP" suffix to the unlock text key.
    /// </summary>
    public void ConfigureKitty(KittyItem kittyItem, bool canPlace, bool isIap = false, bool forceAddToCollection = false) {
        if (kittyItem.KittyType == KittyItem.KittyEventType.KittyAdventures) {
            ConfigureAdventuresKitty(kittyItem);
            return;
        }

        this.kittyItem = kittyItem;
        kitty = kittyItem.Attributes;
      
        if(kittyItem.Attributes.catId != PlayerKitties.Instance.SirHerbertSherbetIdentifier) {
            PlayerKitties.Instance.AddKittyToCollection(kittyItem, false, string.Empty);
        }
        
        foundRareCat = true;
        unlocked.text = Translation.Get("Panels/UnlockSpecialPanel/UnlockText" + (isIap ? "IAP" : string.Empty));
        // Saving the image here lets the Update sprite poll find it once ShowCatDetails sets
        // needCatImage.
        KittyGenerator.Instance.SaveCatImage(this.kittyItem.Attributes);
        
        ShowCatDetails(kittyItem.Attributes);
        
        if(kittyItem.Attributes.catId == PlayerKitties.Instance.SirHerbertSherbetIdentifier) {
            // Set force add to house for herbert
            forceAddToHouse = true;
        }

        this.forceAddToCollection = forceAddToCollection;
    }

    /// <summary>
    /// Returns silently on a null item or a missing KittyAdventuresManager, leaving the panel
    /// unconfigured.
    /// </summary>
    private void ConfigureAdventuresKitty(KittyItem kittyItem) {
        if(kittyItem == null) {
            return;
        }

        if (KittyAdventuresManager.Instance == null) {
            MKLog.LogError("Unable to configure kittyItem as KittyAdventuresManager not available");
            return;
        }

        // Clone kitty item before modifying
        this.kittyItem = Instantiate(kittyItem);
        kitty = this.kittyItem.Attributes;

        // Update catId and increment count
        string oldCatId = kitty.catId;
        // Appends the running count as four zero-padded digits, e.g. "KADino" with count 7 becomes
        // "KADino0007"; the count is then raised so the next cat gets 0008.
        kitty.catId = string.Format(kitty.catId + KittyAdventuresManager.Instance.CurrentKittyCount.ToString("D4"));
        KittyAdventuresManager.Instance.CurrentKittyCount++;

        // Generate cat info
        var values = System.Enum.GetValues(typeof(KittyController.Gender));
        // Picks any Gender value with equal chance, using a new Random each call.
        kitty.gender = (KittyController.Gender)values.GetValue(new System.Random().Next(values.Length));

        NamesManager names = DataController.Instance.NamesManager;

        // The name generator is chosen from the id prefix; an id with none of these prefixes keeps
        // its existing name.
        if (kitty.catId.StartsWith("KADino")) {
            kitty.GeneratedOrUserDefinedName = names.GenerateDinosaurCatName();
        } else if (kitty.catId.StartsWith("KAShark")) {
            kitty.GeneratedOrUserDefinedName = names.GenerateSharkCatName();
        }else if (kitty.catId.StartsWith("KAPosh")) {
            kitty.GeneratedOrUserDefinedName = names.GeneratePoshCatName();
        } else if (kitty.catId.StartsWith("KADonut")) {
            kitty.GeneratedOrUserDefinedName = names.GenerateDonutCatName();
        }

        kitty.SetBio(DataController.Instance.CatBioManager.GenerateBio());
        foundRareCat = true;
        unlocked.text = Translation.Get("Panels/UnlockSpecialPanel/UnlockText");
        // Both the template id and the new numbered id are passed, since the image is saved under
        // the new id.
        KittyGenerator.Instance.SaveAdventureCatImage(oldCatId, kitty.catId);
        ShowCatDetails(this.kittyItem.Attributes);
    }
    
    /// <summary>
    /// Common cat path: unlike the KittyItem overload, nothing is added to the collection here;
    /// ownership is only set when the player presses a button.
    /// </summary>
    public void ConfigureKitty(CustomKittyAttributes kitty, bool canPlace, bool forceAddToHouse = false, bool forceAddToCollection = false) {
        this.kitty = kitty;
        foundRareCat = false;
        unlocked.text = Translation.Get("Panels/UnlockSpecialPanel/UnlockText");

        ShowCatDetails(kitty);

        this.forceAddToHouse = forceAddToHouse;
        this.forceAddToCollection = forceAddToCollection;
    }

    public void ConfigureShopItem(ShopItem shopFurnitureItem, bool canPlace = true, bool daily = false, bool questReward = false, bool isIap = false, bool forceAddToCollection = false) {
        // The cast throws InvalidCastException if the ShopItem is not a ShopFurnitureItem.
        this.shopFurnitureItem = (ShopFurnitureItem)shopFurnitureItem;
        this.forceAddToCollection = forceAddToCollection;

        // SelectedItem is set only for IAP items; the special event introduction in OnAddShopItem
        // and the furniture placement callback runs only when it is non-null.
        ItemManager.Instance.SelectedItem = isIap ? shopFurnitureItem : null;

        if(isIap) {
            unlocked.text = Translation.Get("Panels/UnlockSpecialPanel/UnlockTextIAP");
        } else {
            // Quest rewards get blank unlock text, and their rarity line is replaced with the
            // quest text below.
            unlocked.text = questReward ? string.Empty : Translation.Get("Panels/UnlockSpecialPanel/UnlockText");
        }
        
        ShowShopItemDetails(shopFurnitureItem);

        if(questReward) {
            rarityUnlocked.text = Translation.Get("Panels/UnlockSpecialPanel/RarityUnlockText/Quest");
        }

        if(daily) {
            shopFurnitureItem.DailyRewardUnlocked();
        }

        // Ownership with a count of 1 is granted at configure time, before the player picks any
        // button.
        ItemManager.Instance.SetItemOwned(shopFurnitureItem, 1, false);
    }

    public void SetHatFoundDelegate(HatFoundDelegate hatFoundDelegate = null) {
        this.hatFoundDelegate = hatFoundDelegate;
    }

    /// <summary>
    /// Hat ownership is raised at configure time; quest and special event hats are also unlocked
    /// first.
    /// </summary>
    public void ConfigureHatItem(ShopHatItem shopHatItem, bool hatFtuMode = false, string hatFtuText = "") {
        this.shopHatItem = shopHatItem;

        this.hatFtuMode = hatFtuMode;
        this.hatFtuText = hatFtuText;

        // Reset to true on every configure because the panel is reused; FTU mode then disables it
        // so only the item button works.
        addToHouseButton.Interactable = true;
        if(hatFtuMode) {
            addToHouseButton.Interactable = false;
        }

        unlocked.text = Translation.Get("Panels/UnlockSpecialPanel/UnlockText");
        ShowHatItemDetails(shopHatItem);

        if(shopHatItem.QuestReward || shopHatItem.IsSpecialEventItem) {
            HatManager.Instance.SetHatUnlocked(shopHatItem);
        }

        HatManager.Instance.IncreaseHatOwned(shopHatItem);
    }

    public void ConfigureKittyForLuckySpin(CustomKittyAttributes kitty, bool canPlace, LuckySpinDelegate luckySpinDelegate = null) {
        this.luckySpinDelegate = luckySpinDelegate;
        // Set before the shared configure call so AddToHouse and AddToCollection later take the
        // lucky spin branches.
        isLuckySpin = true;

        ConfigureKitty(kitty, canPlace);
    }
    public void ConfigureShopItemForLuckSpin(ShopItem shopItem, bool canPlace, LuckySpinDelegate luckySpinDelegate = null) {
        this.luckySpinDelegate = luckySpinDelegate;
        isLuckySpin = true;

        ConfigureShopItem(shopItem, canPlace);
    }
    /// <summary>
    /// The rays turn 50 degrees per second clockwise using unscaled time, so they keep spinning
    /// while timeScale is 0.
    /// </summary>
    private void Update() {
        #region Rotate RayBurst
        if (lightRays != null)
            lightRays.transform.Rotate(new Vector3(0, 0, -50) * Time.unscaledDeltaTime);
        #endregion

        #region Sprite check for catimages
        if (needCatImage) {
            if (kitty != null || kittyItem != null) {
                // kittyItem is preferred when both are set, because a rare cat sets both; the
                // sprite is asked for again every frame until it is real.
                if (kittyItem != null) {
                    itemImage.SetSprite(ManagedSprite.GetParameterWrapper(kittyItem));
                } else if (kitty != null) {
                    itemImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty));
                }

                if (!IsWaitingForKittySprite()) {
                    itemImage.gameObject.SetActive(true);
                    needCatImage = false;
                }
            }
        }
        #endregion
    }

    // Only call if needCatImage
    // This is needed because there's a bug with giving a single buggy catbook of variant 3 that has the pink glasses, which means we can't save the image correctly, so it'll be left as
    // the default placeholder, TransparentSprite, or null.
    private bool IsWaitingForKittySprite(Sprite fallbackSprite = null) {
        // True while a cat image is expected and the sprite is still null, the given fallback or
        // the transparent placeholder. With the default null fallback the second test adds nothing
        // to the first.
        return itemImage != null && needCatImage && 
            (itemImage.sprite == null 
            || itemImage.sprite == fallbackSprite 
            || itemImage.sprite == SpriteManager.TransparentSprite);
    }

    #endregion

    #region Panel Callbacks

    /// <summary>
    /// Force modes are applied after base.OnShow so the button states and tutorial hand are set on
    /// the visible panel.
    /// </summary>
    protected override void OnShow() {
        base.OnShow();

        if(forceAddToHouse) {
            ForceAddToHouse();
        }

        if(forceAddToCollection) {
            ForceAddToCollection();
        }

        if(hatFtuMode) {
            DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
            DialoguePanel.DialogueCharacters character = DialoguePanel.DialogueCharacters.Jude;

            DialogueComponent component = new DialogueComponent() {
                expression = DialoguePanel.Expressions.Neutral,
                text = hatFtuText
            };

            // The empty completion callback means closing the dialogue triggers nothing further
            // here.
            dialoguePanel.ShowDialogue(character, component, delegate {
            
            }, true);

            // Moves this panel to one sibling index below the dialogue panel, so in Unity UI order
            // the dialogue draws on top of it.
            transform.SetSiblingIndex(PanelManager.Instance.GetPanel<DialoguePanel>().transform.GetSiblingIndex() - 1);
        }
    }

    /// <summary>
    /// Runs on every hide, whatever the flow. Destroy takes effect at the end of the frame, so the
    /// steps after it still run.
    /// </summary>
    protected override void OnHide() {
        base.OnHide();

        forceAddToHouse = false;
        addToCollectionButton.Interactable = true;
        addToCollectionButton.Pulsing = false;
        addToHouseButton.Pulsing = false;

        hatFoundDelegate = null;

        // foundDelegate belongs to HouseController and is invoked on every hide while it is
        // non-null; it is not cleared here.
        if(HouseController.Instance.foundDelegate != null) {
            HouseController.Instance.foundDelegate();
        }
        
        if(itemImage != null && itemImage.sprite != null) {
            itemImage.SetSpriteAsTransparent();
        }

        if(canDestroy) {
            Destroy(gameObject);
        }

        if(tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        // Closing the panel also ends an active daily rewards state by calling Exit on it.
        if(HouseController.Instance.StateMachine.IsState(typeof(DailyRewardsState))) {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
    }
    #endregion

    #region Details

    /// <summary>
    /// Finding Herbert advances the FTU quest each time his details are shown.
    /// </summary>
    private void ShowCatDetails(CustomKittyAttributes kitty) {
        if(kitty.catId == PlayerKitties.Instance.SirHerbertSherbetIdentifier) {
            FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.HerbertFound);
        }

        addToHouseButton.gameObject.SetActive(true);
        addToCollectionButton.gameObject.SetActive(true);
        addItemButton.gameObject.SetActive(false);
        badgeContainer.gameObject.SetActive(true);

        rarityUnlocked.text = string.Format("{0} {1}", kitty.GetRarityString(), Translation.Get("Panels/Common/Term/Cat"));
        rarityBadge.SetSprite(ManagedSprite.GetParameterWrapper(kitty.rarity, null));
        itemName.text = kitty.Name;

        // The image is hidden and made transparent until the Update poll finds the saved cat
        // sprite.
        itemImage.SetSpriteAsTransparent();
        itemImage.gameObject.SetActive(false);
        needCatImage = true;

        // "n0" adds group separators with no decimals, e.g. 1500 becomes "1,500" in an en-US
        // culture; the TMP sprite tag puts a coin icon in front.
        addToHouseCost.text = string.Format("<sprite name=\"Coin\">{0}", GetPlaceCatCost().ToString("n0"));
    }

    /// <summary>
    /// Furniture shows the item button and hides the cat-only collection button and rarity badge.
    /// </summary>
    private void ShowShopItemDetails(ShopItem item) {
        addToHouseButton.gameObject.SetActive(true);
        addToCollectionButton.gameObject.SetActive(false);
        addItemButton.gameObject.SetActive(true);
        badgeContainer.gameObject.SetActive(false);

        rarityUnlocked.text = string.Format("{0} {1}", item.ItemCategory.ToString(), Translation.Get("Panels/Common/Term/item"));
        rarityBadge.SetSpriteAsTransparent();
        itemName.text = item.ItemName;
        itemImage.SetSprite(ManagedSprite.GetParameterWrapper(item));

        addToHouseCost.text = Translation.Get("Panels/UnlockSpecialPanel/AddToCostText/Item");
        MKAudioManager.Play("furniture found", Utils.SoundLibraries.Sounds, false, 1f, -1f);
    }

    /// <summary>
    /// Same layout as furniture but with the hat cost text; the rarity badge sprite is left as it
    /// was, while its container is hidden.
    /// </summary>
    private void ShowHatItemDetails(ShopItem item) {
        addToHouseButton.gameObject.SetActive(true);
        addToCollectionButton.gameObject.SetActive(false);
        addItemButton.gameObject.SetActive(true);
        badgeContainer.gameObject.SetActive(false);

        rarityUnlocked.text = string.Format("{0} {1}", item.ItemCategory.ToString(), Translation.Get("Panels/Common/Term/item"));
        itemName.text = item.ItemName;
        itemImage.SetSprite(ManagedSprite.GetParameterWrapper(item));

        addToHouseCost.text = Translation.Get("Panels/UnlockSpecialPanel/AddToCostText/Hat");
        MKAudioManager.Play("furniture found", Utils.SoundLibraries.Sounds, false, 1f, -1f);
    }
    #endregion

    #region Button Callbacks
    /// <summary>
    /// Sets canDestroy before hiding, so OnHide destroys the panel; the event introduction then
    /// runs only for IAP items during a current special event.
    /// </summary>
    public void OnAddShopItem() {

        if (KittyAdventuresManager.Instance != null) {
            KittyAdventuresManager.Instance.IsHatRewardClaimed = true;
        }

        canDestroy = true;
        Hide();

        if(ItemManager.Instance.SelectedItem != null) {
            SpecialEvent tier = SpecialEventManager.CurrentSpecialEvent;
            if (tier != null) {
                IntroduceShopItem(tier.EventCategory);
            }
        }
    }

    public void OnAddToHouse() {
        AddToHouse();
    }

    /// <summary>
    /// Adds to the collection first, then hides and destroys the panel.
    /// </summary>
    public void OnAddToCollection() {
        AddToCollection();
        
        canDestroy = true;
        Hide();
    }
    #endregion
    
    #region Selecting Room

    /// <summary>
    /// The room selector also offers a collection option routed to OnAddToCollection. If the
    /// selector is missing, neither delegate ever runs, but the map is still hidden.
    /// </summary>
    private void SelectRoom(RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null) {
        RoomSelectorPanel roomSelectorPanel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
        if(roomSelectorPanel != null) {
            roomSelectorPanel.Configure(true, forceAddToHouse);
            roomSelectorPanel.ConfigureWithCollection(kitty);
            roomSelectorPanel.SetConfirmDelegate(confirmDelegate, cancelDelegate);
            roomSelectorPanel.SetCollectionDelegate(OnAddToCollection);
        }
        PanelManager.Instance.GetPanel<MapPanel>().Hide();
    }

    private bool IsCommonCat {
        // Common means the cat came from bare attributes, not a KittyItem.
        get { return !foundRareCat && kitty != null; }
    }

    private bool IsRareCat {
        get { return foundRareCat && kittyItem != null; }
    }

    /// <summary>
    /// Lucky spin placement charges no coins. A full room falls back to the collection path, and
    /// with a room found, luckySpinDelegate fires only when the name panel is confirmed.
    /// </summary>
    private void AddLuckySpinItemToHouse() {
        if (IsCommonCat) {
            SelectRoom((room) => {
                if (room.HasAvailableRoom) {
                    kitty.owned = true;
                    kitty.placed = true;
                    kitty.roomNumber = room.RoomNumber;
                    PlayerKitties.Instance.SaveCats();

                    if(onCatAddedToCollection != null) {
                        MKLog.Log("AddToCollection delegate", "yellow");
                        onCatAddedToCollection(kitty);
                    }

                    GameObject newKitty = KittyGenerator.Instance.LoadKitty(kitty);
                    HouseController.Instance.AddCat(newKitty, room);

                    if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement)
                        MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));

                    MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

                    NamePanel name = PanelManager.Instance.GetPanel<NamePanel>();
                    if (name != null) {
                        name.SetConfirmDelegate((s) => {
                            if(luckySpinDelegate != null) {
                                luckySpinDelegate();
                            }
                            luckySpinDelegate = null;
                        });

                        name.Configure(kitty);
                    }
                } else {
                    AddLuckySpinItemToCollection();
                }

                canDestroy = true;
                Hide();
            });
        } else if (shopFurnitureItem != null) {
            ExplorationFurniturePanel furniturePanel = PanelManager.Instance.GetPanel<ExplorationFurniturePanel>();
            furniturePanel.Show(shopFurnitureItem, () => {
                if(luckySpinDelegate != null) {
                    luckySpinDelegate();
                }
                luckySpinDelegate = null;

                canDestroy = true;
                Hide();
            });
        }
    }

    /// <summary>
    /// Branches in order: common cat, rare KittyItem, furniture, hat. A common cat in lucky spin
    /// mode leaves for the free path before any coin check.
    /// </summary>
    private void AddToHouse() {
        MasterCamera.Instance.ReturnToPan(false);

        if (!foundRareCat && kitty != null) {
            if(isLuckySpin) {
                AddLuckySpinItemToHouse();
                return;
            }

            // Affordability is checked before the selector opens, and the coins are spent only
            // when a room is confirmed; if that spend fails, the cat goes to the collection
            // instead.
            if (!PlayerCurrency.Instance.CanSpendCoins(GetPlaceCatCost())) {
                Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, GetPlaceCatCost());
                return;
            }

            SelectRoom((room) => {
                if (PlayerCurrency.Instance.SpendCoins(GetPlaceCatCost(), PlayerCurrency.SpendTypes.PlaceCat)) {
                    if (room.HasAvailableRoom) {
                        kitty.owned = true;
                        kitty.placed = true;
                        kitty.roomNumber = room.RoomNumber;

                        PlayerKitties.Instance.SaveCats();

                        if(onCatAddedToCollection != null) {
                            MKLog.Log("AddToCollection delegate", "yellow");
                            onCatAddedToCollection(kitty);
                        }

                        GameObject newKitty = KittyGenerator.Instance.LoadKitty(kitty);
                        HouseController.Instance.AddCat(newKitty, room);

                        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement) {
                            MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
                        }

                        MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

                        // we don't want to ask if they want to change the custom user rare cat name
                        // but if a kitten common cat is added, we want it named!
                        if (kitty.rarity == KittyController.Rarity.Common) {
                            var namePanel = PanelManager.Instance.GetPanel<NamePanel>();
                            if (namePanel != null)
                                namePanel.Configure(kitty);
                        }

                    } else {
                        // When the room is full a limit message is shown whose callback runs
                        // AddToHouse again, so the player can try another room.
                        MessagePanel message = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
                        message.SetMessageDelegate(() => {
                            AddToHouse();
                        });
                    }
                } else {
                    AddToCollection();
                }

                PanelManager.Instance.HidePanel(typeof(MapPanel));
                canDestroy = true;
                Hide();
            }, () => {
                AddToCollection();
                PanelManager.Instance.HidePanel(typeof(MapPanel));
            });
        } else if (kittyItem != null) {
            if (!PlayerCurrency.Instance.CanSpendCoins(GetPlaceCatCost())) {
                Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, GetPlaceCatCost());
                return;
            }

            SelectRoom((room) => {
                if (PlayerCurrency.Instance.SpendCoins(GetPlaceCatCost(), PlayerCurrency.SpendTypes.PlaceCat)) {
                    if (room.HasAvailableRoom) {
                        // Registers the rare cat as placed in the chosen room, then builds its
                        // rig; the camera move is skipped when no rig comes back.
                        PlayerKitties.Instance.AddKittyToCollection(kittyItem, true, room.RoomNumber);
                        GameObject newKitty = kittyItem.AddKittyRig(room, true);

                        MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

                        // external story moment trigger
                        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddSpecialCatToHouse);

                        if (newKitty != null) {
                            MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
                        }
                    } else {
                        MessagePanel message = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
                        message.SetMessageDelegate(() => {
                            AddToHouse();
                        });
                    }
                } else {
                    PlayerKitties.Instance.AddKittyToCollection(kittyItem, false, string.Empty);
                }
                // Raised for every confirm outcome of the rare branch, even when the room was full
                // or the spend failed.
                if(onCatAddedToCollection != null) {
                    MKLog.Log("AddToCollection delegate", "yellow");
                    onCatAddedToCollection(kitty);
                }
                
                PanelManager.Instance.HidePanel(typeof(MapPanel));
                canDestroy = true;
                Hide();
            }, () => {
                // Cancel stores the rare cat unplaced without raising onCatAddedToCollection.
                PlayerKitties.Instance.AddKittyToCollection(kittyItem, false, string.Empty);
                PanelManager.Instance.HidePanel(typeof(MapPanel));
            });
        } else if (shopFurnitureItem != null) {
            // Furniture Found
            ExplorationFurniturePanel furniturePanel = PanelManager.Instance.GetPanel<ExplorationFurniturePanel>();
            furniturePanel.Show(shopFurnitureItem, () => {
                MKLog.Log("Furniture Placement Complete.");
                if(ItemManager.Instance.SelectedItem != null) {
                    SpecialEvent tier = SpecialEventManager.CurrentSpecialEvent;
                    if(tier != null) {
                        // Two separate ifs, but the categories differ, so at most one introduction
                        // runs per placement.
                        if (tier.EventCategory == SpecialEventManager.EventCategory.Halloween) {
                            ItemManager.Instance.IntroduceShopItem(KittyManager.Instance.Nosfurratu, ItemManager.Instance.SelectedItem);
                        } if (tier.EventCategory == SpecialEventManager.EventCategory.Christmas) {
                            ItemManager.Instance.IntroduceShopItem(KittyManager.Instance.SantaPaws, ItemManager.Instance.SelectedItem);
                        }
                    }
                }

                canDestroy = true; 
                Hide();
            });
        } else if (shopHatItem != null) {
            // Hat Found
            UseHat(shopHatItem);
        }
    }

    /// <summary>
    /// Waits two end-of-frames before entering the room camera and two more before starting
    /// placement; the completion delegate then hides the map and destroys the panel.
    /// </summary>
    private IEnumerator PlaceFurnitureItem(RoomManager room, ShopFurnitureItem item) {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterRoomCam(room, false);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ItemPlacement.Instance.SetCompletionDelegate(() => {
            PanelManager.Instance.HidePanel(typeof(MapPanel));
            canDestroy = true;
            Hide();
        });
        ItemPlacement.Instance.PlaceFurnitureItem(item, false);
    }

    /// <summary>
    /// In pan view with a room selector available, placement is deferred to the chosen room and the
    /// method returns. Otherwise only an item whose exact type is ShopFurnitureItem is placed
    /// directly, since GetType equality rejects subclasses.
    /// </summary>
    private void PlaceItem(ShopItem item) {
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan) {
            RoomSelectorPanel roomSelectorPanel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
            if (roomSelectorPanel != null) {
                roomSelectorPanel.Configure(true, forceAddToHouse);
                roomSelectorPanel.SetConfirmDelegate((room) => {
                    MasterCamera.Instance.StartCoroutine(PlaceFurnitureItem(room, item as ShopFurnitureItem));
                }, null);
                return;
            }
        }

        if (item.GetType() == typeof(ShopFurnitureItem)) {
            ItemPlacement.Instance.PlaceFurnitureItem((ShopFurnitureItem)item, false);
            PanelManager.Instance.HidePanel(typeof(MapPanel));
            Hide();
        }

        PanelManager.Instance.GetPanel<MapPanel>().Hide();
    }

    /// <summary>
    /// Hides without setting canDestroy, so the panel object is kept after a hat is used.
    /// </summary>
    private void UseHat(ShopHatItem hatItem) {
        HatManager.Instance.GiveHat(hatItem);

        if(hatFoundDelegate != null) {
            hatFoundDelegate();
        }

        PanelManager.Instance.HidePanel(typeof(MapPanel));
        Hide();
    }

    /// <summary>
    /// Halloween introduces the selected item with Nosfurratu and Christmas with SantaPaws; other
    /// categories do nothing.
    /// </summary>
    private void IntroduceShopItem(SpecialEventManager.EventCategory category) {
        switch(category) {
            case SpecialEventManager.EventCategory.Halloween:
                ItemManager.Instance.IntroduceShopItem(KittyManager.Instance.Nosfurratu, ItemManager.Instance.SelectedItem);
                break;
            case SpecialEventManager.EventCategory.Christmas:
                ItemManager.Instance.IntroduceShopItem(KittyManager.Instance.SantaPaws, ItemManager.Instance.SelectedItem);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Waits one end-of-frame before looking up the KittyController in the new kitty's children.
    /// </summary>
    IEnumerator SetCamNode(GameObject newKitty) {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>());
    }

    /// <summary>
    /// Only a common cat gets ownership changes here; the delegate runs for every lucky spin item,
    /// then is cleared.
    /// </summary>
    private void AddLuckySpinItemToCollection() {
        if(IsCommonCat) {
            kitty.owned = true;
            kitty.placed = false;

            PlayerKitties.Instance.SaveCats();

            MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);
        }

        if (luckySpinDelegate != null) {
            luckySpinDelegate();
        }
        luckySpinDelegate = null;
    }

    /// <summary>
    /// Lucky spin is checked first, so a lucky spin cat never takes the common branch. For a rare
    /// cat, kitty holds the same attributes as kittyItem.
    /// </summary>
    private void AddToCollection() {
        if(isLuckySpin) {
            AddLuckySpinItemToCollection();
        } else if (!foundRareCat && kitty != null) {
            kitty.owned = true;
            kitty.placed = false;
            PlayerKitties.Instance.SaveCats();

            MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

            if(onCatAddedToCollection != null) {
                MKLog.Log("AddToCollection delegate", "yellow");
                onCatAddedToCollection(kitty);
            }
        } else if (kittyItem != null) {
            PlayerKitties.Instance.AddKittyToCollection(kittyItem, false, string.Empty);

            MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

            // external story moment trigger
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToCollection);

            if(onCatAddedToCollection != null) {
                MKLog.Log("AddToCollection delegate", "yellow");
                onCatAddedToCollection(kitty);
            }
        }
    }
    #endregion
    
    #region Cost
    /// <summary>
    /// Looked up on every call, so the check in AddToHouse and the spend at confirm each read the
    /// current cost.
    /// </summary>
    private int GetPlaceCatCost() {
        return Utils.Currency.AddCatToHouseCost();
    }
    #endregion
    
    #region Force Add To House
    /// <summary>
    /// Only sets the flag; the button changes happen in OnShow.
    /// </summary>
    public void ForceAddToHouseNextShow() {
        forceAddToHouse = true;
    }

    /// <summary>
    /// Only the add-to-house button stays usable and pulses; the tutorial hand is stored so OnHide
    /// can clean it up.
    /// </summary>
    private void ForceAddToHouse() {
        addItemButton.Interactable = false;
        addToCollectionButton.Interactable = false;
        addToHouseButton.Interactable = true;
        addToHouseButton.Pulsing = true;
        
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(addToHouseButton.transform as RectTransform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }
    #endregion
    
    #region Force Add To Collection
    /// <summary>
    /// The reverse of forcing the house: the add-to-house button is turned off and the other two
    /// are enabled.
    /// </summary>
    private void ForceAddToCollection() {
        addItemButton.Interactable = true;
        addToCollectionButton.Interactable = true;
        addToHouseButton.Interactable = false;
    }
    #endregion

    /// <summary>
    /// Back is ignored, so the panel closes only through its own buttons and flows.
    /// </summary>
    public override void OnBackPressed() {}
}
