/*
 * Runs the house scene as a single shared instance. It owns the rooms found under one root
 * transform and keeps per-room renovation data in pref dictionaries keyed by room number. It also
 * places and removes cat objects and switches cats, furniture and info panels on or off per room.
 * Awake sets Instance, creates the DataController and starts the StateMachine in LoadingState.
 * Start then calls LoadHouse, which restores player data and launches RunPostLoad, and RunPostLoad
 * moves the machine to MinoLioInitializeState. Update advances the machine about every 0.3
 * seconds, and the offer, reward and gift box checks set public flags or show panels.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using Helpers;

///-------------------------------------------------------------------------------------------------
/// <summary>   House controller. </summary>
///-------------------------------------------------------------------------------------------------

public class HouseController : MonoBehaviour 
{
    public delegate void FoundDelegate();

    /// <summary>   The found delegate. </summary>
    public FoundDelegate foundDelegate;

    //  KEYS FOR USING OBSERVABLE PREFS.
    private const string renovatedRoomsKey = "HouseController_RenovatedRooms_";
    /// <summary>
    /// Each prefix is passed to one ObservablePrefDictionary below, and that dictionary is indexed
    /// by room number, so every room gets its own stored start time, player age and session count.
    /// </summary>
    private const string renovateStartTimeKey = "HouseController_RenovationStart_";
    private const string renovateStartPlayerAge = "HouseController_RenovationStartPlayerAge_";
    private const string renovateStartPlayerSessions = "HouseController_RenovationStartPlayerSessions_";

    /// <summary>
    /// Serialized list that LoadHouse extends from the saved renovation flags and SetRenovatedRoom
    /// appends to. FindCatInRooms and FindRoomWithCat search only these rooms, so cats in rooms
    /// missing from this list are never found.
    /// </summary>
    [SerializeField]
    private List<RoomManager> roomsRenovated;
    public List<RoomManager> RoomsRenovated
    {
        get { return roomsRenovated; }
    }

    [SerializeField]
    private GameObject roof;
    public GameObject Roof
    {
        get { return roof; }
    }

    [SerializeField]
    private Transform houseDecorations = null;
    public Transform HouseDecorations
    {
        get { return houseDecorations; }
    }

    /// <summary>
    /// Written only by the CurrentRoom setter and only with a non-null room, so it keeps the last
    /// real room after CurrentRoom is set back to null.
    /// </summary>
    public RoomManager LastVisitedRoom { get; private set; }

    private RoomManager currentRoom = null;
    public RoomManager CurrentRoom
    {
        get { return currentRoom; }
        set 
        { 
            currentRoom = value; 
            if(currentRoom != null) LastVisitedRoom = currentRoom;
        }
    }

    /// <summary>
    /// Resolved through GetRoom on every read, so it is null whenever no RoomManager under
    /// roomTransform has the RoomNumber "R01".
    /// </summary>
    public RoomManager DefaultRoom
    {
        get { return GetRoom(LivingRoomR01Identifier); }
    }

    [SerializeField]
    private ItemPlacement itemPlacement;
    public ItemPlacement ItemPlacement 
    { 
        get { return itemPlacement; }
    }

    /// <summary>
    /// Root that AllRooms and GetRoom search with GetComponentsInChildren. Each keeps its own cache
    /// built on first use, so RoomManagers added under this transform later are not seen by either.
    /// </summary>
    [SerializeField]
    private Transform roomTransform;

    //  MATERIALS USED FOR DECORATING UNLOCKED ROOMS.
    [SerializeField]
    private Material lockedMaterial;
    public Material LockedMaterial 
    {
        get { return lockedMaterial; }
    }
    [SerializeField]
    private Material unlockedMaterial;
    public Material UnlockedMaterial 
    {
        get { return unlockedMaterial; }
    }

    /// <summary>
    /// Set by HideFurnitureOutsideRoom so a repeated call for the same room does nothing. It is
    /// cleared only when HideAllFurniture is called with true.
    /// </summary>
    private RoomManager lastRevealedRoom = null;
    public RoomManager LastRevealedRoom
    {
        get { return lastRevealedRoom; }
    }

    /// <summary>
    /// Awake sets this flag and the two other deal flags to true. CanShowSpecialCatKolaOfferAgain
    /// sets the Kola flag, and PresentDailyRewards sets ShowDailyRewardsPanel. They are hidden in
    /// the inspector, so their values come only from code.
    /// </summary>
    [HideInInspector]
    public bool ShowSpecialDealPanel = false;

    [HideInInspector]
    public bool ShowEventDealPanel = false;

    [HideInInspector]
    public bool ShowSpecialKolaDealPanel = false;

    [HideInInspector]
    public bool ShowDailyRewardsPanel = false;

    /// <summary>   Returns whether the passive rewards are being collected at the moment or not. </summary>
    public bool IsCollectingPassiveRewards
    {
        // True only when the manager exists, its collection exists and the collection has at least
        // one entry; a null manager or collection counts as not collecting.
        get { return PassiveRewardsManager.Instance != null &&
                     PassiveRewardsManager.Instance.PassiveRewardsCollection != null &&
                     PassiveRewardsManager.Instance.PassiveRewardsCollection.Count > 0; }
    }

    public bool IsProcessingAction
    {
        get
        {
            // The && binds tighter than ||, so the stored anytime group adds to the result only
            // when the key exists and holds a non-empty string. This gives the same result as
            // IsProcessing(false).
            return Utils.General.IsProcessingAction() ||
                   MKPlayerPrefs.HasKey("Story_Moment_Current_AnyTime_Group") &&
                   !string.IsNullOrEmpty(MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty));
        }
    }

    /// <summary>
    /// With omitAnytimeMomentCheck set to true, only Utils.General.IsProcessingAction is consulted
    /// and a pending anytime story moment is ignored.
    /// </summary>
    public bool IsProcessing (bool omitAnytimeMomentCheck = false)
    {
        bool isProcessing = Utils.General.IsProcessingAction();

        if (!omitAnytimeMomentCheck)
        {
            isProcessing = isProcessing || (MKPlayerPrefs.HasKey("Story_Moment_Current_AnyTime_Group") &&
                                            !string.IsNullOrEmpty(MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty)));
        }

        return isProcessing;
    }

    public DateTime LastQuestPanelOpenedDate { get; set; }

    /// <summary>
    /// Assigned in Awake and set to null in OnDestroy. A second HouseController waking later would
    /// replace the reference.
    /// </summary>
    public static HouseController Instance { get; private set; }

    /// <summary>
    /// The default false means a room number that was never written reads as not renovated. Start
    /// times default to DateTime.MinValue, and ages and session counts default to 0.
    /// </summary>
    readonly ObservablePrefDictionary<ObservablePrefBool, bool> renovatedRoomsDict = new ObservablePrefDictionary<ObservablePrefBool, bool>(renovatedRoomsKey, false);

    readonly ObservablePrefDictionary<ObservablePrefDateTime, DateTime> renovateStartTimeDict = new ObservablePrefDictionary<ObservablePrefDateTime, DateTime>(renovateStartTimeKey, DateTime.MinValue);

    /// <summary>
    /// SetRenovatedRoom subtracts the value stored here from the current days played. If nothing
    /// was stored for the room, the default 0 makes the reported age equal the player's total days
    /// played.
    /// </summary>
    readonly ObservablePrefDictionary<ObservablePrefInt, int> renovateStartPlayerAgeDict = new ObservablePrefDictionary<ObservablePrefInt, int>(renovateStartPlayerAge, 0);
    public ObservablePrefDictionary<ObservablePrefInt, int> RenovateStartPlayerAgeDict
    {
        get { return renovateStartPlayerAgeDict; }
    }

    readonly ObservablePrefDictionary<ObservablePrefInt, int> renovateStartPlayerSessionsDict = new ObservablePrefDictionary<ObservablePrefInt, int>(renovateStartPlayerSessions, 0);
    public ObservablePrefDictionary<ObservablePrefInt, int> RenovateStartPlayerSessionsDict
    {
        get { return renovateStartPlayerSessionsDict; }
    }

    [HeaderAttribute("FTU")]
    [SerializeField]
    private TutorialRoom tutorialRoom;
    public TutorialRoom TutorialRoom
    {
        get { return tutorialRoom; }
    }

    [SerializeField]
    private NewCatRoom newCatRoom;
    public NewCatRoom NewCatRoom
    {
        get { return newCatRoom;  }
    }

    [SerializeField]
    private PendingManager pendingManager;
    public PendingManager PendingManager
    {
        get { return pendingManager; }
    }

    /// <summary>
    /// The debug menu sets these flags and PresentDailyRewards reads them. The next-reward flag
    /// resets itself after one use, while the all-rewards flag stays set for the life of this
    /// object.
    /// </summary>
    bool debugForceAllDailyRewards = false;
    bool debugForceNextDailyReward = false;
    /// <summary>
    /// Seconds accumulated by Update since the state machine last ticked.
    /// </summary>
    float stateMachineUpdateTimer = 0;
    /// <summary>
    /// Built once by AllRooms and never rebuilt.
    /// </summary>
    List<RoomManager> allRooms;

    public bool FtuReadyToRenovateFY02;

    public DataController DataController { get; private set; }

    public bool ShowPassiveRewards { get; set; }

    /// <summary>
    /// SetRenovatedRoom raises this event only when a room's stored flag changes from false to
    /// true, so renovating the same room again does not raise it.
    /// </summary>
    public delegate void RoomRenovatedDelegate(string roomID);
    public event RoomRenovatedDelegate onRoomRenovated;

    //Room_ID related
    public string LivingRoomR01Identifier { get { return "R01"; } }
    /// <summary>
    /// These identifiers are compared by exact string with RoomManager.RoomNumber in GetRoom, with
    /// level data in IsRoomLocked and with the room passed to RoomIntroduction.
    /// </summary>
    public string MasterBedroomR02Identifier { get { return "R02"; } }
    public string MusicRoomR03Identifier { get { return "R03"; } }
    public string BallroomR04Identifier { get { return "R04"; } }
    public string FamilyRoomR05Identifier { get { return "R05"; } }
    public string Bedroom2R06Identifier { get { return "R06"; } }
    public string LibraryR07Identifier { get { return "R07"; } }
    public string DiningRoomR08Identifier { get { return "R08"; } }
    public string BilliardRoomR09Identifier { get { return "R09"; } }
    public string StudyR10Identifier { get { return "R10"; } }
    public string Bedroom4R11Identifier { get { return "R11"; } }
    public string ToyRoomR12Identifier { get { return "R12"; } }
    public string BackPorchR13Identifier { get { return "R13"; } }
    public string LaundryRoomR14Identifier { get { return "R14"; } }
    public string Bedroom3R15Identifier { get { return "R15"; } }
    public string Bedroom5R16Identifier { get { return "R16"; } }
    public string PlayRoomR17Identifier { get { return "R17"; } }
    public string GrandEntraceFY01Identifier { get { return "FY01"; } }
    public string TerracedGardenFY02Identifier { get { return "FY02"; } }
    public string RoseGardenFY03Identifier { get { return "FY03"; } }
    public string FormalLawnFY04Identifier { get { return "FY04"; } }
    public string PicnicGroundsFY05Identifier { get { return "FY05"; } }
    public string OrchardFY06Identifier { get { return "FY06"; } }
    public string ArboretumFY07Identifier { get { return "FY07"; } }
    /// <summary>
    /// Created in Awake and ticked by Update. It is moved to MinoLioInitializeState after
    /// RunPostLoad and again whenever the application resumes or regains focus.
    /// </summary>
    public StateMachine StateMachine { get; private set; }
    public StateMachine FtuStateMachine { get; set; }

    private void Awake()
    {
        // Instance is set before anything else runs, so code started from the rest of Awake and
        // from later callbacks can already reach this controller.
        Instance = this;
        DataController = new DataController();
        MKAudioManager.PlayMusic("Background", Utils.SoundLibraries.Music, 1, 1, true, MKAudioManager.FadeTypes.FadeOutFadeIn);
        ShowSpecialDealPanel = true;
        ShowSpecialKolaDealPanel = true;
        ShowEventDealPanel = true;

        // Debug entries are registered before the state machine starts, so they are available from
        // the loading state onward.
        ConfigureDebugMenus();

        StateMachine = new StateMachine();
        this.StateMachine.ChangeState(new LoadingState());
    }

    /// <summary>
    /// Walks every reward giver of the current special event and counts owned cats, owned furniture
    /// and unlocked hats. Other reward types add nothing, and the method returns 0 when no event is
    /// running.
    /// </summary>
    private int OwnedEventItemsCount()
    {
        //Count how many items from the current special event have been bought
        SpecialEvent current = SpecialEventManager.CurrentSpecialEvent;
        if (current == null) return 0;

        int ownedItemsCount = 0;
        SpecialEventReward reward;
        foreach (SpecialEventRewardGiver eventGiver in current.SpecialRewardGivers)
        {
            reward = eventGiver.SpecialEventReward;
            switch (reward.GetReward().type)
            {
                case PlayerReward.Reward.Cat:
                    KittyItem kitty = reward.RewardItem as KittyItem;
                    // An owned cat whose item is a gift box item is not counted.
                    if (kitty != null && PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId)
                                      && !kitty.IsGiftBoxItem) ownedItemsCount++;
                    break;
                case PlayerReward.Reward.Furniture:
                    ShopFurnitureItem furniture = reward.RewardItem as ShopFurnitureItem;
                    if (furniture != null && ItemManager.Instance.GetItemOwned(furniture.ItemId)) ownedItemsCount++;
                    break;
                case PlayerReward.Reward.Hat:
                    ShopHatItem hat = reward.RewardItem as ShopHatItem;
                    if (hat != null && HatManager.Instance.IsHatUnlocked(hat)) ownedItemsCount++;
                    break;
            }
        }
        return ownedItemsCount;
    }

    /// <summary>
    /// Number of progress steps needed to fill each gift tier. Any tier value other than the three
    /// listed returns 0.
    /// </summary>
    public int BarsToUnlock(GiftBoxData giftBoxProgress)
    {
        switch (giftBoxProgress.gift)
        {
            case GiftBoxProgressBar.Gift.Small:
                return 3;
            case GiftBoxProgressBar.Gift.Medium:
                return 4;
            case GiftBoxProgressBar.Gift.Large:
                return 7;
            default:
                return 0;
        }
    }
    /// <summary>
    /// Rebuilds gift box progress from the owned event items and overwrites the saved JSON when the
    /// result differs. Nothing happens if the pref key has never been written.
    /// </summary>
    public void GiftBoxProgressValidation()
    {
        string giftBoxProgressBarProgressKey = "GiftBoxProgressBar_Progress";

        if (!MKPlayerPrefs.HasKey(giftBoxProgressBarProgressKey)) return;

        string jsonList = MKPlayerPrefs.GetString(giftBoxProgressBarProgressKey, string.Empty);
        // Only the first entry of the stored array is used for the comparison below.
        var giftBoxProgress = JsonHelper.FromJson<GiftBoxData>(jsonList).ToList()[0];

        //Start from beginning (to save in player prefs)
        GiftBoxData giftBoxProgressCurrent = new GiftBoxData
        {
            gift = GiftBoxProgressBar.Gift.Small,
            progress = 0
        };

        int ownedCount = OwnedEventItemsCount();

        // Each owned item adds one step, and when a tier reaches its BarsToUnlock count the gift
        // moves to the next enum value with progress reset to 0. For example, 5 items fill the
        // 3-step tier and leave 2 steps in the next one. Once the gift is past the three listed
        // tiers, BarsToUnlock returns 0, so every further item advances the gift again.
        for (int i = ownedCount; i > 0; i--)
        {
            giftBoxProgressCurrent.progress += 1;

            if (giftBoxProgressCurrent.progress >= BarsToUnlock(giftBoxProgressCurrent))
            {
                giftBoxProgressCurrent.gift += 1;
                giftBoxProgressCurrent.progress = 0;
            }

        }

        // 14 is 3 + 4 + 7, the point at which all three listed tiers are full. At that count the
        // Snowy cat is granted through a CatReward if the player does not already have it.
        if (ownedCount == 14 && !PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.SnowyIdentifier)) {
            CatReward rewardKitty = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "CandyStore"),
                                                  KittyManager.Instance.Snowy, Singleton<PanelManager>.Instance.ScalarParent);
            rewardKitty.ApplyReward();
        }

        // This calls OwnedEventItemsCount again, which repeats the full walk over the event's
        // reward givers.
        MKLog.LogFormat("Owned count: {0}", OwnedEventItemsCount());
        MKLog.LogFormat("Gift: {0}, {1}", giftBoxProgressCurrent.gift, giftBoxProgressCurrent.progress);

        // The corrected progress is written and saved only when the tier or the step count differs
        // from the stored value.
        if (giftBoxProgressCurrent.gift != giftBoxProgress.gift || giftBoxProgressCurrent.progress != giftBoxProgress.progress) {
            giftBoxProgress = giftBoxProgressCurrent;
            string updatedJsonList = JsonHelper.ToJson(new GiftBoxData[] { giftBoxProgress });
            MKPlayerPrefs.SetString(giftBoxProgressBarProgressKey, updatedJsonList);
            MKPlayerPrefs.Save();
        }

        // The bought-items counter is reset on every run, whether or not the stored progress
        // changed.
        Singleton<CandyManager>.Instance.ItemsBoughtCount = 0;
    }

    /// <summary>   Configure debug menus. </summary>
    private void ConfigureDebugMenus()
    {
        //  FORCES ALL DAILY REWARDS THAT EVER EXISTED AND ARE CURRENTLY AVAILABLE
        DebugMenu.Instance.SetFunction("HouseController_ForceAllDaily", "Force All Daily Rewards", delegate ()
        {
            // Nothing is shown right away; the flag takes effect the next time PresentDailyRewards
            // runs.
            debugForceAllDailyRewards = true;
            DebugMenu.Instance.Close();
        });

        //  FORCES THE FOLLOWING DAILY REWARD TO BE VIEWABLE
        DebugMenu.Instance.SetFunction("HouseController_ForceNextDaily", "Force Next Daily Reward", delegate ()
        {
            // The flag must be set before the panel is shown so that a PresentDailyRewards call
            // made afterwards still sees it.
            debugForceNextDailyReward = true;
            Singleton<PanelManager>.Instance.ShowPanel(typeof(DailyRewardsPanel));
            DebugMenu.Instance.Close();
        });

        //  ADD HALLOWEEN CATS & FURNITURE
        DebugMenu.Instance.SetFunction("HouseController_AddHalloweenCatsAndFurniture", "Add Halloween Cats & Furniture", delegate ()
        {
            // The fixed ID lists go to AddDebugCats and AddDebugFurniture, which skip empty IDs.
            // AddDebugCats also skips IDs that KittyManager cannot resolve.
            List<string> catIds = new List<string>();
            catIds.Add("P0001");
            catIds.Add("LE008");
            catIds.Add("LE009");
            catIds.Add("LE010");
            this.AddDebugCats(catIds);

            List<string> furnitureIds = new List<string>();
            furnitureIds.Add("00109a");
            furnitureIds.Add("00110a");
            furnitureIds.Add("00111a");
            furnitureIds.Add("00112a");
            this.AddDebugFurniture(furnitureIds);

            DebugMenu.Instance.Close();
        });

        //  ADD CHRISTMAS CATS AND FURNITURE
        DebugMenu.Instance.SetFunction("HouseController_AddChristmasCatsAndFurniture", "Add Christmas Cats & Furniture", delegate ()
        {
            List<string> catIds = new List<string>();
            catIds.Add("P0002");
            catIds.Add("P0003");
            catIds.Add("LE011");
            catIds.Add("LE012");
            catIds.Add("UR004");
            this.AddDebugCats(catIds);

            List<string> furnitureIds = new List<string>();
            furnitureIds.Add("00113a");
            furnitureIds.Add("00114a");
            furnitureIds.Add("00115a");
            furnitureIds.Add("00116a");
            furnitureIds.Add("00117a");
            furnitureIds.Add("00118a");
            this.AddDebugFurniture(furnitureIds);

            DebugMenu.Instance.Close();
        });

        //  ADD ALL IAP/EVENT CATS
        DebugMenu.Instance.SetFunction("HouseController_AddAllIapSpecialEventCats", "Add all IAP/Event cats", delegate ()
        {
            AddDebugRareCats();
            DebugMenu.Instance.Close();
        });

        //  ADD ST. PAT KITTY
        DebugMenu.Instance.SetFunction("HouseController_AddStCatrick", "Add St. Catrick", delegate ()
        {
            List<string> catIds = new List<string>();
            catIds.Add("LE013");
            this.AddDebugCats(catIds);

            DebugMenu.Instance.Close();
        });

        //  ADD EASTER CAT
        DebugMenu.Instance.SetFunction("HouseController_AddEasterCat", "Add Cuddles (Easter 2019)", delegate ()
        {
            DebugMenu.Instance.Close();
            List<string> catIds = new List<string>();
            catIds.Add("UR005"); //Easter Cat
            this.AddDebugCats(catIds);
        });

        //  ADD EASTER BASKET
        DebugMenu.Instance.SetFunction("HouseController_AddEasterBasket", "Add Easter Basket (Easter 2019)", delegate ()
        {
            DebugMenu.Instance.Close();
            List<string> furnitureIds = new List<string>();
            furnitureIds.Add("00119a"); //Easter Basket
            this.AddDebugFurniture(furnitureIds);
        });

        //  RENO ALL UNLOCKED ROOMS
        DebugMenu.Instance.SetFunction("HouseController_UnlockAllAvailableRooms", "Reno All Available Rooms", delegate ()
        {
            this.RenoAllUnlockedRooms();
            DebugMenu.Instance.Close();
        });

        //  FILL THE HOUSE WITH CATS (NOT PLACED)
        DebugMenu.Instance.SetFunction("HouseController_FillTheHouseWithCats", "Fill The House With Cats (Not Placed)", delegate ()
        {
            // For each unlocked room, random cats are generated and placed until the room's count
            // reaches RoomKitties.TotalNumberOfCats. The count is read again after every AddCat
            // because entering the room changes it.
            foreach (RoomManager room in AllUnlockedRooms())
            {
                int totalCatsInRoom = room.GetTotalKittiesFromRoom();
                while (totalCatsInRoom < room.RoomKitties.TotalNumberOfCats)
                {
                    GameObject catObject = KittyGenerator.Instance.LoadKitty(CreateKitty(), false);
                    this.AddCat(catObject, room);
                    totalCatsInRoom = room.GetTotalKittiesFromRoom();
                }
            }

            DebugMenu.Instance.Close();
        });

        //  ADD 50 CATS TO COLLECTION
        DebugMenu.Instance.SetFunction("HouseController_Add50CatsToCollection", "Add 50 Cats To Collection", delegate ()
        {
            // Adds 50 randomly generated cats to the collection without placing them in any room.
            for (int i = 0; i < 50; i++)
            {
                PlayerKitties.Instance.AddToCatCollection(CreateKitty());
            }
        });

        //   RETURN ALL CATS TO COLLECTION
        DebugMenu.Instance.SetFunction("HouseController_ReturnAllCatsToCollection", "Return All Cats To Collection", delegate ()
        {
            // Exploring cats are taken off exploration, and placed cats found in renovated rooms
            // have their objects destroyed and their placed flag cleared. The collection is saved
            // once after the loop.
            foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollection)
            {
                if (kitty.exploring)
                {
                    ExplorationManager.Instance.RemoveExploringCat(kitty, false);
                }
                if (kitty.placed)
                {
                    GameObject catInRoom = this.FindCatInRooms(kitty.catId);
                    if (catInRoom != null)
                    {
                        Destroy(catInRoom);
                        kitty.placed = false;
                    }
                }
            }

            PlayerKitties.Instance.SaveCats();
            DebugMenu.Instance.Close();
        });

        //  ADD 100 OF EACH HARDWARE
        DebugMenu.Instance.SetFunction("HouseController_Add100OfEachHardware", "Add 100 Of Each Hardware", delegate ()
        {
            foreach (MaterialItem hw in HardwareManager.Instance.AllHardware)
            {
                HardwareManager.Instance.AddHardware(hw, 100);
            }

            DebugMenu.Instance.Close();
        });

        //   GIFTBOX REVEAL
        DebugMenu.Instance.SetFunction("HouseController_GiftBoxReveal", "Gift Box Reveal", delegate ()
        {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(GiftBoxRevealPanel));

            DebugMenu.Instance.Close();
        });

        //   SPECIAL EVENT ENDED PANEL
        DebugMenu.Instance.SetFunction("HouseController_ShowSpecialEventEndedPanel", "Show Special Event Ended Panel", delegate ()
        {
            MKPlayerPrefs.SetInt("Completed_Moments_IntroduceChristmasEvent", 1);
            MKPlayerPrefs.DeleteKey("Completed_SpecialEvent_Christmas2018");
            MKPlayerPrefs.Save();

            DebugMenu.Instance.Close();
        });

        //   RETURN GIVEAWAY CATS
        DebugMenu.Instance.SetFunction("HouseController_ReturnGiveawayCats", "Return Giveaway Cats", delegate ()
        {
            // Passing true returns every cat on a giveaway quest, however little time has passed.
            CheckCatsFromGiveawayQuests(true);
            DebugMenu.Instance.Close();
        });

        //   RESET ST. CATRICK INTRODUCTION
        DebugMenu.Instance.SetFunction("HouseController_ResetStCatrickIntroduction", "Reset St. Catrick Introduction", delegate ()
        {
            DebugMenu.Instance.Close();
            MKPlayerPrefs.DeleteKey("KittyIntroduction_LE013");
            MKPlayerPrefs.Save();
        });

        // Test 3D cat view in New Cat Panel.
        DebugMenu.Instance.SetFunction("HouseController_NewCatPanel3DView", "New Cat Panel (3D view)", delegate ()
        {
            DebugMenu.Instance.Close();
            NewCatPanel panel = Singleton<PanelManager>.Instance.GetPanel<NewCatPanel>();
            if (panel != null) {
                panel.ShowWithKitty(CreateKitty());
            }
        });
    }

    /// <summary>
    /// Switches the camera back to pan mode if needed, then moves the passive camera to the room's
    /// camera node. An unknown roomId still causes the switch to pan mode.
    /// </summary>
    public void FocusOnRoom(string roomId) {
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan) {
            MasterCamera.Instance.ReturnToPan();
        }
        RoomManager room = GetRoom(roomId);
        if (room != null) {
            MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
        }
    }

    /// <summary>   Creates the kitty. </summary>
    ///
    /// <returns>   The new kitty. </returns>
    CustomKittyAttributes CreateKitty()
    {
        // Picks a gender uniformly at random. The integer form of Random.Range excludes its upper
        // bound, so the index always falls between 0 and Length - 1.
        Array values = Enum.GetValues(typeof(KittyController.Gender));
        if (values == null)
        {
            return null;
        }

        KittyController.Gender gender = (KittyController.Gender)values.GetValue(UnityEngine.Random.Range(0, values.Length));

        return KittyGenerator.Instance.GenerateNewKittyAttributes(gender, string.Empty, true);
    }

    /// <summary>   Adds the debug cats described by catIds. </summary>
    ///
    /// <param name="catIds">   List of identifiers for the cats. </param>
    void AddDebugCats(List<string> catIds)
    {
        foreach (string catId in catIds)
        {
            if (string.IsNullOrEmpty(catId)) continue;

            KittyItem kitty = KittyManager.Instance.GetKittyItem(catId);
            if (kitty != null)
            {
                PlayerKitties.Instance.AddToCatCollection(kitty.Attributes);
            }
        }
    }

    /// <summary>   Adds the debug rare cats. </summary>
    void AddDebugRareCats()
    {
        foreach(KittyItem kitty in KittyManager.Instance.Kitties)
        {
            if (kitty == null) continue;
            PlayerKitties.Instance.AddToCatCollection(kitty.Attributes);
        }
    }

    /// <summary>
    /// Looks up each ID as the first shop item whose ItemId matches exactly and marks it owned with
    /// a count of 1.
    /// </summary>
    void AddDebugFurniture(List<string> furnitureIds)
    {
        foreach(string furnitureId in furnitureIds)
        {
            if (string.IsNullOrEmpty(furnitureId)) continue;
            ItemManager.Instance.SetItemOwned(ItemManager.Instance.ShopItems.FirstOrDefault(item => item.ItemId == furnitureId), 1);
        }
    }

    /// <summary>   Creates the accepted names list. </summary>
    void CreateAcceptedNamesList()
    {
        DataController.Instance.NamesManager.FindProfanity();
    }

    private void Start()
    {
        // Gift box validation runs after LoadHouse, so the player's cats, lures and treats have
        // already been loaded when event ownership is counted.
        LoadHouse();

        GiftBoxProgressValidation();
    }

    /// <summary>   Loads the house. </summary>
    public void LoadHouse()
    {
        //  ACTIVATE/DEACTIVATE THE HOUSE DECORATIONS.
        if(houseDecorations != null)
            houseDecorations.gameObject.SetActive(SpecialEventManager.CanShowHouseDecorations);

        //  COLLECT THE RENOVATED ROOMS.
        foreach(RoomManager room in AllRooms())
        {
            // Rebuilds roomsRenovated from the saved flags. The Contains check stops rooms already
            // listed in the serialized field from being added a second time.
            if (room == null) continue;
            if(GetRenovatedRoom(room.RoomNumber))
            {
                if (!roomsRenovated.Contains(room))
                {
                    roomsRenovated.Add(room);
                }
            }
        }

        // Player data is loaded before ClearNewStatuses and ConfigureRoomStatuses, and room badges
        // are refreshed only after every room's status has been configured.
        LuckySpinManager.Instance.CheckForFreeSpin();

        PlayerLures.Instance.LoadLures();
        PlayerTreats.Instance.LoadTreats();

        PlayerKitties.Instance.LoadCats();
        PlayerKitties.Instance.LoadVisitingQuestCats();

        ClearNewStatuses();
        ConfigureRoomStatuses();
        foreach(RoomManager room in AllRooms())
        {
            if (room == null) continue;
            room.UpdateBadgeVisibility();
        }

        PlayerManager.Instance.LoadProfileKitty();

        // RunPostLoad runs as a coroutine, so LoadHouse returns before yard rewards, collection
        // verification and the state change happen.
        StartCoroutine(RunPostLoad());
    }

    /// <summary>
    /// Clears the new marker on every loaded cat and shop item each time LoadHouse runs, skipping
    /// null entries.
    /// </summary>
    private void ClearNewStatuses()
    {
        foreach (CustomKittyAttributes attributes in PlayerKitties.Instance.CatCollection)
        {
            if (attributes == null) continue;
            if (!attributes.isNew) continue;
            attributes.isNew = false;
        }

        foreach (ShopItem shopItem in ItemManager.Instance.ShopItems)
        {
            if (shopItem == null) continue;
            if (!shopItem.IsNew) continue;
            shopItem.IsNew = false;
        }
    }

    public void PresentDailyRewards()
    {
        // A check date still at DateTime.MinValue means no earlier check exists, and the panel is
        // then shown only through a debug flag.
        bool nonNullRewardCollectDate = DataController.Instance.DailyRewardLastCheckDate > DateTime.MinValue;
        // Requires at least one full day: with a check at 20:00 one day, at 19:59 the next day
        // TotalDays is about 0.999 and rewards are not yet available.
        bool rewardsAvailable = (DateTime.Now - DataController.Instance.DailyRewardLastCheckDate).TotalDays >= 1;

        // The && is evaluated before the ||, so either debug flag alone is enough to show the
        // panel.
        if (nonNullRewardCollectDate && rewardsAvailable || debugForceAllDailyRewards || debugForceNextDailyReward)
        {
            //  SHOW DAILY REWARDS PANEL
            ShowDailyRewardsPanel = true;

            if(debugForceNextDailyReward)
            {
                debugForceNextDailyReward = false;
            }
        }
        else
        {
            ShowDailyRewardsPanel = false;
        }
    }

    /// <summary>
    /// The HUD banner is shown on every call. The popup panel is skipped if fewer than 24 hours
    /// have passed since the last check, and in that case an active SpecialOfferState is exited.
    /// </summary>
    void ShowSpecialDeal(KittyItem kitty)
    {
        if (kitty == null) return;

        HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        if (hud != null && hud.SpecialDealBanner != null && hud.SpecialDealBanner.gameObject != null)
        {
            hud.SpecialDealBanner.ShowOffer(kitty);
        }

        if ((DateTime.Now - DataController.Instance.SpecialOfferPanelLastCheckDate).TotalDays < 1)
        {
            if (this.StateMachine.IsState(typeof(SpecialOfferState))) this.StateMachine.GetCurrentState().Exit();
            return;
        }

        SpecialCatPanel panel = Singleton<PanelManager>.Instance.GetPanel<SpecialCatPanel>();
        if (panel != null)
        {
            panel.ShowWithKitty(kitty);
        }
    }

    /// <summary>   Executes the check Tipple offer action. </summary>
    public void CheckSpecialCatTippleOffer()
    {
        // An owned Tipple stops the check. Otherwise the deal is shown only when DataController
        // allows it.
        if (PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.TippleIdentifier))
        {
            MKLog.Log("CheckSpecialCatTippleOffer(): Tipple already added!", "red");
            return;
        }

        if (DataController.Instance.CanShowTippleOffer())
        {
            ShowSpecialDeal (KittyManager.Instance.Tipple);
        }

    }

    /// <summary>
    /// True when the level differs from the last level at which the offer was seen and the target
    /// date is unset or already past. For example, last seen at 10, now 12, target date yesterday
    /// gives true.
    /// </summary>
    bool KolaOfferAvailability(int level) {
        return DataController.Instance.LastLevelSpecialCatKolaOfferSeen != level
            && (DataController.Instance.SpecialCatKolaOfferTargetDate == DateTime.MinValue
            || DataController.Instance.SpecialCatKolaOfferTargetDate < DateTime.Now);
    }

    /// <summary>
    /// A true result also consumes the offer for this level: the target date and shown flag are
    /// reset and the level is recorded, so a second call at the same level returns false.
    /// </summary>
    public bool CanShowSpecialCatKolaOfferAgain (int level) {
        if (KolaOfferAvailability(level)) {
            DataController.Instance.SpecialCatKolaOfferTargetDate.Value = DateTime.MinValue;
            DataController.Instance.HasShownSpecialCatKolaOffer.Value = false;
            DataController.Instance.LastLevelSpecialCatKolaOfferSeen.Value = level;
            ShowSpecialKolaDealPanel = true;
            return true;
        }
        return false;
    }

    public void CheckSpecialCatKolaOffer()
    {
        if (PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.KolaIdentifier))
        {
            MKLog.Log("CheckSpecialCatKolaOffer(): Kola already added!", "red");
            return;
        }

        //  PLAYER MUST REACH A MINIMUM LEVEL BEFORE BEING ELIGIBLE FOR THIS OFFER.
        if (PlayerLevel.Instance.Level.Value < PlayerDataManager.Instance.IAP.SpecialKolaOfferMinLevel)
            return;
        // Above the maximum level the offer is skipped once it has been shown. With a minimum of 5
        // and a maximum of 15, level 4 stops at the first check, level 20 with the offer already
        // shown stops here, and level 20 without it continues.
        if (PlayerLevel.Instance.Level.Value > PlayerDataManager.Instance.IAP.SpecialKolaOfferMaxLevel &&
            DataController.Instance.HasShownSpecialCatKolaOffer)
            return;

        // The || short-circuits, so CanShowKolaOffer is consulted only when the level-based check
        // returns false, and the level-based check's state changes happen first.
        if (CanShowSpecialCatKolaOfferAgain(PlayerLevel.Instance.Level.Value) || DataController.Instance.CanShowKolaOffer())
        {
            ShowSpecialDeal(KittyManager.Instance.Kola);
        }
    }

    /// <summary>
    /// Does nothing without a current special event or when SpecialEventManager refuses the offer
    /// for it.
    /// </summary>
    public void CheckEventCatOffer()
    {
        SpecialEvent current = SpecialEventManager.CurrentSpecialEvent;
        if (current == null) return;

        if (SpecialEventManager.CanShowSpecialEventCatOffer(current))
        {
            ShowEventDeal(current.SpecialOfferPackageCat);
        }
    }

    /// <summary>
    /// Works like ShowSpecialDeal but uses the event banner, the event check date and
    /// EventCatPanel, and it never exits a state when the popup is suppressed.
    /// </summary>
    public void ShowEventDeal(KittyItem kitty)
    {
        if (kitty == null) return;

        HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

        if (hud != null && hud.EventDealBanner != null && hud.EventDealBanner.gameObject != null)
        {
            hud.EventDealBanner.ShowSpecialEventOffer(kitty);
        }

        if ((DateTime.Now - DataController.Instance.SpecialEventOfferPanelLastCheckDate).TotalDays < 1)
        {
            return;    //  Don't show popup
        }

        EventCatPanel panel = Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>();
        if (panel != null)
        {
            panel.ShowWithKitty(kitty);
        }

    }

    /// <summary>   Executes the post load action. </summary>
    ///
    /// <returns>   . </returns>
    IEnumerator RunPostLoad()
    {
        // Waiting until the end of the frame lets the objects created during LoadHouse finish
        // setting up before rewards and verification run.
        yield return new WaitForEndOfFrame();

        // Yard rewards are generated only when the lockdown does not lock them and the tree
        // rewards manager reports they can be presented.
        if (!LockdownManager.Instance.LockYardRewards && TreeRewardsManager.Instance.CanPresentTreeRewards())
        {
            TreeRewardsManager.Instance.GenerateYardRewards();
        }

        VerifyCollection();
        PlayerKitties.Instance.SaveCats(); //  SAVING ALL CAT ROOMS HERE TO MAKE SURE THE DATA IS CORRECT. THIS WAS FOR CAT MOVING FROM ROOM TO ROOM.
        // A second end-of-frame wait runs before the state machine moves on to
        // MinoLioInitializeState.
        yield return new WaitForEndOfFrame();

        // Continue with MK Net initialization.
        this.StateMachine.ChangeState(new MinoLioInitializeState());
    }

    public void UpdateQuestPanelSiblingIndex(Panel panel = null, bool changeSiblingIndex = false)
    {
        // Does nothing until every FTU group is completed. Without a panel, or with
        // changeSiblingIndex false, the quest popup goes to sibling index 1.
        if (!StoryMomentManager.Instance.HasCompletedAllFtuGroups(false))
            return;
        QuestPopupPanel questPopupPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        if (questPopupPanel == null)
            return;

        if (!changeSiblingIndex || panel == null)
        {
            questPopupPanel.transform.SetSiblingIndex(1);
            return;
        }

        // Only a MapPanel moves the quest popup, to the map panel's current sibling index; other
        // panel types leave it where it is.
        if (panel is MapPanel)
        {
            questPopupPanel.transform.SetSiblingIndex(panel.transform.GetSiblingIndex());
        }
    }

    public void CheckCatsFromGiveawayQuests(bool forceReturn = false)
    {
        // Returned cats are collected here and removed in a second loop, because removing from the
        // list while the foreach is enumerating it would throw.
        List<CustomKittyAttributes> cleanUpList = new List<CustomKittyAttributes>();

        bool mustReturnCat;
        foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.KittiesOnVisitingQuests)
        {
            if (kitty == null) continue;
            // Elapsed time is compared in hours: with a duration of 24, a cat whose giveaway began
            // 25 hours ago is returned and one that began 23 hours ago stays.
            mustReturnCat = forceReturn ? true
                                        : (DateTime.Now - (DateTime)kitty.giveawayStart).TotalHours >=
                                           PlayerDataManager.Instance.Quests.GiveawayQuestDuration;

            if (mustReturnCat)
            {
                ReturnGiveawayQuestCat(kitty);
                cleanUpList.Add(kitty);
            }
        }

        foreach (CustomKittyAttributes kitty in cleanUpList)
        {
            if (kitty == null) continue;
            PlayerKitties.Instance.KittiesOnVisitingQuests.Remove(kitty);
        }

        // The visiting-quest list is saved only when at least one cat was returned.
        if(cleanUpList.Count > 0)
        {
            cleanUpList.Clear();
            PlayerKitties.Instance.SaveVisitingQuestCats();
        }
    }

    /// <summary>
    /// A cat flagged as placed goes back into the house through ReturnToHouse; any other cat is
    /// added back to the collection.
    /// </summary>
    void ReturnGiveawayQuestCat(CustomKittyAttributes kitty)
    {
        if (kitty == null) return;
        if (kitty.placed)
        {
            PlayerKitties.Instance.ReturnToHouse(kitty);
        }
        else
        {
            PlayerKitties.Instance.AddToCatCollection(kitty);
        }
    }

    private void Update()
    {
        // Throttles the state machine to about one update every 0.3 seconds. The frame that ticks
        // does not add its deltaTime, so each interval is slightly longer than 0.3 seconds.
        if(stateMachineUpdateTimer >= 0.3f)
        {
            this.StateMachine.Update();
            stateMachineUpdateTimer = 0;
        }
        else
        {
            stateMachineUpdateTimer += Time.deltaTime;
        }
    }

    /// <summary>
    /// Removes cat objects that are present in renovated rooms while their attributes say they are
    /// not placed, so the scene matches the saved placed flags.
    /// </summary>
    void VerifyCollection()
    {
        GameObject kittyObject;
        foreach(CustomKittyAttributes cat in PlayerKitties.Instance.CatCollection)
        {
            if (cat == null) continue;
            kittyObject = FindCatInRooms(cat.catId);
            if (kittyObject != null && !cat.placed)
            {
                RemoveCat(kittyObject.GetComponent<KittyController>(), false);
            }
        }
    }

    /////////////////////////////////////////////////
    //  LOCATIONS VISITED COMPONENT
    /////////////////////////////////////////////////

    public bool GetLocationVisited(string locationName)
    {
        // An empty name reads as not visited. Otherwise the stored entry for the name is returned.
        if (string.IsNullOrEmpty(locationName)) return false;
        return DataController.Instance.locationsVisited[locationName];
    }

    public void SetLocationVisited(string locationName, bool visited = true)
    {
        if (string.IsNullOrEmpty(locationName)) return;
        DataController.Instance.locationsVisited[locationName].Value = visited;
    }

    /////////////////////////////////////////////////
    //  END LOCATIONS VISITED COMPONENT
    /////////////////////////////////////////////////

    public void UpdateRoomInfo()
    {
        // Only renovated rooms have their info panel treat count refreshed.
        foreach(RoomManager room in AllRooms())
        {
            if (room != null && room.IsRenovated)
                room.RoomInfoPanel.UpdateTreatCount();
        }
    }

    public void ConfigureRoomStatuses()
    {
        foreach(RoomManager room in AllRooms())
        {
            if (room != null)
                room.CheckRenovatedStatus();
        }
    }

    /// <summary>
    /// An empty number returns false. A number never written returns the dictionary default of
    /// false.
    /// </summary>
    public bool GetRenovatedRoom(string roomNumber)
    {
        if (string.IsNullOrEmpty(roomNumber)) return false;
        return renovatedRoomsDict[roomNumber];
    }

    public void SetRenovatedRoom(string roomNumber)
    {
        if (string.IsNullOrEmpty(roomNumber)) return;
        // The old flag is read before it is overwritten so the renovated event fires only on the
        // first renovation of this room.
        bool isFtu = !renovatedRoomsDict[roomNumber]; // Inverting the value as we are setting it below.
        renovatedRoomsDict[roomNumber].Value = true;

        // Days and sessions since the stored start values. For example, 12 days played with 9
        // stored at the start reports a room age of 3 days.
        int roomAge = MKAnalytics.SessionManager.DaysPlayed - renovateStartPlayerAgeDict[roomNumber];
        int sessionsToRenovate = MKAnalytics.SessionManager.SessionCount - RenovateStartPlayerSessionsDict[roomNumber];
        Dictionary<string, object> parameters = new Dictionary<string, object>(){
            {"room_age_days", roomAge},
            {"room_age_sessions", sessionsToRenovate}
        };

        MKAnalytics.ReportKittyEvent("room_renovated", parameters);

        RoomManager room = GetRoom(roomNumber);

        if (room != null)
        {
            roomsRenovated.Add(room);
            room.CheckRenovatedStatus();
        }

        // Room renovated event.
        if (isFtu && onRoomRenovated != null) {
            onRoomRenovated(roomNumber);
        }

        // Every room except the living room shows a reveal popup once it has been found and
        // updated.
        if (roomNumber != LivingRoomR01Identifier && room != null)
        {
            room.ShowRevealPopup();
        }

        // The story moment trigger runs on every call, including repeat renovations that did not
        // raise the event.
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RoomRenovated);
    }

    /// <summary>
    /// Skips rooms already renovated. Each other unlocked room goes through the full
    /// SetRenovatedRoom path, including analytics, popups and story triggers.
    /// </summary>
    private void RenoAllUnlockedRooms()
    {
        foreach (RoomManager room in AllUnlockedRooms())
        {
            if (room != null && !room.IsRenovated)
            {
                SetRenovatedRoom(room.RoomNumber);
            }
        }
    }

    public void RoomIntroduction(string roomNumber)
    {
        if (string.IsNullOrEmpty(roomNumber)) return;

        //  CHECK IF WE HAVE A VALID ROOM ID.
        DialoguePanel.DialogueCharacters? introCat = null;

        // Only three rooms have an introduction character; any other room number leaves introCat
        // null and nothing is shown.
        if (roomNumber == MasterBedroomR02Identifier)
            introCat = DialoguePanel.DialogueCharacters.Boots;
        else if (roomNumber == TerracedGardenFY02Identifier)
            introCat = DialoguePanel.DialogueCharacters.Custard;
        else if (roomNumber == BallroomR04Identifier)
            introCat = DialoguePanel.DialogueCharacters.Taco;

        // ToString on the nullable returns the enum member name, and that name is used to look up
        // the kitty item whose introduction term is shown.
        if (introCat != null)
            WelcomeHeroCat(introCat.Value, KittyManager.Instance.GetKittyItemWithName(introCat.ToString()).IntroductionTerm);
    }

    public DateTime GetRenovationStartTime(string roomNumber)
    {
        // An empty number returns DateTime.MaxValue. A room never started returns the default
        // DateTime.MinValue.
        if (string.IsNullOrEmpty(roomNumber)) return DateTime.MaxValue;
        return renovateStartTimeDict[roomNumber];
    }

    public void SetRenovationStartTime(string roomNumber)
    {
        if (string.IsNullOrEmpty(roomNumber)) return;
        // Stores the local time, then re-checks the room's status so it reflects the new start.
        renovateStartTimeDict[roomNumber].Value = System.DateTime.Now;

        RoomManager room = GetRoom(roomNumber);
        if (room != null)
            room.CheckRenovatedStatus();
    }

    void WelcomeHeroCat(DialoguePanel.DialogueCharacters character, string introductionTerm)
    {

        DialoguePanel dialogue = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        if (dialogue != null)
        {
            // The completion callback does nothing, so closing the dialogue triggers no further
            // action here.
            dialogue.ShowDialogue(character, new DialogueComponent()
            {
                text = Translation.Get(introductionTerm),
                term = introductionTerm,
                expression = DialoguePanel.Expressions.Neutral
            }, delegate () { return; });
        }
    }

    /// <summary>
    /// Applies the attributes if given and assigns the room. With a room, the cat enters the room's
    /// list, is parented under it, takes the room's nav area mask and is moved to a random spot.
    /// The agent is re-enabled at the end whether or not a room was given.
    /// </summary>
    public void AddCat(GameObject cat, RoomManager node, CustomKittyAttributes attributes = null)
    {
        if (cat == null) return;

        KittyController kittyController = cat.GetComponent<KittyController>();
        if (kittyController == null) return;
        if(attributes != null)
            kittyController.Attributes = attributes;

        //  SET THE ROOMS FOR THE CAT
        kittyController.Room = node;
        if (node != null)
        {
            node.RoomKitties.EnterRoom(kittyController);

            //  SET THE PARENT OBJECT
            cat.transform.SetParent(node.transform);

            //  SET NAVMESH FOR THE ROOM.
            kittyController.NavMeshAgent.areaMask = node.NavMeshMask;
            // The agent is disabled while the transform is moved, because an enabled NavMeshAgent
            // keeps control of its own position. The area mask is set first because
            // GetRandomPositionInRoomForCat samples with it.
            kittyController.NavMeshAgent.enabled = false;
            cat.transform.position = GetRandomPositionInRoomForCat(node, kittyController);
        }

        kittyController.NavMeshAgent.enabled = true;
    }

    /// <summary>
    /// Offsets the room bounds' center by up to maxDistance on X and Z and samples the NavMesh
    /// within 1 unit on the cat's area mask. For example, center (10, 0, 4) with offsets 3 and -2
    /// samples near (13, 0, 2). If no point is found, the bounds' center is used.
    /// </summary>
    public Vector3 GetRandomPositionInRoomForCat(RoomManager room, KittyController cat, float maxDistance = 5f)
    {
        if (room == null || cat == null) return Vector3.zero;
        
        Vector3 newPosition = room.GetBounds().center + new Vector3(UnityEngine.Random.Range(-maxDistance, maxDistance), 0, UnityEngine.Random.Range(-maxDistance, maxDistance));
        UnityEngine.AI.NavMeshHit hit;
        if (UnityEngine.AI.NavMesh.SamplePosition(newPosition, out hit, 1f, cat.NavMeshAgent.areaMask))
        {
            return hit.position;
        }
        return room.GetBounds().center;
    }

    /// <summary>   Adds the kitty. </summary>
    ///
    /// <param name="attributes">   The attributes. </param>
    ///
    /// <returns>   . </returns>
    public GameObject AddKitty(CustomKittyAttributes attributes, RoomManager room = null)
    {
        // Null attributes return null before any state changes. Otherwise the chosen room is
        // written back to the attributes and the cat is marked placed and saved before its object
        // is spawned.
        if (attributes == null) return null;

        //  SET THE CHOSEN ROOM
        RoomManager newRoom = (room != null) ? room : GetRoom(attributes.roomNumber);
        attributes.roomNumber = newRoom.RoomNumber;
        attributes.placed = true; //	Advance Route change: Was set on each KittyController object creation, added here instead

        //	save ----
        PlayerKitties.Instance.SaveCats();

        //	load in: check for limited edition Kitty
        if (attributes.rarity != KittyController.Rarity.Common)
        {
            // A non-common cat is spawned from its KittyItem rig. If KittyManager has no item for
            // the catId, the method falls through and returns null.
            KittyItem coolKitty = KittyManager.Instance.GetKittyItem(attributes.catId);
            if (coolKitty != null)
            {
                // The rig receives the room parameter, not newRoom, so it gets null whenever the
                // caller passed no room.
                GameObject newKittyObject = coolKitty.AddKittyRig(room, false, attributes);
                if (newKittyObject != null)
                    MasterCamera.Instance.StartCoroutine(SetCamNode(newKittyObject));
                return newKittyObject;
            }
        }
        else
        {
            //	load in: Common Kitty
            GameObject kittyObject = KittyGenerator.Instance.LoadKitty(attributes, false);
            // A common cat is built by KittyGenerator and then positioned in the room through
            // AddCat.
            if (kittyObject != null)
            {
                AddCat(kittyObject, newRoom, attributes);
                if (kittyObject != null)
                    MasterCamera.Instance.StartCoroutine(SetCamNode(kittyObject));
                return kittyObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Waits one end of frame after spawning before entering the kitty camera. The controller is
    /// looked up on the object and its children.
    /// </summary>
    IEnumerator SetCamNode(GameObject newKitty)
    {
        if (newKitty == null)
            yield break;

        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false);
    }

    public void RemoveCat(KittyController kittyController, bool instant = false)
    {
        if (kittyController == null) return;

        //  IF THE CAT IS IN KITTY CAM, RETURN TO PAN VIEW.
        if (MasterCamera.Instance.CurrentKittyCamKitty == kittyController)
        {
            // If the camera is following this cat, it returns to the room view before the object
            // goes away.
            MasterCamera.Instance.ReturnToRoom(instant);
        }

        // The cat leaves its room's list before its object is destroyed. Unity completes the
        // Destroy at the end of the frame.
        kittyController.Room.RoomKitties.LeaveRoom(kittyController);
        Destroy(kittyController.gameObject);
    }

    public List<RoomManager> AllRooms()
    {
        // The room list is built only on the first call and null entries are dropped. Every later
        // call returns the same list instance.
        if(allRooms == null)
        {
            allRooms = new List<RoomManager>();
            foreach (RoomManager room in roomTransform.GetComponentsInChildren<RoomManager>())
            {
                if(room != null)
                    allRooms.Add(room);
            }
        }
        return allRooms;
    }

    /// <summary>   All unlocked rooms. </summary>
    ///
    /// <returns>   A List of all unlocked rooms. </returns>
    public List<RoomManager> AllUnlockedRooms()
    {
        // Builds a new list on each call and runs IsRoomLocked for every room, which rescans the
        // level data each time.
        List<RoomManager> listOfRooms = new List<RoomManager>();

        foreach(RoomManager room in AllRooms())
        {
            if (room != null && !IsRoomLocked(room.RoomNumber))
                listOfRooms.Add(room);
        }

        return listOfRooms;
    }

    RoomManager[] rooms;
    public RoomManager GetRoom(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        // This is a separate cache from allRooms and is also filled only once. The first room
        // whose RoomNumber equals the key is returned.
        if (rooms == null)
        {
            rooms = roomTransform.GetComponentsInChildren<RoomManager>();
        }
        return rooms.FirstOrDefault(room => room.RoomNumber.Equals(key));
    }

    public KittyController FindJudeInTutorialRoom()
    {
        if(tutorialRoom != null)
        {
            return tutorialRoom.Jude;
        }
        return null;
    }

    public GameObject FindCatInRooms(string catId)
    {
        //  CHECK ALL ROOMS FOR THE CAT
        if (string.IsNullOrEmpty(catId)) return null;

        // Only rooms in roomsRenovated are searched, and the first controller whose attributes
        // carry the catId wins.
        foreach(RoomManager room in roomsRenovated)
        {
            if (room == null) continue;
            foreach(KittyController kitty in room.RoomKitties.KittiesInRoom)
            {
                if (kitty != null && kitty.Attributes != null && kitty.Attributes.catId == catId)
                    return kitty.gameObject;
            }
        }

        //  NO CAT FOUND IN ROOMS.
        return null;
    }

    public bool IsRoomLocked(string roomNumber)
    {
        // An empty number counts as unlocked, and a number with no matching room counts as locked.
        if (string.IsNullOrEmpty(roomNumber)) return false;
        RoomManager room = GetRoom(roomNumber);
        if (room == null)
            return true;

        bool isRoomUnlockedByCatLevels = false;
        if(room.catLevelUnlock.Count > 0)
        {
            isRoomUnlockedByCatLevels = room.CanUnlockRoomWithCatLevels();
        }

        //Overrides level unlock if room can be unlocked by cat levels
        if (isRoomUnlockedByCatLevels) return false;

        //  NORMAL ROOM UNLOCK DEPENDENT ON PLAYER LEVEL
        foreach (PlayerLevel.LevelData level in PlayerLevel.Instance.AllLevelData)
        {
            if(level.level > PlayerLevel.Instance.Level)
            {
                return true;
            }

            if (level.roomUnlock == roomNumber)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Unlike GetRenovatedRoom, this also returns false for numbers with no RoomManager, even if a
    /// renovated flag is stored for them.
    /// </summary>
    public bool IsRoomRenovated(string roomNumber)
    {
        if (string.IsNullOrEmpty(roomNumber)) return false;
        RoomManager room = GetRoom(roomNumber);
        if (room == null) return false;
        else
        {
            return GetRenovatedRoom(roomNumber);
        }
    }

    void RevealCatsForRoom(bool reveal, RoomManager room)
    {
        if (room == null) return;
        List<KittyController> kittiesInRoom = room.RoomKitties.KittiesInRoom;
        // Shows or hides every controller currently in the room's list.
        foreach(KittyController controller in kittiesInRoom)
        {
            if (reveal)
                controller.ShowCat();
            else
                controller.HideCat();
        }
    }

    public void HideAllCats(RoomManager room = null)
    {
        // With null, cats are hidden in every room. With a room, they are hidden in every room
        // except that one, and its cats are left as they were.
        foreach(RoomManager roomInRoomsList in AllRooms())
        {
            if (room == null || room != roomInRoomsList)
            {
                RevealCatsForRoom(false, roomInRoomsList);
            }
        }
    }

    public void HideCatsOutsideRoom(RoomManager room)
    {
        if (room == null) return;
        HideAllCats(room);
        // The other rooms are hidden first, then this room's cats are shown explicitly.
        RevealCatsForRoom(true, room);
    }

    public RoomManager FindRoomWithCat(string catID)
    {
        if (string.IsNullOrEmpty(catID)) return null;
        // Only renovated rooms are searched, so a cat in a room missing from roomsRenovated
        // returns null.
        foreach(RoomManager room in roomsRenovated)
        {
            if (room != null && room.IsCatInRoom(catID))
                return room;
        }
        return null;
    }

    void RevealFurnitureForRoom(RoomManager room, bool reveal)
    {
        if (room == null) return;
        List<FurnitureItem> furniture = room.RoomFurniture.LoadedItems;
        // Toggles only the renderers of loaded furniture. The objects themselves stay active.
        foreach(FurnitureItem item in furniture)
        {
            if(item != null)
                item.SetRenderersActive(reveal);
        }
    }

    public void HideAllFurniture(bool setLastRevealedRoomToNull = false)
    {
        foreach(RoomManager room in AllRooms())
        {
            if (room != null)
                RevealFurnitureForRoom(room, false);
        }
        // Pass true when the furniture should stay hidden. Otherwise HideFurnitureOutsideRoom
        // still sees the old room as revealed and will not reveal it again.
        if (setLastRevealedRoomToNull)
        {
            lastRevealedRoom = null;
        }
    }

    public void HideFurnitureOutsideRoom(RoomManager room)
    {
        if (room == null) return;
        // Repeated calls for the room already revealed return early without touching any
        // renderers.
        if (lastRevealedRoom != room)
        {
            HideAllFurniture();
            RevealFurnitureForRoom(room, true);
            lastRevealedRoom = room;
        }
    }

    public void RemoveTransparency()
    {
        foreach(RoomManager room in AllRooms())
        {
            if (room == null) continue;
            // Turns transparency off on every loaded furniture item in every room.
            foreach(FurnitureItem item in room.RoomFurniture.LoadedItems)
            {
                if(item != null)
                    item.SetTransparent(false);
            }
        }
    }

    public void DisableAllInfoPanels()
    {
        foreach(RoomManager room in AllRooms())
        {
            if (room != null)
                RevealInfoPanelForRoom(room, false);
        }
    }

    void RevealInfoPanelForRoom(RoomManager room, bool reveal)
    {
        if (room == null) return;
        // Revealing fades the panel to full opacity and changes the buttons only when the room has
        // cats. The treat button is enabled only if CheckForBuffs is above 0, and the hats button
        // whenever cats are present.
        if (reveal)
        {
            room.RoomInfoPanel.FadePanel(1);
            if (room.RoomKitties.KittiesInRoom.Count > 0)
            {
                if (room.RoomInfoPanel.CheckForBuffs() > 0)
                    room.RoomInfoPanel.TreatButton.Interactable = true;

                room.RoomInfoPanel.RandomHatsButton.Interactable = true;
            }
        }
        else
        {
            // Hiding fades to half opacity and disables both buttons. Revealing never disables
            // them, which is why DisableInfoPanelsOutsideRoom hides every panel first.
            room.RoomInfoPanel.FadePanel(0.5f);
            room.RoomInfoPanel.TreatButton.Interactable = false;
            room.RoomInfoPanel.RandomHatsButton.Interactable = false;
        }
    }

    public void DisableInfoPanelsOutsideRoom(RoomManager room)
    {
        if (room == null) return;
        DisableAllInfoPanels();
        RevealInfoPanelForRoom(room, true);
    }

    public IEnumerable<CustomKittyAttributes> GetVisitingCats()
    {
        // The Where query is deferred and runs each time it is enumerated, reflecting the
        // collection at that moment.
        return PlayerKitties.Instance.CatCollection.Where(kitty => kitty != null && kitty.isVisiting);
    }

    public void CheckVisitingCats()
    {
        // The query is copied to a list so that removing cats from CatCollection during the loop
        // does not disturb the iteration.
        List<CustomKittyAttributes> visitingCats = this.GetVisitingCats().ToList();
        if (visitingCats == null) return;

        for(int i = visitingCats.Count - 1; i >= 0; i--)
        {
            CustomKittyAttributes kitty = visitingCats[i];
            if (kitty == null) continue;
            DateTime start = (DateTime)kitty.visitingStart;
            // Elapsed time is compared in minutes. With a duration of 30, a cat that arrived 31
            // minutes ago is removed.
            if((DateTime.Now - start).TotalMinutes >= PlayerDataManager.Instance.House.VisitingCatDuration)
            {
                KittySpawner.Instance.LiftVisitingKittyUILocks(kitty, false);
                RemoveVisitingCat(kitty);
            }
        }
    }

    void RemoveVisitingCat (CustomKittyAttributes kitty)
    {
        if (kitty == null) return;
        MasterCamera.Instance.LockCamera = false;
        // The entry is looked up again in the collection by catId, so it is that stored object
        // whose visiting flag is cleared and that is removed.
        CustomKittyAttributes attr = PlayerKitties.Instance.CatCollection.FirstOrDefault(visiting => visiting.catId == kitty.catId);
        if (attr != null)
        {
            attr.isVisiting = false;
            PlayerKitties.Instance.RemoveCatFromCollection(attr);
        }
    }

    void RemoveVisitingCats()
    {
        // Indices are walked from the end so that, if a removal shrinks CatCollection, the entries
        // still to visit keep their indices.
        for (int i = PlayerKitties.Instance.CatCollection.Count - 1; i >= 0; i--)
        {
            CustomKittyAttributes kitty = PlayerKitties.Instance.CatCollection[i];
            if (kitty == null) continue;

            if (kitty.isVisiting)
            {
                Debug.LogFormat("___ REMOVING KITTY: {0}", kitty.GeneratedOrUserDefinedName);
                PlayerKitties.Instance.RemoveCatFromCollection(kitty);
            }
        }
    }

    public void RoomSelection(CustomKittyAttributes kitty)
    {
        if (kitty == null) return;

        MasterCamera.Instance.ReturnToPan();
        // The cat is taken out of the house before the selector opens. RemoveKitty leaves
        // roomNumber unchanged, so cancelling puts it back in its previous room.
        RemoveKitty(kitty);
        SelectRoom(kitty, delegate (RoomManager room)
        {
            AddKitty(kitty, room);
        },
        delegate ()
        {
            AddKitty(kitty, GetRoom(kitty.roomNumber));
        });
    }

    public void SelectRoom (CustomKittyAttributes kitty, RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null)
    {
        if (kitty == null) return;

        RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if(panel != null)
        {
            panel.ConfigureWithCollection(kitty);
            // The selector's collection button opens the inventory cat collection panel.
            panel.SetCollectionDelegate(delegate ()
            {
                InventoryCatCollectionPanel invPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
                if (invPanel != null)
                {
                    invPanel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
                }
            });
            panel.SetConfirmDelegate(confirmDelegate, cancelDelegate);
        }
    }

    public void RemoveKitty (CustomKittyAttributes kitty)
    {
        if(kitty != null)
        {
            // The placed flag is cleared and saved before the object is looked up, so if no object
            // is found in a renovated room only the saved state changes.
            kitty.placed = false;
            PlayerKitties.Instance.SaveCats();
            GameObject kittyObject = FindCatInRooms(kitty.catId);

            if (kittyObject == null) return;
            KittyController controller = kittyObject.GetComponent<KittyController>();
            if(controller != null)
                RemoveCat(controller);
        }
    }

    public void SwapFurnitureRoomSelection(FurnitureItem item, RoomSelectorPanel.OnConfirmDelegate onConfirm, RoomSelectorPanel.OnCancelDelegate onCancel)
    {
        if (item == null) return;
        MKLog.Log("ROOM SELECTION FOR ITEM: " + item, "yellow");
        // Returns the camera to pan mode before opening the room selector for the item.
        MasterCamera.Instance.ReturnToPan();

        RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (panel != null)
        {
            panel.ConfigureWithShop(item.Data);
            panel.SetConfirmDelegate(onConfirm, onCancel);
        }
    }

    public IEnumerator PlaceFurnitureItem(RoomManager room, ShopFurnitureItem item, bool purchaseMode = false)
    {
        if (room == null || item == null) yield break;

        // Waits two frames before entering the furniture camera and two more before placement
        // begins. The completion delegate is cleared so no earlier callback runs when this
        // placement finishes.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterFurnitureCam(room);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ItemPlacement.Instance.SetCompletionDelegate(null);

        ItemPlacement.Instance.PlaceFurnitureItem(item, purchaseMode);

        // The store and inventory panels are hidden only after placement has started.
        Singleton<PanelManager>.Instance.HidePanel(typeof(StorePanel));
        Singleton<PanelManager>.Instance.HidePanel(typeof(InventoryPanel));
    }

    private void OnApplicationQuit()
    {
        // Every visiting cat is removed from the collection when the application quits.
        RemoveVisitingCats();
    }

    private void OnApplicationPause(bool paused)
    {
        // Resuming from pause restarts MinoLioInitializeState. When a resume also brings focus,
        // OnApplicationFocus changes the state again.
        if(paused == false)
        {
            StateMachine.ChangeState(new MinoLioInitializeState());
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            // Gaining focus also restarts MinoLioInitializeState. Losing focus changes nothing.
            StateMachine.ChangeState(new MinoLioInitializeState());
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
