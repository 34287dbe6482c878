/*
 * Drives a quest details popup. Configure fills the title, description, rewards, up to two find
 * buttons and the skip button from a KittyQuest. SetProgress then sets the progress text, slider,
 * tick and the action button label. Configure stores the matched shop item, cat, location or
 * hardware in fields that SetProgress, OnActionButton and the find handlers read later, so it must
 * run before them. Button handlers hide the details popup and send the player to a room, the map,
 * the store, a cat selection, or a quest claim, skip or donation. A static one-shot flag lets
 * other code ask for a tutorial hand on the next configured popup.
 */
using TorvaRa;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static KittyCard;
using static KittyController;
using static KittyQuest;
using static MessagePanel;
using static PlayerCurrency;
using static QuestDetailsPopup;
using static QuestTypeSensitive;
using static ShopItemCost;
using static StoryMomentManager;
using Utils;

public class QuestDetailsPopup : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Pairs a find button with the image that shows the matched item's sprite. It is passed by
    /// value, but both members are references, so changes made through a copy reach the scene
    /// objects.
    /// </summary>
    [Serializable]
    struct FindButton
    {
        public KittyButton button;
        public ManagedImage image;
    }

    /// <summary>
    /// Tells which button the tutorial hand should tap on the next configured popup; None means no
    /// hand.
    /// </summary>
    public enum FTUHandTarget
    {
        None,
        Claim,
        Info
    }

    /// <summary>
    /// Template instantiated once per reward under rewardCollection.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField]
    private QuestRewardCell questReward;

    [Header("References")]
    [SerializeField]
    private TextMeshProUGUI questTitleBack;

    [SerializeField]
    private TextMeshProUGUI questTitle;

    [SerializeField]
    private TextMeshProUGUI questDescription;

    [SerializeField]
    private Slider progressSlider;

    [SerializeField]
    private TextMeshProUGUI progressBack;

    [SerializeField]
    private TextMeshProUGUI progress;

    [SerializeField]
    private Image tick;

    [SerializeField]
    private Transform rewardCollection;

    [SerializeField]
    private KittyButton skipButton;

    [SerializeField]
    private TextMeshProUGUI skipAmount;

    [SerializeField]
    private KittyButton actionButton;

    [SerializeField]
    private TextMeshProUGUI actionText;

    /// <summary>
    /// Configure fills the first two entries at most, so at least two entries are needed when a
    /// quest has two or more conditional strings.
    /// </summary>
    [SerializeField]
    private FindButton[] findButtons;

    [SerializeField]
    private KittyButton infoButton;

    [SerializeField]
    private GameObject storyChainProgressGroup;

    [SerializeField]
    private TextMeshProUGUI storyChainProgress;

    [SerializeField]
    private GameObject newBadge;

    // FTU tutorial hand, only when visible
    private TutorialHand tutorialHand;

    /// <summary>
    /// Reward cells created by PopulateRewards; ClearRewards empties it together with the children
    /// of rewardCollection.
    /// </summary>
    private List<QuestRewardCell> rewards;

    /// <summary>
    /// The shopItem, cat, location and hardware fields hold the last match made by
    /// ConfigureFindButton for each kind. Configure resets them to null, and every find and action
    /// handler reads them.
    /// </summary>
    private ShopItem shopItem;

    private CustomKittyAttributes cat;

    private LocationItem location;

    private MaterialItem hardware;

    /// <summary>
    /// Cached by OnEnable and used by OnActionButton to turn the popup position into a screen point
    /// for the claim.
    /// </summary>
    private Camera uiCamera;

    /// <summary>
    /// Static, so a request made while no popup exists still reaches the next Configure call;
    /// ShowFTUHandNow resets it after use.
    /// </summary>
    private static FTUHandTarget showFTUHand = FTUHandTarget.None;

    /// <summary>
    /// True for a Character quest while a story chain is active; it switches the title, the stage
    /// counter and OnTitlePressed to story behaviour.
    /// </summary>
    private bool storyMode = false;

    private bool[] canDestroyTexture;

    #endregion Variables

    #region Properties
    public KittyButton ActionButton
    {
        get
        {
            return actionButton;
        }
    }
    public KittyButton InfoButton
    {
        get
        {
            return infoButton;
        }
    }

    /// <summary>
    /// Set only by Configure; the other members read it and assume it is set.
    /// </summary>
    public KittyQuest Quest { get; private set; }

    #endregion Properties

    /// <summary>
    /// Returns null for a null or empty id, or when no owned kitty has that catId; null entries in
    /// the collection are skipped.
    /// </summary>
    private CustomKittyAttributes GetKitty(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return PlayerKitties.Instance.CatCollection.FirstOrDefault(kitty => kitty != null && kitty.catId == id);
    }

    private LocationItem GetLocation(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return LocationManager.Instance.GetLocationWithName(id);
    }

    /// <summary>
    /// Returns the first shop item whose ItemId matches, or null; a null or empty id returns null
    /// before any search.
    /// </summary>
    private ShopItem GetShop(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        
        return ItemManager.Instance.ShopItems.FirstOrDefault(item => item.ItemId == id);
    }
    /// <summary>
    /// Same lookup pattern as GetShop, over all hardware by ID.
    /// </summary>
    private MaterialItem GetHardware(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        
        return HardwareManager.Instance.AllHardware.FirstOrDefault(hardware => hardware.ID == id);
    }

    /// <summary>
    /// Fills the popup for one quest and leaves progress to SetProgress. The steps run in order:
    /// badge and title, rewards rebuilt, find state reset then filled, tutorial hand, story
    /// override of the title, then skip button and QuestTypeSensitive children. The quest must not
    /// be null, because its members are read before any null check.
    /// </summary>
    public void Configure(KittyQuest quest)
    {
        Quest = quest;

        if(newBadge != null)
        {
            newBadge.SetActive(!quest.Seen);
        }

        if (InfoButton != null)
        {
            InfoButton.gameObject.SetActive(quest.Seen);
        }

        string titleString;
        // FTU quests get a fixed title; other classes insert the class name into a localized
        // format string. Story mode below may replace either title.
        if (quest.QuestClass == QuestClasses.FTU)
        {
            titleString = Translation.Get("Panels/QuestPopupPanel/Title");
            questTitle.text = titleString;
            questTitleBack.text = titleString;
        } else
        {
            titleString = string.Format(Translation.Get("Panels/QuestPopupPanel/QuestDetailsPopUp/Title"), quest.QuestClass.ToString());
            questTitle.text = titleString;
            questTitleBack.text = titleString;
        }

        if (questDescription != null)
        {
            questDescription.text = quest.RequirementString;
        }

        // Configure rewards
        if (rewards != null)
        {
            // Cells from the previous quest are removed before new ones are added, so
            // reconfiguring does not stack rewards.
            ClearRewards();
        }
        PopulateRewards();

        canDestroyTexture = new bool[findButtons.Length];

        // Cleared before the find buttons are filled, so a match from the previous quest cannot
        // drive Go or Find for this one.
        shopItem = null;
        cat = null;
        location = null;
        hardware = null;

        // Clear old buttons
        for(int i = 0; i < findButtons.Length; i++)
        {
            // Every find button starts hidden; ConfigureFindButton shows only those with a match,
            // so unmatched strings leave their slot hidden.
            if(findButtons[i].button != null)
            {
                findButtons[i].button.gameObject.SetActive(false);
            }
        }

        string[] conditionalStrings = quest.GetConditionalStrings();
        
        if (conditionalStrings != null && conditionalStrings.Length > 0)
        {
            // At most two conditional strings are used. For example, four strings give count 2 and
            // only slots 0 and 1 are configured.
            int count = Mathf.Min(2, conditionalStrings.Length);
            for (int i = 0; i < count; i++)
            {
                // Listeners are removed before ConfigureFindButton adds one, so a reused button
                // fires one handler per click.
                findButtons[i].button.OnClickHandler.RemoveAllListeners();
                ConfigureFindButton(findButtons[i], conditionalStrings[i], i);
            }
        }

        if (infoButton != null)
        {
            // This runs after the Seen-based setting above, so the final visibility of the info
            // button depends only on the quest having a name.
            infoButton.gameObject.SetActive(quest != null && !string.IsNullOrEmpty(quest.QuestName));
        }

        // Uses a hand request made earlier through ShowFTUHandOnNext; ShowFTUHandNow resets the
        // flag, so the hand appears once.
        if(showFTUHand != FTUHandTarget.None)
        {
            ShowFTUHandNow();
        }

        storyMode = (quest.QuestClass == QuestClasses.Character && StoryChainController.Instance != null && StoryChainController.Instance.StoryChainActive);

        if (storyMode)
        {
            storyChainProgressGroup.gameObject.SetActive(true);
            // The stage is shown one-based. For example, CurrentStage 0 with TotalStages 5 reads
            // "1 / 5".
            storyChainProgress.text = string.Format("{0} / {1}", StoryChainController.Instance.CurrentStage + 1, StoryChainController.Instance.TotalStages);
            
            titleString = StoryChainController.Instance.ActiveChainDisplayName;
            questTitle.text = titleString;
            questTitleBack.text = titleString;
        } else
        {
            storyChainProgressGroup.gameObject.SetActive(false);
        }

        // The gem amount is shown even when the button ends up hidden.
        skipAmount.text = string.Format("{0}", quest.Tier.SkipCost.amount);

        // Allow using gems, but animate
        skipButton.Interactable = true;

        // Show skip button unless it's a daily or FTU quest
        bool showSkip;

        // A complete quest keeps the skip button only if it can be skipped on claim. Example: a
        // complete Daily is hidden, and so is a complete non-Daily quest without SkipOnClaim. An
        // incomplete quest shows the button for every class except Daily and FTU.
        if (quest.IsComplete)
        {
            showSkip = (quest.QuestClass != QuestClasses.Daily && quest.QuestClass != QuestClasses.FTU && Quest.CanSkipOnClaim == KittyQuestSkippable.Skippable.SkipOnClaim);
        } else
        {
            showSkip = (quest.QuestClass != QuestClasses.Daily && quest.QuestClass != QuestClasses.FTU);
        }

        // A skip cost of currency type None hides the button whatever the class or state.
        if (quest.Tier.SkipCost.type == Reward.CurrencyTypes.None)
        {
            showSkip = false;
        }

        skipButton.gameObject.SetActive(showSkip);

        // Inactive children are included, so hidden story or normal elements also switch when the
        // mode changes.
        QuestTypeSensitive[] objects = GetComponentsInChildren<QuestTypeSensitive>(true);
        if (objects != null)
        {
            foreach (QuestTypeSensitive obj in objects)
            {
                if (obj != null)
                {
                    obj.SetType(storyMode ? QuestTypeSensitive.Type.Story : QuestTypeSensitive.Type.Normal);
                }
            }
        }
    }

    /// <summary>
    /// Attaches a looping tap hand to the Claim or Info button, then clears the request. With None
    /// nothing is created, but the reset still runs.
    /// </summary>
    public void ShowFTUHandNow()
    {
        if(showFTUHand == FTUHandTarget.Claim)
        {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(actionButton.transform as RectTransform, 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        } else if(showFTUHand == FTUHandTarget.Info)
        {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(infoButton.transform as RectTransform, 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        }

        showFTUHand = FTUHandTarget.None;
    }

    /// <summary>
    /// Tries the id as a shop item, then a cat, then a location, then hardware. The first match
    /// sets its field, sets the sprite, wires the handler and shows the button, then returns. Cats
    /// use OnFind; the other kinds use OnFindFurniture. With two strings of the same kind, the
    /// second overwrites the field, so both buttons act on the second match.
    /// </summary>
    private void ConfigureFindButton(FindButton findButton, string item, int index)
    {
        // need little sprites from item manager
        findButton.image.preserveAspect = true;

        // A null or empty id, or one matching none of the four kinds, leaves the button hidden
        // with no listener.
        if (!string.IsNullOrEmpty(item))
        {
            // Cases: Furniture, Cat, Location, Hardware
            object temp;

            // check furniture id first
            temp = GetShop(item);

            if (temp != null)
            {
                shopItem = (ShopItem)temp;
                if (shopItem != null)
                {
                    findButton.image.SetSprite(ManagedSprite.GetParameterWrapper(shopItem, true));
                    findButton.button.OnClickHandler.AddListener(OnFindFurniture);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }

            // check cat id collection
            temp = GetKitty(item);

            if (temp != null)
            {
                cat = (CustomKittyAttributes)temp;
                if (cat != null)
                {
                    findButton.image.SetSprite(ManagedSprite.GetParameterWrapper(cat, true));
                    findButton.button.OnClickHandler.AddListener(OnFind);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }

            // location
            temp = GetLocation(item);

            if (temp != null)
            {
                location = (LocationItem)temp;
                if (location != null)
                {
                    findButton.image.SetSprite(ManagedSprite.GetParameterWrapper(location, false));
                    findButton.button.OnClickHandler.AddListener(OnFindFurniture);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }

            // hardware, placeholder
            temp = GetHardware(item);

            if (temp != null)
            {
                hardware = (MaterialItem)temp;
                if (hardware != null)
                {
                    findButton.image.SetSprite(ManagedSprite.GetParameterWrapper(hardware));
                    findButton.button.OnClickHandler.AddListener(OnFindFurniture);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Looks up the camera once: the world camera of the parent canvas when there is one, otherwise
    /// Camera.main.
    /// </summary>
    private void OnEnable()
    {
        if (uiCamera == null)
        {
            Canvas canvas = transform.GetComponentInParent<Canvas>(true);
            if (canvas != null)
            {
                uiCamera = canvas.worldCamera ?? Camera.main;
            }
            else
            {
                uiCamera = Camera.main;
            }
        }
    }

    /// <summary>
    /// Blanks the find button sprites and removes any tutorial hand, so a hidden popup keeps
    /// neither.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; i < findButtons.Length; ++i)
        {
            findButtons[i].image.SetSpriteAsTransparent();
        }
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Depends on Configure having run for the current Quest, because HasGoAction reads the find
    /// fields Configure sets. A progress of 0.456 shows "46%", since the format rounds to a whole
    /// number.
    /// </summary>
    public void SetProgress()
    {
        // set progress display and the buttons to claim or check
        string progStr = Quest.IsComplete ? Translation.Get("Panels/Common/Term/Completed") :
            string.Format("{0:0}%", Quest.Progress * 100);
        progress.text = progStr;
        progressBack.text = progStr;

        if (progressSlider != null)
        {
            progressSlider.value = Quest.Progress;
        }

        if (tick != null)
        {
            tick.gameObject.SetActive(Quest.IsComplete);
        }

        // Three states: complete gives an enabled Claim; incomplete with a Go target or
        // SkipOnClaim gives an enabled Go; anything else gives a disabled Claim.
        if (Quest.IsComplete)
        {
            actionButton.Interactable = true;
            actionText.text = Translation.Get("Panels/Common/Term/Claim");
        }
        else if (HasGoAction() || Quest.CanSkipOnClaim == KittyQuestSkippable.Skippable.SkipOnClaim)
        {
            actionButton.Interactable = true;
            actionText.text = Translation.Get("Panels/Common/Term/Go");
        }
        else
        {
            actionText.text = Translation.Get("Panels/Common/Term/Claim");
            actionButton.Interactable = false;
        }

        // Computed like storyMode in Configure, but read again here so the current story chain
        // state is used.
        bool isStory = Quest.QuestClass == QuestClasses.Character && StoryChainController.Instance != null && StoryChainController.Instance.StoryChainActive;

        // Runs only for complete quests outside FTU, Daily and story chains. It overrides the skip
        // button state from Configure by tying it only to SkipOnClaim.
        if (IsCharacterQuestComplete(Quest, isStory))
        {
            if (skipButton != null)
            {
                if (Quest.CanSkipOnClaim == KittyQuestSkippable.Skippable.SkipOnClaim) {
                    skipButton.Interactable = true;
                    skipButton.gameObject.SetActive(true);
                } else
                {
                    skipButton.Interactable = false;
                    skipButton.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Returns true for any complete quest whose class is neither FTU nor Daily and which is not in
    /// an active story chain; the class need not be Character.
    /// </summary>
    private bool IsCharacterQuestComplete(KittyQuest quest, bool isStoryChain)
    {
        return quest.IsComplete && (quest.QuestClass != QuestClasses.FTU && quest.QuestClass != QuestClasses.Daily && !isStoryChain);
    }

    /// <summary>
    /// Destroys every child of rewardCollection, not only the cells in the list. Unity's Destroy
    /// runs at the end of the frame, so the old cells stay in the hierarchy until then.
    /// </summary>
    private void ClearRewards()
    {
        foreach (Transform child in rewardCollection)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        rewards.Clear();
    }

    /// <summary>
    /// Adds one cell per reward of the current tier, in order. The amount uses the "n0" format, so
    /// 1500 shows as "1,500" under a culture with comma grouping.
    /// </summary>
    private void PopulateRewards()
    {
        if (rewards == null)
        {
            rewards = new List<QuestRewardCell>();
        }

        foreach (Reward.QuestReward reward in Quest.Tier.Reward.Rewards)
        {
            QuestRewardCell newReward = Instantiate(questReward, rewardCollection);
            if (newReward != null)
            {
                newReward.QuestReward = reward;
                newReward.Amount.text = reward.amount.ToString("n0");
                rewards.Add(newReward);
            }

        }
    }

    /// <summary>
    /// Does nothing without a map panel. A null location opens the map plainly. An already visible
    /// map zooms to the location; otherwise the map opens focused on it.
    /// </summary>
    private void ShowMap(LocationItem location)
    {
        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        if (mapPanel == null)
        {
            return;
        }

        if (location == null)
        {
            mapPanel.Show();
            return;
        }

        // If already visible, just zoom to to it
        if (mapPanel.gameObject.activeSelf && location != null)
        {
            MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location));
        } else if (location != null)
        {
            mapPanel.ShowWithLocation(location);
        } else
        {
            mapPanel.Show();
        }
    }

    /// <summary>
    /// Needs cat to be set. An exploring cat opens the map at the location field, which may be null
    /// and then opens the plain map. Otherwise the kitty camera follows the cat if it is in a room.
    /// Failing both, the cat collection opens.
    /// </summary>
    private void FindCat()
    {
        // if in exploration, show in exploration
        // check kitty controller too
        if (cat.exploring)
        {
            ShowMap(location);
            return;
        }

        // look in current house
        GameObject kitty = HouseController.Instance.FindCatInRooms(cat.catId);
        // The camera needs a KittyController from the found object or one of its children.
        if (kitty != null)
        {
            MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>(), false);
            return;
        }

        // doesn't have it, send to collection?
        InventoryCatCollectionPanel collectionPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if (collectionPanel != null)
        {
            collectionPanel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection, null);
        }
    }

    /// <summary>
    /// Looks for the item in the rooms first. If none is found, a findable furniture item opens the
    /// map at its location, and any other item opens the store with that item selected. Both
    /// fallback paths hide the details popup.
    /// </summary>
    private void FindFurniture()
    {
        if (shopItem == null)
        {
            return;
        }

        // check houses for room
        bool found = false;
        // The first room holding the item becomes the current room and the camera returns to it;
        // later rooms are not checked.
        foreach (RoomManager roomManager in HouseController.Instance.AllRooms())
        {
            if (roomManager == null)
            {
                continue;
            }

            // look for furniture
            FurnitureItem furnitureItem = roomManager.GetFurnitureWithId(shopItem.ItemId);
            if (furnitureItem != null)
            {
                found = true;
                UnityEngine.Debug.LogFormat("@@@ {0} found in {1}, {2}", shopItem.ItemName, roomManager.RoomNumber, roomManager.Name);
                HouseController.Instance.CurrentRoom = roomManager;
                MasterCamera.Instance.ReturnToRoom(false);
                return;
            }
        }

        if (!found)
        {
            // Pull up store... or map if area
            ShopFurnitureItem furnitureShopItem = shopItem as ShopFurnitureItem;
            // A findable item with no known location skips the map but still hides the popup and
            // returns without opening the store.
            if (furnitureShopItem != null && furnitureShopItem.IsFindable)
            {
                LocationItem e = ItemManager.Instance.FindLocationForItem(furnitureShopItem);
                if (e != null)
                {
                    ShowMap(e);
                }

                Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().HideDetails(true);
                return;
            }

            // Just open store, will find it or warn
            StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
            if (storePanel != null)
            {
                storePanel.ShowWithSelectedItem(shopItem);
            }
        }

        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().HideDetails(true);
    }

    /// <summary>
    /// Hides the popup and closes an open map before FindCat, so a map that FindCat opens is not
    /// closed straight after.
    /// </summary>
    public void OnFind()
    {
        QuestPopupPanel popup = GetComponentInParent<QuestPopupPanel>();
        if (popup != null)
        {
            popup.HideDetails(true);
        }

        // Returns false when no map was open.
        CloseMapPanel(false);

        if (cat != null)
        {
            FindCat();
            return;
        }
    }

    /// <summary>
    /// Returns true only when an active map panel was closed; a missing PanelManager or an inactive
    /// map returns false.
    /// </summary>
    private bool CloseMapPanel(bool hideMysteryIsland = false)
    {
        if (PanelManager.Instance == null)
        {
            return false;
        }

        MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
        if (mapPanel != null && mapPanel.isActiveAndEnabled)
        {
            if (hideMysteryIsland)
            {
                HideMysteryIslandMap(mapPanel);
            }
            mapPanel.CloseMap();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the island map was visible and got hidden. Without an argument, it
    /// asks the panel manager for the map panel.
    /// </summary>
    private bool HideMysteryIslandMap(MapPanel mapPanel = null)
    {
        if (mapPanel == null)
        {
            mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
        }

        if (mapPanel != null && mapPanel.IslandMap.gameObject.activeSelf)
        {
            mapPanel.HideMysteryIsland();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Acts on the first set field, in the order shop item, location, hardware. For a shop item the
    /// map is closed after FindFurniture, which can close the map FindFurniture just opened for a
    /// findable item.
    /// </summary>
    public void OnFindFurniture()
    {
        QuestPopupPanel popup = GetComponentInParent<QuestPopupPanel>();
        if (popup != null)
        {
            popup.HideDetails(true);
        }

        if (shopItem != null)
        {
            FindFurniture();
            CloseMapPanel(false);
        }
        else if (location != null)
        {
            ShowMap(location);
        }
        else if (hardware != null)
        {
            // show storage panel
            Singleton<PanelManager>.Instance.ShowPanel(typeof(StorageInfoPanel));
            CloseMapPanel(false);
        }
    }

    private KittyQuestTier.Skip GetSkipCost()
    {
        return Quest.Tier.SkipCost;
    }

    /// <summary>
    /// The details popup is hidden first, then one action runs in priority order: claim if
    /// complete, donate for the three donation quest types, then cat in house, furniture, location,
    /// kitty giveaway, and finally the generic map.
    /// </summary>
    public void OnActionButton()
    {
        QuestPopupPanel popup = GetComponentInParent<QuestPopupPanel>();
        if (popup != null)
        {
            popup.HideDetails(true);
        }

        if (Quest == null)
        {
            return;
        }

        // Have to claim it
        if (Quest.IsComplete)
        { 
            // Claim uses the slot id and the popup's screen position from the camera cached in
            // OnEnable.
            Singleton<KittyQuestManager>.Instance.ClaimQuest(Quest.QuestSlotID, uiCamera.WorldToScreenPoint(transform.position));
            return;
        }

        // Special cases: Donations (time gated)

        if(Quest is HardwareRequestQuestFactory.HardwareRequestQuest)
        {
            (Quest as HardwareRequestQuestFactory.HardwareRequestQuest).TryDonate();
            return;
        }
        
        if(Quest is CurrencyRequestQuestFactory.CurrencyRequestQuest)
        {
            (Quest as CurrencyRequestQuestFactory.CurrencyRequestQuest).TryDonate();
            return;
        }
        
        if (Quest is FurnitureGiveawayQuestFactory.FurnitureGiveawayQuest)
        {
            (Quest as FurnitureGiveawayQuestFactory.FurnitureGiveawayQuest).TryDonate();
            return;
        }

        // Known cat in a door? Show in Cat collection
        if (cat != null && cat.IsInHouse)
        {
            // Only cats that are in a house take this path; other matched cats fall through to the
            // checks below.
            OnFind();
            return;
        }

        // Known furniture
        if (shopItem != null)
        {
            FindFurniture();
            return;
        }

        // Goto exploration to find map or singular location
        if (location != null)
        {
            MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            // Zooms when the map is already visible, otherwise opens it at the location.
            if (mapPanel.gameObject.activeSelf)
            { 
                MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location));
            } else if (mapPanel != null)
            {
                mapPanel.ShowWithLocation(location);
            }
            return;
        }

        if (Quest is KittyGiveawayQuestFactory.KittyGiveawayQuest)
        {
            CatSelectForGiveaway();
            return;
        }

        // No action, just generic exploration
        StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(AnytimeMomentTriggers.GiveawayGeneric);
        // Fallback when nothing matched: triggers the generic giveaway story moment, then opens
        // the map.
        Singleton<PanelManager>.Instance.GetPanel<MapPanel>().Show();
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the cat counts only when it is in a house, while
    /// any shop item or location counts on its own. Hardware alone is not a Go action.
    /// </summary>
    private bool HasGoAction()
    {
        // has something to use for "GO"
        return cat != null && cat.IsInHouse || shopItem != null || location != null || IsActionableQuest();
    }

    /// <summary>
    /// True for the four quest types that OnActionButton handles by donation or cat selection;
    /// these get Go even without a matched item.
    /// </summary>
    private bool IsActionableQuest()
    {
        if (Quest == null)
        {
            return false;
        }

        return (Quest is KittyGiveawayQuestFactory.KittyGiveawayQuest || Quest is HardwareRequestQuestFactory.HardwareRequestQuest || Quest is CurrencyRequestQuestFactory.CurrencyRequestQuest || Quest is FurnitureGiveawayQuestFactory.FurnitureGiveawayQuest);
    }

    /// <summary>
    /// Asks for confirmation before any gems are spent. On confirm, the cost is read again and
    /// checked against the player's gems; if they are enough, a skip request is sent, otherwise the
    /// cannot-afford flow runs. Cancel only logs.
    /// </summary>
    public void OnSkip()
    {
        int gemCost = GetSkipCost().amount;

        MessagePanel panel = ShowMessage(MessagePanel.MessageType.SkipQuestConfirm, new string[1] { gemCost.ToString() });
        panel.SetItemButton(panel.GemSprite, Translation.Get("Panels/Common/Term/SKIP"), gemCost);
        panel.SetMessageDelegate(
            delegate
            {
                MKLog.Log("Skip action confirmed.");

                // The skip itself waits for the quest manager's response; nothing here changes the
                // quest.
                if (PlayerCurrency.Instance.CanSpendGems(GetSkipCost().amount))
                {
                    // Send request, awaits confirmation
                    Singleton<KittyQuestManager>.Instance.SkipQuest(Quest.QuestSlotID);

                } else
                {
                    Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, GetSkipCost().amount);
                }
            },
            delegate
            {
                MKLog.Log("Skip action cancelled.");
            });
    }

    /// <summary>
    /// Records the target for the next Configure or ShowFTUHandNow call, whichever comes first.
    /// </summary>
    public static void ShowFTUHandOnNext(FTUHandTarget target)
    {
        showFTUHand = target;
    }

    /// <summary>
    /// Shows the quest name as the title and the helper info as the body; a quest without a name
    /// shows nothing.
    /// </summary>
    public void OnInfoPressed()
    {
        if (Quest != null && !string.IsNullOrEmpty(Quest.QuestName))
        {
            MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, new string[2] { Quest.QuestName, Quest.QuestHelperInfo });
        }
    }

    /// <summary>
    /// In story mode with an active chain, hides the popup and opens the story overview; otherwise
    /// it behaves like dismiss.
    /// </summary>
    public void OnTitlePressed()
    {
        if (storyMode && StoryChainController.Instance.ActiveChain != null)
        {
            PanelManager.Instance.GetPanel<QuestPopupPanel>().HideDetails(true);
            PanelManager.Instance.GetPanel<StoryOverviewPanel>().ConfigureAndShow(StoryChainController.Instance.ActiveChain);
            return;
        }

        OnDismissPressed();
    }

    /// <summary>
    /// Hides the popup through the panel manager's QuestPopupPanel rather than a parent lookup.
    /// </summary>
    public void OnDismissPressed()
    {

        PanelManager.Instance.GetPanel<QuestPopupPanel>().HideDetails(true);
    }

    /// <summary>
    /// Only valid when Quest is a kitty giveaway quest, since the cast result is used without a
    /// null check.
    /// </summary>
    public void CatSelectForGiveaway()
    {
        KittyGiveawayQuestFactory.KittyGiveawayQuest kittyQuest = Quest as KittyGiveawayQuestFactory.KittyGiveawayQuest;
        // Opens a selection of exactly one cat, filtered by the quest's IsCatValid check.
        CatSelectionPanel.SelectCats(Translation.Get("Panels/Common/Term/Select"), 1, true, kittyQuest.IsCatValid, null, (CustomKittyAttributes[] selected) =>
        {
            // Hands over the cat only when exactly one non-null cat comes back; a cancelled or
            // empty selection does nothing.
            if (selected != null && selected.Length == 1 && selected[0] != null)
            {
                kittyQuest.GiveawayKitty(selected[0]);
            }
        });
    }
}
