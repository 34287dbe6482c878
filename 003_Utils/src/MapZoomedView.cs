/*
 * Drives the zoomed-in panel for one map location. ConfigureLocation spawns kitty icons at the
 * location's anchors, fills the rare cat, furniture, hat or chest grids with MapFindableCell
 * instances, and sets up the visit button from the unlock level and free slots. Enabling the view
 * scales the location image up, notifies the zoomed-view callback, hides some map panel widgets
 * and may play a one-time character introduction. Disabling it frees sprites, unlocks map
 * gestures, notifies the callback and resets the current location. The visit button opens cat
 * selection, and the chosen cats go to the lures panel; island locations allow one cat and show
 * chests instead of the other grids.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Parse;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Metrics;
using I2.Loc;
using UnityEngine.Events;
using Utils;
using Babybus;
using TorvaRa;
using Newtonsoft.Json;
using System.Linq;
using TorvaRa.Quests;
using Quests;
using Tests.Misc;
using TMPro;

public class MapZoomedView : MonoBehaviour
{
    [SerializeField]
    private ManagedImage locationImage;
    private List<MapKittyIcon> kittyIcons;
    [SerializeField] private Image locationIcon;
    [SerializeField] private GameObject kittyIconPrefab;
    [SerializeField] private KittyButton visitButton;
    [SerializeField] private KittyButton closeButton;
    [SerializeField] private TextMeshProUGUI locationTitle;
    [SerializeField] private TextMeshProUGUI locationTitleBack;
    [SerializeField] private TextMeshProUGUI locationDescription;
    [SerializeField] private GameObject selectLocationText;
    [SerializeField] private TextMeshProUGUI locationFullText;
    
    [SerializeField, Header("Character")] private ManagedImage characterImage;
    [SerializeField] private TextMeshProUGUI characterName;
    [SerializeField] private TextMeshProUGUI levelLockedIndicator;

    [SerializeField, Header("Items to find")] private MapFindableCell mapFindableCellPrefab;
    [SerializeField] private Transform rareCatsContainer;
    [SerializeField] private TextMeshProUGUI rareCatsTitle;

    [SerializeField] private Transform furnitureContainer;
    [SerializeField] private Transform hatContainer;
    [SerializeField] private Transform chestsContainer;

    [SerializeField] private TextMeshProUGUI furnitureTitle;
    [SerializeField] private TextMeshProUGUI hatTitle;

    [SerializeField] private EventItemsContainer eventItemsContainer;
    
    [SerializeField] private Image lightRays;
    
    /// <summary>
    /// Backing field for LockView. While it is set, ClosePanel still turns off the light rays and
    /// restores the quest popup, but it skips clearing and hiding; the setter also disables the
    /// close button.
    /// </summary>
    private bool lockView;
    public bool LockView
    {
        get
        {
            return lockView;
        }

        set
        {
            lockView = value;
            
            closeButton.Interactable = !lockView;
        }
    }

    MapLocation currentLocation;
    public MapLocation CurrentLocation
    {
         get
        {
            return currentLocation;
        }
        set
        {
            currentLocation = value;
        }
    }

    /// <summary>
    /// Set through SetVisitButtonLocked and read only by ConfigureVisitButton, so a change shows
    /// after the next call to that method.
    /// </summary>
    private bool lockVisitButton;

    /// <summary>
    /// When true, VisitButtonPressed limits the cat selection to one cat.
    /// </summary>
    public bool FtuMode { get; set; }

    private void Awake()
    {            
        kittyIcons = new List<MapKittyIcon>();
        if (locationImage != null)
        {
            // The location image only takes hits where its pixel alpha is at least 0.4, so
            // transparent areas ignore taps.
            locationImage.alphaHitTestMinimumThreshold = 0.4f;
        }
    }
    
    private void Update()
    {
        if (lightRays != null && lightRays.gameObject.activeSelf)
        {
            // Spins the rays at 50 degrees per second on unscaled time, so they keep turning when
            // Time.timeScale is zero; at 60 fps each frame turns them by about 0.83 degrees.
            lightRays.transform.Rotate(0.0f, 0.0f, -50.0f * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// Fills the view for a location. pulseRush makes each kitty icon pulse and turns off the map's
    /// cat button. islandLocation swaps the cat, furniture and hat sections for the chest section.
    /// </summary>
    public void ConfigureLocation(MapLocation location, bool pulseRush, bool islandLocation)
    {
        if (location == null)
            return;
        // The quest popup stays hidden while the view is open; ClosePanel shows it again.
        QuestPopupPanel questPopupPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        if (questPopupPanel != null)
        {
            questPopupPanel.gameObject.SetActive(false);
        }
        
        if (kittyIcons == null)
            kittyIcons = new List<MapKittyIcon>();

        locationTitle.text = locationTitleBack.text = location.LocationItem.NameText;
        currentLocation = location;
        locationIcon.sprite = location.MapIcon;
        // Sets currentLocation before clearing, so ClearIcons also searches the new location's
        // anchors. Icons and cells from the previously shown location are removed before new ones
        // are spawned.
        ClearIcons();
        // Spawns one icon per kitty at the location, stopping at the first limit reached: one icon
        // for an island, the per-location cat limit, or the number of anchors. For example, 4
        // kitties, a limit of 3 and 2 anchors give two icons.
        for (int i = 0; i < location.KittiesAtLocation.Count; i++)
        {
            if (currentLocation.LocationItem as IslandLocationItem != null && i >= 1)
                break;
            
            if (i >= PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation)
                break;
         
            if (location.MapZoomedAnchors.KittyAnchors.Length <= i)
                break;
                        
            GameObject icon = Instantiate(kittyIconPrefab, location.MapZoomedAnchors.KittyAnchors[i]);

            if (icon != null)
            {
                MapKittyIcon mapKittyIcon = icon.GetComponent<MapKittyIcon>();
                mapKittyIcon.SetIcon(location.KittiesAtLocation[i]);
                kittyIcons.Add(mapKittyIcon);
                mapKittyIcon.PulseRush(pulseRush);
            }
        }
        if (location.MapZoomedAnchors != null && location.MapZoomedAnchors.IconAnchor != null)
        {
            // Moves the location icon only when an anchor is provided; otherwise it keeps its
            // previous position.
            locationIcon.transform.position = location.MapZoomedAnchors.IconAnchor.position;
        }
        
        locationImage.SetSprite(ManagedSprite.GetParameterWrapper(location.LocationItem, true));
        locationImage.preserveAspect = true;

        PopulateFindableRareCats();
        PopulateFindableFurnitureItems();
        PopulateFindableHatItems();
        PopulateFindableChests();
        
        ConfigureVisitButton();

        // The map's cat button becomes interactable only when the player owns this location item
        // and no rush pulse is active.
        bool showMapCharacterProgress = LocationInventory.Instance.GetItems().Contains(location.LocationItem.Id);

        if (pulseRush)
        {
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().CatButtonInteractivity(false);
        }
        else
        {
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().CatButtonInteractivity(showMapCharacterProgress);
        }

        // Toggling each container's parent hides the whole section around a grid, not just its
        // cells.
        rareCatsContainer.transform.parent.gameObject.SetActive(!islandLocation);
        furnitureContainer.transform.parent.gameObject.SetActive(!islandLocation);
        hatContainer.transform.parent.gameObject.SetActive(!islandLocation);
        chestsContainer.transform.parent.gameObject.SetActive(islandLocation);

        List<IReward<PlayerReward>> list = new List<IReward<PlayerReward>>();
        foreach (IReward<PlayerReward> reward in location.LocationItem.LocationKitties)
        {
            list.Add(reward);
        }
        foreach (IReward<PlayerReward> reward in location.LocationItem.LocationFurniture)
        {
            list.Add(reward);
        }
        foreach (IReward<PlayerReward> reward in location.LocationItem.LocationHats)
        {
            list.Add(reward);
        }
    }

    /// <summary>
    /// Shows the first character's introduction dialogue at most once per location. It runs only
    /// for non-island locations whose unlock level is known and not above the player's level, and
    /// only when the location id is not yet in the introduced set. The id is saved before the
    /// dialogue opens, so reopening the view does not repeat it.
    /// </summary>
    private void TryIntroducingLocation()
    {
        if (currentLocation == null)
            return;
        LocationItem locationItem = currentLocation.LocationItem;
        if (locationItem == null || locationItem is IslandLocationItem)
        {
            return;
        }
        
        int? unlockedLevel = LocationManager.Instance.GetUnlockedLevel(locationItem);
        if (unlockedLevel != null)
        {
            if (unlockedLevel > (int)PlayerLevel.Instance.Level)
                return;
        }
        else
        {
            return;
        }
        
        if (LocationManager.Instance.IntroducedLocations.Contains(locationItem.Id))
        {
            return;
        }

        // The rays stay on until ClosePanel turns them off, and Update spins them while they are
        // active.
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(true);
        }
        
        LocationManager.Instance.IntroducedLocations.Add(locationItem.Id);
        LocationManager.Instance.SaveIntroducedLocations();
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(locationItem.Characters[0].DialogueCharacter, new DialogueComponent
        {
            text = Translation.Get(locationItem.Characters[0].IntroductionTerm),
            term = locationItem.Characters[0].IntroductionTerm,
            expression = DialoguePanel.Expressions.Neutral
        }, null, true);
    }

    /// <summary>
    /// Sets the portrait and name from the location's first character, or makes the portrait
    /// transparent when that entry is null.
    /// </summary>
    private void AddLocationCharacterDetails(MapLocation location)
    {
        CharacterItem character = location.LocationItem.Characters[0];
        if (character == null)
        {
            characterImage.SetSpriteAsTransparent();
            return;
        }
        characterImage.SetSprite(ManagedSprite.GetParameterWrapper(character, false, SpriteManager.TransparentSprite));
        characterName.text = character.Name;
    }

    /// <summary>
    /// Reads currentLocation.LocationItem first, so a current location must be set. When the unlock
    /// level is above the player's level, it shows the unlock text and hides the visit button.
    /// Otherwise the button is interactable only with a free slot and no lock from
    /// SetVisitButtonLocked. The full-location text shows whenever no slot is free, whatever the
    /// level.
    /// </summary>
    public void ConfigureVisitButton()
    {
        int? unlockedLevel = LocationManager.Instance.GetUnlockedLevel(currentLocation.LocationItem);

        int level = (int)unlockedLevel.Value;
        bool canAddAnotherCatToLocation = CanAddAnotherExploringCat();
        if (level > (int)PlayerLevel.Instance.Level)
        {
            if (levelLockedIndicator != null)
            {
                levelLockedIndicator.gameObject.SetActive(true);
                levelLockedIndicator.text = Utils.IconAndText.UnlocksAtLevel(unlockedLevel, false);
            }
           
            visitButton.gameObject.SetActive(false);
        }
        else
        {
            if (levelLockedIndicator != null)
            {
                levelLockedIndicator.gameObject.SetActive(false);
            }
           
            visitButton.gameObject.SetActive(true);
            visitButton.Interactable = canAddAnotherCatToLocation && !lockVisitButton;
            // With no free slot, this line hides the button, overriding the activation two lines
            // above.
            visitButton.gameObject.SetActive(canAddAnotherCatToLocation && currentLocation != null);
        }
        
        locationFullText.gameObject.SetActive(!canAddAnotherCatToLocation);
        selectLocationText.gameObject.SetActive(currentLocation == null);
    }

    /// <summary>
    /// A slot is free when fewer kitties are at the location than the cap, which is 1 for islands
    /// and the exploration per-location limit otherwise. With a limit of 3, two kitties give true
    /// and three give false; no current location gives false.
    /// </summary>
    private bool CanAddAnotherExploringCat()
    {
        if (currentLocation == null)
            return false;
        
        if (currentLocation.LocationItem as IslandLocationItem != null)
            return currentLocation.KittiesAtLocation.Count < 1;
        
        return currentLocation.KittiesAtLocation.Count < PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation;
    }

    /// <summary>
    /// Destroys the kitty icons under the current location's anchors and those in kittyIcons, then
    /// every child of the four findable grids. Unity's Destroy is deferred to the end of the frame,
    /// so these objects still exist for the rest of it.
    /// </summary>
    void ClearIcons()
    {       
        if (currentLocation != null && currentLocation.MapZoomedAnchors != null)
        {
            foreach (Transform anchor in currentLocation.MapZoomedAnchors.KittyAnchors)
            {
                MapKittyIcon icon = anchor.GetComponentInChildren<MapKittyIcon>();
                if (icon != null)
                    Destroy(icon.gameObject);
            }
        }

        foreach (MapKittyIcon kittyIcon in kittyIcons)
        {
            if (kittyIcon != null)
            {
                Destroy(kittyIcon.gameObject);
            }
        }
        kittyIcons.Clear();
        
        foreach (Transform child in rareCatsContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in furnitureContainer)
        {
            Destroy(child.gameObject);
        }
        
        foreach (Transform child in hatContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in chestsContainer)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Removes kitty icons from a given location's anchors only; the grids and the kittyIcons list
    /// are left as they are.
    /// </summary>
    public void ClearIconForLocation(MapLocation location)
    {
        if (location == null)
            return;
        if (location.MapZoomedAnchors == null)
            return;
        
        foreach (Transform anchor in location.MapZoomedAnchors.KittyAnchors)
        {
            MapKittyIcon icon = anchor.GetComponentInChildren<MapKittyIcon>();
            if (icon != null)
                Destroy(icon.gameObject);
        }
    }

    private void OnEnable()
    {
        // Starts the image at scale zero and tweens it to full size in 0.2 seconds on unscaled
        // time, mirroring the shrink in HideIE.
        locationImage.rectTransform.localScale = Vector3.zero;
        locationImage.rectTransform.DOScale(1.0f, 0.2f).SetUpdate(true);

        if (zoomedViewDelegate != null)
        {
            zoomedViewDelegate(true);
        }
        
        // Hides map panel widgets that the zoomed view covers; OnDisable may show the candy bar
        // and gift box bar again.
        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        mapPanel.EventsPanel.ConfigureForMapPanel(null);
        mapPanel.FindableItemsPanel.gameObject.SetActive(false);
        mapPanel.CandyBar.gameObject.SetActive(false);
        mapPanel.GiftBoxProgressBar.gameObject.SetActive(false);
        
        // The portrait is only filled when a location is already set, so ConfigureLocation must
        // run before the view is enabled for the character to appear.
        if (currentLocation != null)
        {
            AddLocationCharacterDetails(currentLocation);
        }
        
        TryIntroducingLocation();
    }
    /// <summary>
    /// Undoes what OnEnable and ConfigureLocation set up. It clears currentLocation, so
    /// ConfigureLocation must run again before ConfigureVisitButton or a visit press.
    /// </summary>
    private void OnDisable()
    {
        if (locationImage != null)
        {
            locationImage.SetSpriteAsTransparent();
        }
        if (characterImage != null)
        {
            characterImage.SetSpriteAsTransparent();
        }
        
        MapManager.Instance.MapTouch.LockGestures = false;
        Singleton<PanelManager>.Instance.GetPanel<MapPanel>().CatButtonInteractivity(true);
        
        gameObject.SetActive(false);

        if (zoomedViewDelegate != null)
        {
            zoomedViewDelegate(false);
        }

        currentLocation = null;

        Singleton<PanelManager>.Instance.GetPanel<MapPanel>().ConfigureEventsPanel();
        // Outside the island map, the candy bar comes back, and the gift box bar too when allowed,
        // only during a Christmas special event that meets its minimum level requirement.
        if (!Singleton<PanelManager>.Instance.GetPanel<MapPanel>().IslandMap.gameObject.activeInHierarchy)
        {
            SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
            if (SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements(specialEvent) && specialEvent.EventCategory == SpecialEventManager.EventCategory.Christmas)
            {
                MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if (mapPanel != null)
                {
                    mapPanel.CandyBar.gameObject.SetActive(true);
                    if (SpecialEventManager.CanShowGiftBoxProgressBar)
                    {
                        mapPanel.GiftBoxProgressBar.gameObject.SetActive(true);
                        mapPanel.GiftBoxProgressBar.Configure();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns off the light rays and restores the quest popup even when the view is locked. Unless
    /// LockView is set, it then disables the visit button, clears the icons and starts the animated
    /// hide.
    /// </summary>
    public void ClosePanel()
    {
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }
        
        QuestPopupPanel questPopupPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        if (questPopupPanel != null)
        {
            questPopupPanel.gameObject.SetActive(true);
        }
        if (!LockView)
        {
            if (visitButton != null)
            {
                visitButton.Interactable = false;
            }
            ClearIcons();
            Hide();
        }
    }
    public void Hide()
    {
        StartCoroutine(HideIE());
    }
    /// <summary>
    /// Shrinks the image over 0.2 seconds and waits 0.21 real seconds, just past the tween's end,
    /// before deactivating the object.
    /// </summary>
    IEnumerator HideIE()
    {
        locationImage.rectTransform.DOScale(0.0f, 0.2f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.21f);
        gameObject.SetActive(false);
        ClearIcons();
    }

    /// <summary>
    /// When MapManager already holds an explorer kitty, selection is skipped and that kitty goes
    /// straight to the lures panel, which is told to keep it.
    /// </summary>
    public void VisitButtonPressed()
    {
        if (MapManager.Instance.CurrentExplorerKitty != null)
        {
            Singleton<PanelManager>.Instance.GetPanel<LuresPanel>().SetPreserveExploringKitty(true);
            OnCatSelectionMade(new CustomKittyAttributes[1] { MapManager.Instance.CurrentExplorerKitty });
        }
        else
        {
            Singleton<PanelManager>.Instance.GetPanel<LuresPanel>().SetPreserveExploringKitty(false);
            
            // The number of cats that may be picked equals the free slots. For example, a limit of
            // 3 with one kitty present allows 2; an island allows 1 minus the kitties present, and
            // FtuMode or a null SirHerbertSherbet forces the value to 1.
            int selectLimit = PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation - currentLocation.KittiesAtLocation.Count;
            if (currentLocation.LocationItem as IslandLocationItem != null)
            {
                selectLimit = 1 - currentLocation.KittiesAtLocation.Count;
            }

            if (PlayerKitties.Instance.SirHerbertSherbet == null || FtuMode)
            {
                selectLimit = 1;
            }

            CatSelectionPanel.SelectCats(Translation.Get("Panels/Common/Term/Select"), selectLimit, false, CatSelectValidation, CatSelectionConfigure, OnCatSelectionMade);
        }
    }

    /// <summary>
    /// Tags cells for quest 1 when it is an exploration quest for this location that has a
    /// personality trait or an interest set. Each cell whose kitty matches the trait or the
    /// interest gets the quest giver; other cells get null. If any condition fails, the cells are
    /// left untouched.
    /// </summary>
    private void CatSelectionConfigure(List<CatSelectCell> cells)
    {
        IQuest quest = Singleton<KittyQuestManager>.Instance.Quests.GetQuest(1);
        if (quest == null)
            return;
        var explorationQuest = quest as ExplorationQuestFactory.ExplorationQuest;
        if (explorationQuest == null)
            return;
        if (string.IsNullOrEmpty(explorationQuest.PersonalityTrait) && string.IsNullOrEmpty(explorationQuest.CatInterest))
            return;
        if (string.IsNullOrEmpty(explorationQuest.LocationID) || explorationQuest.LocationID != CurrentLocation.LocationItem.Id)
            return;
        var questCharacter = CharacterManager.GetCharacter(explorationQuest.QuestGiver.identifier);
        if (questCharacter == null)
            return;
        foreach (var cell in cells)
        {
            bool isQuest = 
                explorationQuest.PersonalityTrait == cell.Kitty.personalities || 
                explorationQuest.CatInterest == cell.Kitty.interests;
            cell.SetQuestCharacter(isQuest ? questCharacter : null);
        }

        // The descending sort on ShowingQuest puts quest cells first. Sibling indexes are then
        // rewritten so the on-screen order follows the sorted list.
        cells.Sort((a, b) => b.ShowingQuest.CompareTo(a.ShowingQuest));

        var count = cells.Count;
        for (int i = 0; i < count; i++)
        {
            cells[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Only cats that are placed and not currently exploring can be picked.
    /// </summary>
    private bool CatSelectValidation(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return false;
        }
        if (PlayerKitties.Instance.IsExploring(kitty))
        {
            return false;
        }

        return PlayerKitties.Instance.IsPlaced(kitty);
    }

    /// <summary>
    /// A null selection does nothing. An island location passes zero or one cats to
    /// ConfigureIslandLures and ignores larger selections. Other locations need at least one cat
    /// before Configure is called.
    /// </summary>
    private void OnCatSelectionMade(CustomKittyAttributes[] kitties)
    {
        if (currentLocation == null)
        {
            MKLog.Log("[MapZoomedView] OnCatSelectionMade(): currentLocation == null", "red");
            return;
        }
        
        if (kitties == null)
        {
            return;
        }
        if (currentLocation.LocationItem as IslandLocationItem != null)
        {
            if (kitties.Length > 1)
                return;
            LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
            if (luresPanel != null)
            {
                luresPanel.ConfigureIslandLures(kitties, currentLocation.LocationItem as IslandLocationItem);
            }
        }
        else if (kitties.Length > 0)
        {
            LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
            if (luresPanel != null)
            {
                luresPanel.Configure(kitties, currentLocation.LocationItem);
            }
        }
    }

    private string FormatCount(int owned, int found)
    {
        // For example, 2 and 5 give "2/5".
        return $"{owned}/{found}";
    }

    /// <summary>
    /// Counts the location's kitty rewards minus those still unfound; for example, 6 rewards with 2
    /// unfound give 4.
    /// </summary>
    private int FindOwnedCats()
    {
        return currentLocation.LocationItem.LocationKitties.Count - currentLocation.LocationItem.LocationKittiesUnfound.Count;
    }

    /// <summary>
    /// Counts the non-null items that ItemManager reports as owned; a null list gives 0.
    /// </summary>
    private int FindOwnedShopItems(List<ShopItem> items)
    {
        int count = 0;
        
        if (items == null)
        {
            return count;
        }
        
        foreach (ShopItem item in items)
        {
            if (item == null)
                continue;
            if (ItemManager.Instance.GetItemOwned(item))
            {
                count++;
            }
        }
        
        return count;
    }

    /// <summary>
    /// Invoked with true from OnEnable and false from OnDisable.
    /// </summary>
    public delegate void ZoomedViewDelete(bool shown);
    private ZoomedViewDelete zoomedViewDelegate;
    
    public void SetZoomedViewDelegate(ZoomedViewDelete zoomedViewDelegate)
    {
        this.zoomedViewDelegate = zoomedViewDelegate;
    }

    public void SetVisitButtonLocked(bool locked)
    {
        lockVisitButton = locked;
    }

    /// <summary>
    /// Appends a smaller "(found/total)" suffix, such as "Hats (2/5)", with TMP's size tag reducing
    /// the font by 10. It returns the bare title when the total is 0.
    /// </summary>
    private string FindableItemsTitle(string title, int foundCount, int totalCount)
    {
        if (totalCount == 0)
        {
            return title;
        }
        else
        {
            return $"{title} <size=-10>({foundCount}/{totalCount})</size>";
        }
    }

    /// <summary>
    /// Creates a cell for each cat reward and marks it found when the player's collection has a cat
    /// with the same catId. Rewards for the StCatrick cat are skipped while KittyManager hides it
    /// and the player does not own it. GetCatCount applies the same exclusion, so the title's total
    /// matches.
    /// </summary>
    private void PopulateFindableRareCats()
    {
        var rewards = currentLocation.LocationItem.LocationKitties;
        
        MapFindableCell findableCell;
        
        bool found;

        int foundCount = 0;
        
        foreach (CatReward reward in rewards)
        {
            if (KittyManager.Instance.HideStCatrick && reward.KittyItem != null && CheckStCatrickAvailability(reward.KittyItem))
            {
                continue;
            }
            
            findableCell = Instantiate(mapFindableCellPrefab, rareCatsContainer);
            if (findableCell != null)
            {
                if (reward.KittyItem == null)
                    continue;

                var catId = reward.KittyItem.Attributes.catId;
                found = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null;
                findableCell.Configure(ManagedSprite.GetParameterWrapper(reward.KittyItem, true, SpriteManager.TransparentSprite), found);

                if (found)
                {
                    foundCount++;
                }
            }
        }

        rareCatsTitle.text = FindableItemsTitle(Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/RareCats/Title"), foundCount, GetCatCount(rewards));
    }

    /// <summary>
    /// True only when hiding is on, the kitty has the StCatrick id and the player owns no kitty
    /// with that id.
    /// </summary>
    private bool CheckStCatrickAvailability(KittyItem kitty)
    {
        return KittyManager.Instance.HideStCatrick && kitty.Attributes.catId == PlayerKitties.Instance.StCatrickIdentifier && !PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.StCatrickIdentifier);
    }

    /// <summary>
    /// Counts the rewards that have a kitty item and pass the StCatrick check. For example, 5
    /// rewards, one with no item and one hidden StCatrick, give 3.
    /// </summary>
    private int GetCatCount(List<CatReward> rewards)
    {
        int totalRewardCatCount = 0;

        foreach (CatReward reward in rewards)
        {
            KittyItem item = reward.KittyItem;
            if (item == null)
                continue;
            if (CheckStCatrickAvailability(item))
            {
                continue;
            }

            totalRewardCatCount++;
        }

        return totalRewardCatCount;
    }

    /// <summary>
    /// Adds one cell for each KittyChestType value. Each cell is configured as found, so chests
    /// show in white with no ownership check.
    /// </summary>
    private void PopulateFindableChests()
    {
        MapFindableCell findableCell;

        KittyChestsManager.KittyChestType[] chestTypes =
            ((IEnumerable<KittyChestsManager.KittyChestType>) Enum.GetValues(typeof(KittyChestsManager.KittyChestType)))
            .Cast<KittyChestsManager.KittyChestType>()
            .ToArray();

        foreach (KittyChestsManager.KittyChestType chestType in chestTypes)
        {
            findableCell = Instantiate(mapFindableCellPrefab, chestsContainer);

            if (findableCell != null)
            {
                findableCell.Configure(ManagedSprite.GetParameterWrapper(chestType, false, SpriteManager.TransparentSprite),true);
            }
        }
    }

    /// <summary>
    /// Each furniture reward gets a cell, shown as found when ItemManager reports its shop item
    /// owned. The title's total is rewards.Count.
    /// </summary>
    private void PopulateFindableFurnitureItems()
    {
        var rewards = currentLocation.LocationItem.LocationFurniture;

        MapFindableCell findableCell;

        bool found;

        int count = 0;
        
        foreach (FurnitureReward reward in rewards)
        {
            findableCell = Instantiate(mapFindableCellPrefab, furnitureContainer);
            if (findableCell != null)
            {
                if (reward.ShopItem == null)
                    continue;

                found = ItemManager.Instance.GetItemOwned(reward.ShopItem);
                findableCell.Configure(ManagedSprite.GetParameterWrapper(reward.ShopItem, true, SpriteManager.TransparentSprite), found);

                if (found)
                {
                    count++;
                }
            }
        }

        furnitureTitle.text = FindableItemsTitle(Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Furniture/Title"), count, rewards.Count);
    }

    /// <summary>
    /// Follows the same pattern as furniture, with HatManager deciding whether each hat is
    /// unlocked.
    /// </summary>
    private void PopulateFindableHatItems()
    {
        var rewards = currentLocation.LocationItem.LocationHats;

        MapFindableCell findableCell;

        int count = 0;

        bool isUnlocked;
        foreach (HatReward reward in rewards)
        {
            findableCell = Instantiate(mapFindableCellPrefab, hatContainer);
            if (findableCell != null)
            {
                if (reward.HatItem == null)
                    continue;

                isUnlocked = HatManager.Instance.IsHatUnlocked(reward.HatItem);

                findableCell.Configure(ManagedSprite.GetParameterWrapper(reward.HatItem, true, SpriteManager.TransparentSprite), isUnlocked);
            
                if (isUnlocked)
                {
                    count++;
                }
            }
        }

        hatTitle.text = FindableItemsTitle(Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Hats/Title"), count, rewards.Count);
    }

    /// <summary>
    /// Returns the first spawned kitty icon, or null when there is none.
    /// </summary>
    public MapKittyIcon GetFirstIcon()
    {
        if (kittyIcons == null || kittyIcons.Count == 0)
        {
            return null;
        }
        return kittyIcons[0];
    }
}
