/*
 * Runs the world map panel: its widgets, chest HUD, special-event panels, the mystery island view
 * and the tutorial steps that restrict which controls can be tapped. OnShow sets up the HUD, the
 * zoom target, an optional character intro, the visit card, the chest popup, the event panels and
 * the gift box bar. Update then polls every frame to refresh the exploration badge, the chest
 * reset timer, the blinking chest lights, the event panel and the candy bar. The Force methods
 * lock buttons and map locations so only one tap is possible, and ReturnToNormal undoes them.
 * OnHide marks inventory locations visited, hides the map level and restores the house UI.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static KittyItem;

public class MapPanel : Panel
{
    public delegate void MysteryIslandDelegate();

    /// <summary>
    /// Set by ShowWithLocation, read by OnShow to zoom to that location and to suppress the gift
    /// box bar, and cleared in OnHide.
    /// </summary>
    LocationItem location;

    /// <summary>
    /// One-shot flag: ShowWithUnlockedCharacter sets it and OnShow consumes and clears it.
    /// </summary>
    bool showCharacterIntro;

    [SerializeField]
    MapManager mapManager;

    [SerializeField]
    KittyButton catButton;

    [SerializeField]
    KittyButton homeButton;

    [Header("Mystery Island")]
    [SerializeField]
    KittyButton mysteryIslandButton;
    [SerializeField]
    Transform mysteryIslandNotification;
    [SerializeField]
    TextMeshProUGUI mysteryIslandNotificationCount;

    [SerializeField]
    KittyButton returnToMapButton;

    [SerializeField]
    KittyButton visitButton;

    [SerializeField]
    Canvas canvas;

    [SerializeField]
    MapVisitCatCell visitCatCell;

    [SerializeField]
    Transform islandMap;

    [SerializeField]
    TextMeshProUGUI chestTime;

    [SerializeField]
    ChestRewardsPopup chestRewardsPopup;

    [SerializeField]
    Image chestRewardsBackground;

    [SerializeField]
    Transform lightsGroup;

    [SerializeField]
    EventsPanel eventsPanel;

    [SerializeField]
    FindableItemsPanel findableItemsPanel;

    [Header("Location details")]
    [SerializeField]
    Transform zoomedView;

    [Header("Special events")]
    [SerializeField]
    GiftBoxProgressBar giftBoxProgressBar;
    [SerializeField]
    CandyBar candyBar;

    [Header("Overlay")]
    [SerializeField]
    Transform overlay;

    /// <summary>
    /// Filled lazily from child MapLocation components, inactive ones included, by OnShow or
    /// ForceTapLocation. ForceZoomedView reads it without filling it, so it relies on OnShow having
    /// run first.
    /// </summary>
    MapLocation[] locations;

    /// <summary>
    /// Holds the tutorial hand currently looping. KillHand cleans it up so only one exists at a
    /// time.
    /// </summary>
    TutorialHand tutorialHand;

    /// <summary>
    /// One-shot callback: OnMysteryIsland invokes it once and then clears it.
    /// </summary>
    MysteryIslandDelegate mysteryIslandDelegate;

    /// <summary>
    /// The lights blink with 1 s on and 0.5 s off phases. lightDisplayTime starts at the off
    /// duration, so the first toggle comes after 0.5 s.
    /// </summary>
    const float lightOnTime = 1.0f;
    const float lightOffTime = 0.5f;
    float lightDisplayTime = lightOffTime;
    float lightTime;

    public LocationItem Location
    {
        get { return location; }
    }

    public MapManager MapManager
    {
        get { return mapManager; }
    }

    public KittyButton MysteryIslandButton
    {
        get { return mysteryIslandButton; }
    }

    public Transform IslandMap
    {
        get { return islandMap; }
    }
    public EventsPanel EventsPanel
    {
        get { return eventsPanel; }
    }
    public FindableItemsPanel FindableItemsPanel
    {
        get { return findableItemsPanel; }
    }
    public Transform ZoomedView
    {
        get { return zoomedView; }
    }
    public GiftBoxProgressBar GiftBoxProgressBar
    {
        get { return giftBoxProgressBar; }
    }
    public CandyBar CandyBar
    {
        get { return candyBar; }
    }
    public Transform Overlay
    {
        get { return overlay; }
    }

    public void SetMysteryIslandDelegate(MysteryIslandDelegate mysteryIslandDelegate = null)
    {
        this.mysteryIslandDelegate = mysteryIslandDelegate;
    }

    /// <summary>
    /// Chests are reset only when asked to, independently of whether the HUD is shown or hidden.
    /// </summary>
    public void ShowChestHUD(bool show = true, bool reset = false)
    {
        chestTime.gameObject.SetActive(show);
        chestRewardsPopup.gameObject.SetActive(show);
        chestRewardsBackground.gameObject.SetActive(show);

        if(reset)
        {
            KittyChestsManager.Instance.ResetChests();
        }
    }

    /// <summary>
    /// The panel is shown only while an event is current and the manager is not disabled. Its
    /// callback opens the candy store panel.
    /// </summary>
    public void ConfigureEventsPanel()
    {
        if (SpecialEventManager.Instance == null)
            return;

        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;

        bool showPanel = specialEvent != null && !SpecialEventManager.IsSpecialEventManagerDisabled;

        eventsPanel.gameObject.SetActive(showPanel);
        
        if (showPanel)
        {
            eventsPanel.ConfigureWithEvent(specialEvent, () =>
            {
                PanelManager.Instance.ShowPanel(typeof(CandyStorePanel), false);
            });
        }
    }

    /// <summary>
    /// Lights blink only after the mystery island story is complete and some unlocked chest is
    /// still unfound. They also need the count of locations holding exactly one kitty to differ
    /// from that remaining count. Example: 5 chests with 1 Locked and 2 Found leave 2 remaining, so
    /// two single-kitty locations give false and three give true.
    /// </summary>
    bool CanShowChestHUDLights()
    {
        if (!StoryMomentManager.Instance.HasCompletedMysteryIsland)
            return false;

        int lockedCount = 0;
        int foundCount = 0;
        foreach (KittyChestsManager.KittyChestItem chest in KittyChestsManager.Instance.FoundChests)
        {
            if (chest.foundState == KittyChestsManager.ChestFoundStates.Locked)
                lockedCount++;

            if (chest.foundState == KittyChestsManager.ChestFoundStates.Found)
                foundCount++;
        }

        // True here when every chest that is not Locked is already Found.
        if (foundCount == KittyChestsManager.Instance.FoundChests.Count - lockedCount)
            return false;

        int lastHiddenCount = 0;
        foreach (LocationItem location in LocationManager.Instance.IslandLocations)
        {
            global::MapLocation mapLocation = global::MapManager.Instance.GetMapLocationFromLocationItem(location);

            if (mapLocation == null)
                continue;

            if (mapLocation.KittiesAtLocation.Count == 1)
                lastHiddenCount++;
        }

        if (lastHiddenCount == KittyChestsManager.Instance.FoundChests.Count - lockedCount - foundCount)
            return false;

        return true;
    }

    /// <summary>
    /// Uses unscaled time so blinking continues while the time scale is zero. Lights are gathered
    /// including inactive ones, because lights switched off in the previous phase must be found
    /// again to switch back on.
    /// </summary>
    private void ToggleLights()
    {
        lightTime += Time.unscaledDeltaTime;

        Image[] lights = lightsGroup.GetComponentsInChildren<Image>(true);

        if (lights == null)
            return;

        foreach (Image light in lights)
        {
            // Each light inverts its own state, so lights that start in different states stay out
            // of step with each other.
            if (lightTime >= lightDisplayTime)
                light.gameObject.SetActive(light.gameObject.activeInHierarchy ? false : true);
        }

        if (lightTime >= lightDisplayTime)
        {
            // Swaps between the two durations and restarts the timer. For example, an interval of
            // 0.5 is followed by 1.0.
            lightDisplayTime = lightDisplayTime == lightOnTime ? lightOffTime : lightOnTime;
            lightTime = 0.0f;
        }
    }

    /// <summary>
    /// The return-to-house callback runs at most once, is cleared, and only then is the panel
    /// hidden.
    /// </summary>
    public void CloseMap()
    {
        PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons();
        MapManager.Instance.CurrentExplorerKitty = null;
        if (MapManager.Instance.returnToHouseDelegate != null)
            MapManager.Instance.returnToHouseDelegate();

        MapManager.Instance.returnToHouseDelegate = null;
        Hide();
    }

    public void ShowMapExplorationCount()
    {
        int exploringMysteryIslandCats = ExplorationManager.Instance.ExploringMysteryIslandCats.Count;
        // The badge is visible only while at least one cat is exploring the mystery island, and
        // the text is updated only then.
        mysteryIslandNotification.gameObject.SetActive(exploringMysteryIslandCats > 0);

        if (exploringMysteryIslandCats > 0)
            mysteryIslandNotificationCount.text = string.Format("{0}", exploringMysteryIslandCats);
    }

    public void ShowWithLocation(LocationItem location)
    {
        this.location = location;

        Show();
    }

    public void ShowWithUnlockedCharacter()
    {
        // Stores DateTime.MaxValue as the map character date before showing the intro.
        PlayerInventory.Instance.ShowMapCharacterDate.Value = DateTime.MaxValue;
        showCharacterIntro = true;
        Show();
    }

    /// <summary>
    /// Show runs first so that OnShow's panel setup happens before OnMysteryIsland hides the events
    /// panel and the gift box bar again.
    /// </summary>
    public void ShowMysteryIsland()
    {
        Show();
        OnMysteryIsland();
    }

    void Update()
    {
        ShowMapExplorationCount();

        // When chests can be gathered, they are reset and the popup cells are refreshed in the
        // same frame.
        if(KittyChestsManager.Instance.CanGatherChests ())
        {
            KittyChestsManager.Instance.ResetChests();
            UpdateChestCells();
        }

        // Rebuilt every frame so the countdown stays current.
        chestTime.text = string.Format("{0} {1}", Translation.Get("Panels/MapPanel/ResetsInText"), KittyChestsManager.Instance.GatherDateTimeFormat());

        if (CanShowChestHUDLights())
            ToggleLights();

        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;

        if (specialEvent != null)
            eventsPanel.ConfigureForMapPanel(specialEvent, CanShowSpecialEventsPanel(specialEvent));

        ConfigureCandyBar();
    }

    public void ConfigureCandyBar()
    {
        // Left untouched while the zoomed location view is open.
        if (zoomedView.gameObject.activeInHierarchy)
            return;

        // candy bar
        if (candyBar != null)
        {
            candyBar.gameObject.SetActive(SpecialEventManager.CanShowSpecialEventCurrency);

            // special event candy count
            candyBar.CandyAmount.text = string.Format("{0}", Singleton<CandyManager>.Instance.CandyAmount.Value.ToString("n0"));
        }
    }

    private bool CanShowSpecialEventsPanel(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
            return false;

        // The events panel is hidden on the map while the findable items panel, the island map or
        // the zoomed view is open, or while the player is below the special event minimum level.
        return !findableItemsPanel.gameObject.activeInHierarchy
            && !islandMap.gameObject.activeInHierarchy
            && !zoomedView.gameObject.activeInHierarchy
            && PlayerLevel.Instance.Level.Value >= PlayerDataManager.Instance.IAP.SpecialEventMinLevel;
    }

    /// <summary>
    /// The button is also allowed mid-story when the stored current story moment group is exactly
    /// "MysteryIsland".
    /// </summary>
    bool AllowMysteryIslandButtonInteraction()
    {
        if (StoryMomentManager.Instance.HasCompletedMysteryIsland)
            return true;

        if (TorvaRa.MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty) == "MysteryIsland")
            return true;

        return false;
    }

    protected override void OnShow()
    {
        base.OnShow();

        HouseController.Instance.UpdateQuestPanelSiblingIndex(this, true);

        mysteryIslandButton.Interactable = AllowMysteryIslandButtonInteraction();

        // Collected once and reused on later shows.
        if (locations == null)
        {
            locations = GetComponentsInChildren<MapLocation>(true);
        }

        PanelManager.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer (false);
		PanelManager.Instance.GetPanel<HUDPanel>().ShowMapPanel ();

        if (location != null)
        {
            MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false, false);
        }

        // Introduces only the first character of the unlocked location, with an empty completion
        // callback.
        if (showCharacterIntro)
        {
            LocationItem previousLocation = PlayerLevel.Instance.GetUnlockedLocation();

            if (previousLocation != null)
            {
                UnlockItem(previousLocation.Characters[0].IntroductionTerm, () =>
                {
                }, previousLocation.Characters[0].DialogueCharacter);
            }
        }

        // Cleared even when no location was unlocked, so a later Show never repeats the intro.
        showCharacterIntro = false;
        catButton.gameObject.SetActive(false);

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyExplorationShown, false);

        // show the visit card if we have a cat returned from adventure.
        if (MapManager.Instance.CurrentExplorerKitty != null)
        {
            visitCatCell.SetCat (MapManager.Instance.CurrentExplorerKitty);
            visitCatCell.gameObject.SetActive(true);
        } else
        {
            visitCatCell.gameObject.SetActive(false);
        }

        chestTime.text = string.Format("{0} {1}", Translation.Get("Panels/MapPanel/ResetsInText"), KittyChestsManager.Instance.GatherDateTimeFormat());
        chestRewardsPopup.Configure();
		UpdateChestCells ();

		// Removing the handler before adding it keeps repeated shows from stacking duplicate
		// handlers.
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;

        // The chest HUD is visible only from the level that shows the mystery island story moment.
        ShowChestHUD(PlayerLevel.Instance.Level >= PlayerDataManager.Instance.FTU.LevelToShowMysteryIslandStoryMoment);

        ConfigureEventsPanel();

        // The bar is hidden first and re-enabled only for a plain map open, one without a target
        // location.
        giftBoxProgressBar.gameObject.SetActive(false);

        if(location == null && SpecialEventManager.CanShowGiftBoxProgressBar)
        {
            giftBoxProgressBar.gameObject.SetActive(true);
            giftBoxProgressBar.Configure();
        }

        if (!KittyManager.Instance.HideStCatrick)
        {
            TryIntroducingKitties();
        }
    }

    void TryIntroducingKitties()
    {
        // Skipped when no kitties are queued, or before free play or the first-time flow is
        // finished.
        if (KittyManager.Instance.KittiesToIntroduce.Count == 0)
            return;

        if (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
            return;

        // introduce early
        KittyIntroductionPanel kittyIntroductionPanel;
        // Each queued kitty is handed to the introduction panel, and the panel is looked up again
        // for every kitty.
        foreach (KittyItem kittyItem in KittyManager.Instance.KittiesToIntroduce)
        {
            kittyIntroductionPanel = PanelManager.Instance.GetPanel<KittyIntroductionPanel>();
            if (kittyIntroductionPanel != null)
                kittyIntroductionPanel.IntroduceKitty(kittyItem.Attributes);
        }
    }

    public void HideFindableItemsPanel()
    {
        if(findableItemsPanel != null)
        {
            findableItemsPanel.gameObject.SetActive(false);
        }
        // Reconfigured because the events panel visibility depends on which sub-panels are open.
        ConfigureEventsPanel();
    }

    public void ClearVisitCell()
    {
        if (visitCatCell != null)
        {
            visitCatCell.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opening the island hides the events panel and the gift box bar. HideMysteryIsland restores
    /// them under the same conditions OnShow uses.
    /// </summary>
    public void OnMysteryIsland()
    {
        islandMap.gameObject.SetActive(true);
        returnToMapButton.gameObject.SetActive(true);

        if (mysteryIslandDelegate != null)
            mysteryIslandDelegate();

        mysteryIslandDelegate = null;

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI2_LureIntro, true);
        eventsPanel.gameObject.SetActive(false);
        giftBoxProgressBar.gameObject.SetActive(false);
    }

    public void HideMysteryIsland()
    {
        islandMap.gameObject.SetActive(false);
        returnToMapButton.gameObject.SetActive(false);
        ConfigureEventsPanel();

        if (location == null && SpecialEventManager.CanShowGiftBoxProgressBar)
        {
            giftBoxProgressBar.gameObject.SetActive(true);
            giftBoxProgressBar.Configure();
        }
    }

	public void UpdateChestCells() {

		if(chestRewardsPopup != null)
        {
			chestRewardsPopup.UpdateCells ();
		}
	}

    /// <summary>
    /// Clears the explorer kitty and the zoomed location, marks every location in LocationInventory
    /// as visited, hides the map level and refreshes the house UI. base.OnHide runs last.
    /// </summary>
    protected override void OnHide()
    {
        PanelManager.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer (true);
        MapManager.Instance.CurrentExplorerKitty = null;
        MapManager.Instance.ZoomedLocation.CurrentLocation = null;

        foreach (string id in LocationInventory.Instance.GetItems())
        {
            HouseController.Instance.SetLocationVisited(id, true);
        }

        location = null;

        MapManager.Instance.HideLevel();

        HouseController.Instance.UpdateRoomInfo();

        HouseController.Instance.UpdateQuestPanelSiblingIndex(null, false);

        QuestPopupPanel questPopupPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        if (questPopupPanel != null)
            questPopupPanel.gameObject.SetActive(true);

        PanelManager.Instance.GetPanel<HUDPanel>().CloseChestHud();

        base.OnHide();
    }

    /// <summary>
    /// Shows one line of dialogue with a Neutral expression, its text translated from
    /// introductionTerm. RachelGoodall is the default speaker.
    /// </summary>
    void UnlockItem(string introductionTerm, DialoguePanel.DialogueCompleteDelegate completeDelegate, DialoguePanel.DialogueCharacters character = DialoguePanel.DialogueCharacters.RachelGoodall)
    {
        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();

        // show the unlocked area
        DialogueComponent dialogueComponent = new DialogueComponent()
        {
            text = Translation.Get(introductionTerm),
            term = introductionTerm,
            expression = DialoguePanel.Expressions.Neutral
        };

        dialoguePanel.ShowDialogue(character, dialogueComponent, completeDelegate, false);
    }

    public void CatButtonInteractivity(bool interactable = true)
    {
        catButton.Interactable = interactable;
    }

    /// <summary>
    /// All map buttons are disabled. Passing true leaves only the mystery island button
    /// interactable. The zoomed view and all locations are locked.
    /// </summary>
    public void LockAll(bool excludeMysteryIsland = false)
    {
        TorvaRa.MKLog.Log("================LOCK ALL");

        catButton.Interactable = false;
        homeButton.Interactable = false;
        visitButton.Interactable = false;
        mysteryIslandButton.Interactable = excludeMysteryIsland;
        returnToMapButton.Interactable = false;

        mapManager.ZoomedLocation.LockView = true;

        mapManager.LockLocations(true);
    }

	public void ForceTapLocation (LocationItem location = null)
    {
        Debug.LogErrorFormat("Location: {0}", location != null ? location.NameText : "null");

        // Defaults to 0, so a null location or one not found in locations makes the first entry
        // the tapped target.
        int locIndex = 0;

        if (location != null)
        {
            if (locations == null)
            {
                locations = GetComponentsInChildren<MapLocation>(true);
            }

            // The index is the position in the locations array and is passed as is to the
            // MapManager calls below.
            for (int i = 0; i < locations.Length; ++i)
            {
                if (locations [i].LocationItem == location)
                {
                    locIndex = i;
                    Debug.LogErrorFormat("Index found: {0}", locIndex);
                    break;
                }
            }
        }

        Debug.LogErrorFormat("Index: {0}", locIndex);

        TorvaRa.MKLog.Log("================FORCE TAP LOCATION");

        catButton.Interactable = false;
        homeButton.Interactable = false;
        visitButton.Interactable = false;
        mysteryIslandButton.Interactable = false;
        returnToMapButton.Interactable = false;

        mapManager.ZoomedLocation.LockView = true;

        mapManager.LockLocations(true);
        mapManager.UnlockLocation (locIndex);

		mapManager.PulseLocation (locIndex, true);
		mapManager.ShowFTUTapAtLocation (locIndex);
    }

	/// <summary>
	/// Only the visit button stays tappable and pulses. Location 0 is unlocked and pulsed. Any
	/// previous hand is removed before a new one loops on the button with a 1.5 s delay.
	/// </summary>
	public void ForceVisit ()
    {
		TorvaRa.MKLog.Log("================FORCE VISIT");
        catButton.Interactable = false;
        homeButton.Interactable = false;
        mysteryIslandButton.Interactable = false;
        returnToMapButton.Interactable = false;
        visitButton.Interactable = true;
		visitButton.Pulsing = true;

		mapManager.LockLocations (true);
        mapManager.UnlockLocation(0);

        mapManager.PulseLocation (0, true);

        mapManager.ZoomedLocation.LockView = true;

        KillHand ();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI ((RectTransform)visitButton.transform, 0.3f, 1.0f);
		tutorialHand.LoopDelay = 1.5f;
    }

	/// <summary>
	/// All buttons are disabled and location 0 is locked open with a pulse, a forced rush and a tap
	/// hint.
	/// </summary>
	public void ForceRush ()
    {
		TorvaRa.MKLog.Log("================FORCE RUSH");
        catButton.Interactable = false;
        homeButton.Interactable = false;
        visitButton.Interactable = false;
        mysteryIslandButton.Interactable = false;
        returnToMapButton.Interactable = false;

        mapManager.ZoomedLocation.LockView = true;

		mapManager.LockLocations (true);
        mapManager.UnlockLocation(0);

		mapManager.PulseLocation (0, true);
        mapManager.ForceRushAtLocation(0, true);
		mapManager.ShowFTUTapAtLocation (0);
	}

    /// <summary>
    /// Unlike ForceRush, this changes no button or lock state.
    /// </summary>
    public void SoftRush(LocationItem location)
    {
        mapManager.PulseLocation(location, true);
        mapManager.SoftRushAtLocation(location);
        mapManager.ShowFTUTapAtLocation(location);
    }

	/// <summary>
	/// Only the cat button stays tappable and pulses, with a looping hand. OnPanelShown removes the
	/// hand once the cat selection panel opens.
	/// </summary>
	public void ForceCatSelect ()
    {
		TorvaRa.MKLog.Log("================FORCE CAT SELECT");
        catButton.Interactable = true;
        homeButton.Interactable = false;
        visitButton.Interactable = false;
        mysteryIslandButton.Interactable = false;
        returnToMapButton.Interactable = false;
		catButton.Pulsing = true;

        mapManager.ZoomedLocation.LockView = true;

        KillHand ();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI ((RectTransform)catButton.transform, 0.3f, 1.0f);
		tutorialHand.LoopDelay = 1.5f;
    }

	/// <summary>
	/// Re-enables every button, stops pulsing, unlocks the view and locations, and clears the pulse
	/// and rush on location 0 and the soft rush on every collected location.
	/// </summary>
	public void ReturnToNormal ()
    {
		TorvaRa.MKLog.Log("================RETURN TO NORMAL");
        catButton.Interactable = true;
        homeButton.Interactable = true;
        visitButton.Interactable = true;
		visitButton.Pulsing = false;
		catButton.Pulsing = false;

		mysteryIslandButton.Interactable = true;
		mysteryIslandButton.Pulsing = false;

		returnToMapButton.Interactable = true;
		returnToMapButton.Pulsing = false;

        mapManager.ZoomedLocation.LockView = false;

        mapManager.PulseLocation (0, false);
        mapManager.ForceRushAtLocation(0, false);
		mapManager.LockLocations (false);

		if (locations != null)
		{
			foreach (MapLocation location in locations)
			{
				location.SoftRush (false);
			}
		}
    }

    /// <summary>
    /// Only the first matching location is tapped. Island locations use IslandTapped and all others
    /// use IconTapped.
    /// </summary>
    public void ForceZoomedView(LocationItem location)
    {
        for (int i = 0; i < locations.Length; ++i)
        {
            if (locations[i].LocationItem == location)
            {
                if (locations[i].LocationItem as IslandLocationItem != null)
                {
                    locations[i].IslandTapped();
                    break;
                }
                locations[i].IconTapped();
                break;
            }
        }
    }

	void KillHand ()
    {
		if (tutorialHand != null)
        {
			PawManager.Instance.CleanupHand (tutorialHand, true);
			tutorialHand = null;
		}
	}

	/// <summary>
	/// Removes the hand once the cat selection panel appears, which ends the hint from
	/// ForceCatSelect.
	/// </summary>
	void OnPanelShown (Panel panel)
    {
		if (panel is CatSelectionPanel)
        {
			KillHand ();
		}
	}

    /// <summary>
    /// Overridden with an empty body, so the back action does nothing on this panel.
    /// </summary>
    public override void OnBackPressed()
    {
    }
}
