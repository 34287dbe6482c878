/*
 * Drives the main in-game HUD, a Panel subclass whose bars, notification badges and buttons are
 * wired in through serialized fields. Start primes the level bar, the button set, the debug menu
 * entries and the XP doubler badge. Update then refreshes at most once per 0.3 seconds, polling
 * the kitty spawn timer, cards, map exploration, treats, candy, adventures and chests from their
 * singletons and toggling the matching widgets. The public methods open other panels through
 * PanelManager or pass furniture edits on to ItemPlacement. HideButtons and both ShowButtons
 * overloads share the hidingButtons and hidePerminently flags, and the Buttons enum indexes the
 * primary button list.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HUDPanel : Panel
{
	[Header ("Level bar")]
	[SerializeField]
	private LevelBar levelBar;

    /// <summary>
    /// Badge images that are switched on or off by ToggleShopNotification and
    /// ShowMapExplorationCount.
    /// </summary>
    [SerializeField]
	[Header ("Notifications")]
	private Image notificationShop;

    [SerializeField]
	private Image notificationFriends;

    [SerializeField]
	private Image notificationMap;

	[SerializeField]
	private TMPro.TextMeshProUGUI notificationMapCount;

	/// <summary>
	/// Indexed by casting a Buttons value, so the inspector order must match the enum: Shop at 0,
	/// MyStuff at 1, Map at 2, Treats at 3. For example, buttons[(int)Buttons.Map] reads element 2.
	/// </summary>
	[SerializeField]
	[Header ("Primary buttons")]
	private List<KittyButton> buttons;

	[Header ("Furniture edit buttons")]
	[SerializeField]
	private KittyButton furnitureCancelButton;

	[SerializeField]
	private KittyButton furnitureConfirmButton;

	/// <summary>
	/// Shown in place of the confirm button when SwitchCancelAndDoneButtons is passed false, so at
	/// most one of the two is turned on by that method.
	/// </summary>
	[SerializeField]
	private KittyButton furnitureCancelledButton;

	[SerializeField]
	[Header ("Other buttons")]
	private List<KittyButton> mainButtons;

    [SerializeField]
	private KittyButton cameraButton;

	[SerializeField]
	[Header ("Collection")]
	private Transform mainButtonPanel;

	[SerializeField]
	private Transform furnitureButtonPanel;

	[SerializeField]
	private KittyButton settingsButton;

	[SerializeField]
	private TMPro.TextMeshProUGUI randomKittyTime;

	[SerializeField]
	private TMPro.TextMeshProUGUI xpProgress;

	[SerializeField]
	private Image overlay;

	[SerializeField]
	private Transform coinBar;

	[SerializeField]
	private KittyButton addCoinButton;

	[SerializeField]
	private Transform gemBar;

	[SerializeField]
	private KittyButton addGemButton;

	[SerializeField]
	private Transform ribbonBar;

	[SerializeField]
	private Image kittyVisitImage;

	[SerializeField]
	private KittyButton inventoryButton;

	[SerializeField]
	private KittyButton miniCardsButton;

	[Header ("Ads")]
	[SerializeField]
	private KittyButton hurryButton;

	[SerializeField]
	private TMPro.TextMeshProUGUI hurryCost;

	[SerializeField]
	private KittyButton watchButton;

	private bool overrideTutorialLockOnSkipButtons = false;

	[Header ("Special Deal")]
	[SerializeField]
	private SpecialDealBanner specialDealBanner;

	[SerializeField]
	private EventDealBanner eventDealBanner;

	[SerializeField]
	private GameObject specialDealContainer;

	[Header ("Treats")]
	[SerializeField]
	private Image selectedTreatItem;

	[SerializeField]
	private Image selectedTreatImage;

	[SerializeField]
	private TMPro.TextMeshProUGUI selectedTreatName;

	[SerializeField]
	private Transform cookieNode;

	[SerializeField]
	private Transform cupcakeNode;

	[SerializeField]
	private Transform jellyMiceNode;

	[SerializeField]
	private KittyButton furnitureShopButton;

	[SerializeField]
	private KittyButton cancelTreatsButton;

	[SerializeField]
	private SlidingDrawer slidingDrawer;

	[SerializeField]
	private FurniturePurchasePopup furniturePurchasePopup;

	[SerializeField]
	private Transform xpDoubler;

	[SerializeField]
	private ChestHud chestHud;

	[SerializeField]
	private ChestHudGroup chestHudGroup;

	/// <summary>
	/// Time gathered since the last HUD refresh. It starts at the 0.3 second threshold, so the very
	/// first Update refreshes at once instead of waiting.
	/// </summary>
	float uiUpdateDelay = 0.3f;

	bool showAdButtons = false;
	/// <summary>
	/// True after HideButtons and false again after either ShowButtons overload; exposed read-only
	/// through HidingButtons.
	/// </summary>
	bool hidingButtons = false;
	/// <summary>
	/// Set only by HideButtons(true) and cleared by the parameterless ShowButtons. While it is set,
	/// ShowCameraButtons and ShowButtons(bool) do nothing unless their override argument is true.
	/// </summary>
	bool hidePerminently = false;

	/// <summary>
	/// Gates the cancel-treats button together with a selected treat; see CheckSelectedTreat.
	/// </summary>
	bool enableTreatCancelation = false;

	/// <summary>
	/// When true, the tutorial-sensitive Show methods return early, so shop, photo, storage, cards,
	/// collection, card reveal and store panels cannot be opened.
	/// </summary>
	public bool LockTutorialRoomButtons = false;

	#region Public properties

	public List<KittyButton> PrimaryHUDButtons
	{
		get { return buttons; }
	}

	public KittyButton FurnitureCancelButton
	{
		get { return furnitureCancelButton; }
	}

	public KittyButton FurnitureConfirmButton
	{
		get { return furnitureConfirmButton; }
	}

	public KittyButton FurnitureCancelledButton
	{
		get { return furnitureCancelledButton; }
	}

	public KittyButton CameraButton
	{
		get { return cameraButton; }	
	}

	public Transform CoinBar
	{
		get { return coinBar; }
	}

	public Transform GemBar
	{
		get { return gemBar; }
	}

	public Transform RibbonBar
	{
		get { return ribbonBar; }
	}

	public KittyButton InventoryButton
	{
		get { return inventoryButton; }
	}

	 public KittyButton MiniCardsButton
	{
		get { return miniCardsButton; }
	}

	public bool OverrideTutorialLockOnSkipButtons
	{
		get { return overrideTutorialLockOnSkipButtons; }
		set { overrideTutorialLockOnSkipButtons = value; }
	}

	public SpecialDealBanner SpecialDealBanner
	{
		get { return specialDealBanner; }
	}

	public EventDealBanner EventDealBanner
	{
		get { return eventDealBanner; }
	}

	public KittyButton FurnitureShopButton
	{
		get { return furnitureShopButton; }
	}

	public KittyButton CancelTreatsButton
	{
		get { return cancelTreatsButton; }
	}

	public SlidingDrawer SlidingDrawer
	{
		get { return slidingDrawer; }
	}
	public FurniturePurchasePopup FurniturePurchasePopup
	{
		get { return furniturePurchasePopup; }
	}

	public Transform XPDoubler
	{
		get { return xpDoubler; }
	}

	public ChestHud ChestHud
	{
		get { return chestHud; }
	}

	public ChestHudGroup ChestHudGroup
	{
		get { return chestHudGroup; }
	}

	public bool HidingButtons
	{
		get { return hidingButtons; }
	}

	public bool EnableTreatCancelation
	{
		get { return enableTreatCancelation; }
		set { enableTreatCancelation = value; }
	}

	#endregion


	#region Special Events

	[Header ("Special Events")]

	[SerializeField]
	private Transform candyBar;

	public Transform CandyBar
	{
		get { return candyBar; }
	}

	#endregion

	#region Kitty Adventures

	[Header ("Kitty Adventures")]

	[SerializeField]
	private KittyButton kittyAdventuresButton;

	public KittyButton KittyAdventuresButton
	{
		get { return kittyAdventuresButton; }
	}

	/// <summary>
	/// Checks the static disabled flag first, so the manager instance is not read while the feature
	/// is off.
	/// </summary>
	private bool KittyAdventuresUnlocked
	{
		get
		{
			if (KittyAdventuresManager.IsKittyAdventuresDisabled)
			{
				return false;
			}
			return BetterSingleton<KittyAdventuresManager>.Instance.KittyAdventuresUnlocked;
		}
	}

	/// <summary>
	/// The button can be pressed while a challenge is ready or after one has been entered. In the
	/// second case ShowKittyAdventuresLeaderboardPanel shows a message instead of the leaderboard.
	/// </summary>
	private bool IsKittyAdventuresButtonInteractable
	{
		get
		{
			if (KittyAdventuresManager.IsKittyAdventuresDisabled)
			{
				return false;
			}
			return BetterSingleton<KittyAdventuresManager>.Instance.IsChallengeReadyAndAvailable || BetterSingleton<KittyAdventuresManager>.Instance.ChallengeHasBeenEntered;
		}
	}

	#endregion

	#region Monobehaviour

	/// <summary>
	/// Animates the level bar from 0 up to the current XP only below max level, then shows the
	/// button set with the permanent-hide override so it appears even if an earlier
	/// HideButtons(true) set the flag.
	/// </summary>
	private void Start()
	{
		if (PlayerLevel.Instance.Level.Value < PlayerLevel.Instance.MaxLevel)
		{
			UpdateLevelBarProgress(0, PlayerLevel.Instance.XP.Value);
		}

		ShowCameraButtons(MasterCamera.Instance.CurrentCamType, true);

		ConfigureDebugFunctions();

		// Kitty Adventures
		ConfigureKittyAdventuresUI();
		
		// XP DOUBLERS
		xpDoubler.gameObject.SetActive(TorvaRa.MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID));
	}

	/// <summary>
	/// Registers debug menu entries by key, label and callback. The two lambdas add straight to the
	/// candy and ribbon counters.
	/// </summary>
	private void ConfigureDebugFunctions()
	{
		DebugMenu.Instance.SetFunction("CatCollection", "New Cat Collection", ShowInventoryCatCollectionPanel);
		DebugMenu.Instance.SetFunction("CardReveal", "Card Reveal", ShowCardRevealPanel);
		DebugMenu.Instance.SetFunction("LevelUpAllCats", "Level Up All Cats", PlayerKitties.Instance.DebugLevelUpAllCats);
		DebugMenu.Instance.SetFunction("Add10000Candy", "Add 10,000 Candy", delegate
		{
			Singleton<CandyManager>.Instance.CandyAmount.Value += 10000;
		});

		DebugMenu.Instance.SetFunction("Add100Ribbons", "Add 100 Ribbons", delegate
		{
			BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value += 100;
		});
	}

	void PlayIntroductionVideo()
	{
		VideoPlayerPanel videoPlayerPanel = Singleton<PanelManager>.Instance.GetPanel<VideoPlayerPanel>();
		if (videoPlayerPanel != null)
		{
			videoPlayerPanel.Show();
		}
	}

	/// <summary>
	/// Opens the unlocks panel only while the player is below max level; at max level there is
	/// nothing next to show.
	/// </summary>
	public void OnShowNextLevelUnlocks()
	{
		if (PlayerLevel.Instance.Level >= PlayerLevel.Instance.MaxLevel)
		{
			return;
		}
		else
		{
			Singleton<PanelManager>.Instance.ShowPanel(typeof(LevelUnlocksPanel), false);
		}
	}

	/// <summary>
	/// Throttled refresh. Each frame adds deltaTime and work runs once the total reaches 0.3 s. The
	/// total is then reset to zero, not reduced by 0.3, so any overshoot is dropped: at 60 fps,
	/// about 18 frames pass between refreshes.
	/// </summary>
	private void Update()
	{
		uiUpdateDelay += Time.deltaTime;
		if (uiUpdateDelay < 0.3f) return;
		uiUpdateDelay = 0;

		// While cat visits are locked the timer reads a translated paused label; otherwise it
		// shows the formatted time span from KittySpawner.
		if (LockdownManager.Instance.LockCatVisits)
		{
			randomKittyTime.text = Translation.Get("Panels/Common/Term/Paused");
		}
		else
		{
			randomKittyTime.text = Utils.Date.TimeFormat(KittySpawner.Instance.SpawnTimeSpan());
		}

		if (miniCardsButton != null)
		{
			// The mini-cards button appears only when the card manager exists and reports cards.
			// The null test comes first so a missing manager just hides the button.
			miniCardsButton.gameObject.SetActive(
				KittyCardManager.Instance != null && 
				KittyCardManager.Instance.PlayerHasCards
			);
		}
		        
        ShowMapExplorationCount();
		CheckSelectedTreat();

		ConfigureCandyBar();

		ConfigureKittyAdventuresUI();

		ConfigureChestHud();
	}

	#endregion

	/// <summary>
	/// The chest group and the single chest HUD are kept apart: while the chest HUD is visible the
	/// group is hidden, and otherwise the group shows only once the mystery island story moment is
	/// complete.
	/// </summary>
	private void ConfigureChestHud()
	{
		if (chestHud.gameObject.activeInHierarchy)
		{
			chestHudGroup.gameObject.SetActive(false);
		}
		else
		{
			chestHudGroup.gameObject.SetActive(StoryMomentManager.Instance.HasCompletedMysteryIsland);
		}
	}

	/// <summary>
	/// Refreshes the chest group only after the mystery island and only while the group is not
	/// active in the hierarchy, so a visible group is left as it is.
	/// </summary>
	public void CloseChestHud()
	{
		if (!StoryMomentManager.Instance.HasCompletedMysteryIsland) return;

		if (chestHudGroup != null && !chestHudGroup.gameObject.activeInHierarchy)
		{
			chestHudGroup.UpdateHud();
		}
	}

	public void ConfigureCandyBar()
	{
		if (CandyBar != null)
		{
			CandyBar.gameObject.SetActive(SpecialEventManager.CanShowSpecialEventCurrency);
		}
	}

	/// <summary>
	/// The cancel button is shown only when a treat is selected and cancellation is enabled. For
	/// example, a selected treat with EnableTreatCancelation false keeps it hidden.
	/// </summary>
	private void CheckSelectedTreat()
	{
		if (cancelTreatsButton == null) return;

		bool hasSelectedTreat = PlayerTreats.Instance.SelectedTreat != null;
		cancelTreatsButton.gameObject.SetActive(hasSelectedTreat && enableTreatCancelation);
	}

	/// <summary>
	/// Hides the cat and room selector panels, then cancels through TreatsManager. Only in room
	/// camera mode does it go through the current room's kitties without treats and close their
	/// treat menus, skipping null entries.
	/// </summary>
	public void OnCancelTreats()
	{
		Singleton<PanelManager>.Instance.GetPanel<SelectCatPanel>().Hide();
		Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>().Hide();
		TreatsManager.Instance.OnCancelled();

		if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room)
		{
			List<KittyController> kitties = TreatsManager.Instance.KittiesWithoutTreats(HouseController.Instance.CurrentRoom);
			foreach (var kitty in kitties)
			{
				if (kitty != null)
				{
					kitty.HideTreatsMenu();
				}
			}
		}
	}

	/// <summary>
	/// Configures the popup only when a shop item is passed, so calling it with just show keeps the
	/// previous item. In purchase mode with the popup visible, the confirm button is swapped for
	/// the cancelled button.
	/// </summary>
	public void ShowFurniturePurchasePopup(bool show = true, ShopItem shopItem = null, bool purchaseMode = false)
	{
		if (furniturePurchasePopup == null) return;

		if (shopItem != null)
		{
			furniturePurchasePopup.Configure(shopItem);
		}

		furniturePurchasePopup.gameObject.SetActive(show);

		if (furniturePurchasePopup.gameObject.activeSelf && purchaseMode)
		{
			SwitchCancelAndDoneButtons(false);
		}
	}

	public void ShowKittyVisitTimer(bool show = true)
	{
		if (slidingDrawer == null) return;

		slidingDrawer.gameObject.SetActive(show);
	}

	public void ShowOverlay(bool show = true)
	{
		if (overlay != null)
		{
			overlay.gameObject.SetActive(show);
		}
	}

	public void ShowSettingsPanel()
	{
		Singleton<PanelManager>.Instance.ShowPanel(typeof(SettingsPanel), false);
	}

	/// <summary>
	/// Picks a tab on the currency shop panel, then clears the shop badge on the HUD panel that
	/// PanelManager holds, not through this instance directly.
	/// </summary>
	public void ShowShopPanelCurrency(int index)
	{
		if (LockTutorialRoomButtons) return;

		ShopCurrencyPanel currencyPanel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
		if (currencyPanel != null)
		{
			currencyPanel.SelectTab(index);
		}

		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ToggleShopNotification(false);
	}

	public void ShowToyPanel()
	{
	}

	public void ShowPhotoPanel()
	{
		if (LockTutorialRoomButtons) return;

		Singleton<PanelManager>.Instance.ShowPanel(typeof(TakePhotoPanel), false);
	}

	public void EditFurniture()
	{
		ItemPlacement.Instance.EditAllFurnitureItems(HouseController.Instance.CurrentRoom, null);
	}

	public void ShowFriendsPanel()
	{
	}

	public void ShowCatCollectionPanel()
	{
	}

	public void ShowMapPanel()
	{
		MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();

		if (mapPanel == null)
		{
			return;
		}

		KittyButton mapButton = buttons[(int)Buttons.Map];
		if (mapButton != null && mapButton.Pulsing)
		{
			MapRegionUnlocked(false);
			mapPanel.Show();

		}
		else
		{
			MapRegionUnlocked(false);
			mapPanel.Show();
		}
	}

	/// <summary>
	/// Category 2 of the inventory panel; ShowInventoryPanel and ShowCardCollection use category 3.
	/// </summary>
	public void ShowTreatsPanel()
	{
		InventoryPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
		if (panel != null)
		{
			panel.ShowWithCategory(2);
		}
	}

	public void ShowStoragePanel()
	{
		if (LockTutorialRoomButtons) return;
		StorageInfoPanel panel = Singleton<PanelManager>.Instance.GetPanel<StorageInfoPanel>();
		if (panel != null)
		{
			panel.ShowWithType(StorageInfoPanel.StorageType.Hardware);
		}
	}

	/// <summary>
	/// Players who already have cards land on category 3, the same one ShowCardCollection opens;
	/// everyone else gets the panel's default Show.
	/// </summary>
	public void ShowInventoryPanel()
	{
		InventoryPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
		if (panel != null)
		{
			// WITH CARDS ALREADY UNLOCKED
			if (KittyCardManager.Instance != null && KittyCardManager.Instance.PlayerHasCards)
			{
				panel.ShowWithCategory(3);
			}
			else
			{
				panel.Show();
			}
		}
	}

	public void ShowCardCollection()
	{
		InventoryPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
		if (panel != null)
		{
			panel.ShowWithCategory(3);
		}
	}

	public void ShowCardsPanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons) return;
		Singleton<PanelManager>.Instance.ShowPanel(typeof(KittyCardsPanel), false);
	}

	/// <summary>
	/// These debug-reachable methods close the debug menu before the tutorial lock check, so the
	/// menu closes even when the panel is then refused.
	/// </summary>
	public void ShowInventoryCatCollectionPanel()
	{
		DebugMenu.Instance.Close();

		if (LockTutorialRoomButtons) return;
		
		InventoryCatCollectionPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
		if (panel != null)
		{
			panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
		}
	}

	public void ShowInventoryCatCollectionAssignCardPanel()
	{
		DebugMenu.Instance.Close();

		if (LockTutorialRoomButtons) return;

		InventoryCatCollectionPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
		if (panel != null)
		{
			panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard);
		}
	}

	public void ShowCardRevealPanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons) return;

		CardRevealPanel panel = Singleton<PanelManager>.Instance.GetPanel<CardRevealPanel>();
		if (panel != null)
		{
			panel.ShowWithChestType(KittyChestsManager.KittyChestType.Large);
		}

	}

	public void ShowStorePanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons) return;

		Singleton<PanelManager>.Instance.ShowPanel(typeof(StorePanel), false);
	}

	/// <summary>
	/// Ignored while any furniture edit mode is active. After the panel opens, the Candy anytime
	/// story moment is triggered.
	/// </summary>
	public void ShowCandyStorePanel()
	{
		if (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
			return;
		
		Singleton<PanelManager>.Instance.ShowPanel(typeof(CandyStorePanel), false);
		StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Candy);
	}

	/// <summary>
	/// Three outcomes: disabled logs and returns; a ready challenge opens the leaderboard for the
	/// current challenge; an entered but not ready challenge shows a translated message. If neither
	/// holds, nothing happens.
	/// </summary>
	public void ShowKittyAdventuresLeaderboardPanel()
	{
		if (KittyAdventuresManager.IsKittyAdventuresDisabled)
		{
			Debug.Log("Kitty Adventures Manager: Unavailable or Disabled");
			return;
		}

		if (BetterSingleton<KittyAdventuresManager>.Instance.IsChallengeReadyAndAvailable)
		{
			KittyAdventuresLeaderboardPanel panel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
			if (panel != null)
			{
				panel.ShowWithAdventureEvent(KittyAdventuresManager.CurrentChallenge);
			}
			else
			{
				Debug.Log("Kitty Adventures Leaderboard Panel Unavailable");
			}
		}
		else if (BetterSingleton<KittyAdventuresManager>.Instance.ChallengeHasBeenEntered)
		{
			MessagePanel message = MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, Translation.Get("Panels/Common/Term/OhNo!"), Translation.Get("KittyAdventures/NoInternet/MessageBody"));
			message.Show();
		}
	}

	#region Public functional methods

	/// <summary>
	/// Casts the button's transform to RectTransform for screen-space layout use; the index follows
	/// the Buttons enum order.
	/// </summary>
	public RectTransform GetButtonRect(Buttons button)
	{
		return (RectTransform)buttons[(int)button].transform;
	}

    /// <summary>
    /// The map badge is shown only while at least one cat is exploring. The count text is written
    /// only then, so a zero count leaves the old text behind a hidden badge.
    /// </summary>
    public void ShowMapExplorationCount()
    {
		// EXPLORATION MAP
		int exploringMapCatCount = ExplorationManager.Instance.ExploringCats.Count;

		// MAP ICON
		if (notificationMap != null)
		{
			notificationMap.gameObject.SetActive(exploringMapCatCount > 0);
		}

		// MAP NOTIFICATION
		if (exploringMapCatCount > 0 && notificationMapCount != null)
        {
			notificationMapCount.text = string.Format("{0}", exploringMapCatCount);
        }
    }

	/// <summary>
	/// Sets the Pulse bool on the Animator of the sliding drawer's visit image.
	/// </summary>
	public void PulseVisitImage(bool pulse)
	{
		if (slidingDrawer == null) return;

		Animator anim = slidingDrawer.KittyVisitImage.GetComponent<Animator>();
		anim.SetBool("Pulse", pulse);
	}		

	public void CancelFurniturePressed()
	{
		ItemPlacement.Instance.CancelPurchase();
	}

	/// <summary>
	/// Finalises placed items first, then returns the camera to the room, clears the purchase popup
	/// and only then reports done to ItemPlacement.
	/// </summary>
	public void ConfirmFurniturePressed()
	{
		ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
		MasterCamera.Instance.ReturnToRoom(false);

		furniturePurchasePopup.Clear();
		ItemPlacement.Instance.DonePressed();
	}

	/// <summary>
	/// Cancels the pending purchase, then runs the whole confirm path to finalise and leave edit
	/// mode, and finally hides the cancelled button.
	/// </summary>
	public void CancelledFurniturePlacement()
	{
		ItemPlacement.Instance.CancelPurchase();
		ConfirmFurniturePressed();
		furnitureCancelledButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows or hides the Map highlight, resets its scale to one so an earlier pulse does not leave
	/// it stretched, and sets the pulsing state to match.
	/// </summary>
	public void MapRegionUnlocked(bool show = true)
	{
		KittyButton button = buttons[(int)Buttons.Map];
		if (button != null)
		{
			button.Highlight.gameObject.SetActive(show);
			button.Highlight.transform.localScale = UnityEngine.Vector3.one;
			button.Pulsing = show;
		}
	}

	public void HighLightShop(bool show = true)
	{
		KittyButton button = buttons[(int)Buttons.Shop];
		if (button != null)
		{
			button.Highlight.gameObject.SetActive(show);
			button.Highlight.transform.localScale = UnityEngine.Vector3.one;
			button.Pulsing = show;
		}
	}

	public void HighlightMyStuff(bool highlight = true)
	{
		KittyButton button = buttons[(int)Buttons.MyStuff];
		if (button != null)
		{
			button.Highlight.gameObject.SetActive(highlight);
		}
	}

	/// <summary>
	/// Unlike the other highlight methods, this one also makes the Treats button interactable, even
	/// when the highlight is being turned off.
	/// </summary>
	public void HighlightTreat(bool highlight = true)
	{
		KittyButton button = buttons[(int)Buttons.Treats];
		if (button != null)
		{
            button.Highlight.gameObject.SetActive(highlight);
            button.Interactable = true;
		}
	}

	#region Kitty Adventures

	/// <summary>
	/// True when adventures are disabled, during furniture editing or room selection, or while
	/// furniture editing is locked; any one of these hides the adventures button.
	/// </summary>
	bool CanHideAdventuresUI
	{
		get
		{
			if (KittyAdventuresManager.IsKittyAdventuresDisabled) return true;

			return ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None ||
				RoomSelectionManager.Instance.IsSelectingRoom ||
				ItemPlacement.Instance.LockFurnitureEditing;
		}
	}

	/// <summary>
	/// Runs from Start and on every throttled Update. Hidden contexts come first; otherwise
	/// visibility follows the unlock state and interactability follows challenge availability. The
	/// log fires only on the transition from visible to hidden.
	/// </summary>
	void ConfigureKittyAdventuresUI()
	{
		if (kittyAdventuresButton == null)
		{
			return;
		}

		if (CanHideAdventuresUI)
		{
			kittyAdventuresButton.gameObject.SetActive(false);
			return;
		}

		if (!KittyAdventuresUnlocked && kittyAdventuresButton.gameObject.activeSelf)
		{
			Debug.Log("==KA== Hiding Kitty Adventures UI");
		}

		kittyAdventuresButton.gameObject.SetActive(KittyAdventuresUnlocked);

		kittyAdventuresButton.Interactable = IsKittyAdventuresButtonInteractable;
	}

	#endregion

	#region XP

	/// <summary>
	/// XP pair rendered as text with "n0" formatting, which adds group separators in the current
	/// culture. For example, 1234 and 5000 give "1,234 / 5,000" in an English locale.
	/// </summary>
	struct XPProgress
	{
		public int currentXP;
		public int totalXP;

		public string GetProgress()
		{
			return string.Format("{0} / {1}", currentXP.ToString("n0"), totalXP.ToString("n0"));
		}
	}

	/// <summary>
	/// Writes and shows the XP text, then hides it after 2 s. The timer starts only while the
	/// object is active in the hierarchy, because coroutines cannot start otherwise. Earlier timers
	/// are not cancelled, so a second call soon after can be hidden by the first call's timer.
	/// </summary>
	public void ShowXP()
	{
		var xp = CalculateXP();

		if (xpProgress != null)
		{
			xpProgress.text = xp.GetProgress();
			xpProgress.gameObject.SetActive(true);
		}

		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(ShowXPIE(2.0F));
		}
	}

	private IEnumerator ShowXPIE(float time)
	{
		if (xpProgress == null)
		{
			yield break;
		}

		// Realtime wait, so the delay holds even when Time.timeScale is zero.
		yield return new WaitForSecondsRealtime(time);
		xpProgress.gameObject.SetActive(false);
	}

	/// <summary>
	/// Pairs the player's XP value with the points needed for the current level. For example, XP
	/// 250 at a level needing 1000 shows "250 / 1,000".
	/// </summary>
	XPProgress CalculateXP()
	{
		int currentXP = PlayerLevel.Instance.XP.Value;
		int totalXP = PlayerLevel.Instance.DataForLevel((int)PlayerLevel.Instance.Level).Value.pointsNeeded;
		var xp = new XPProgress()
		{
			currentXP = currentXP,
			totalXP = totalXP
		};

		return xp;
	}

	// DEPRECATED - NO LONGER USED FOR "X / Y" DISPLAY
	XPProgress CalculateAccumulativeXP()
	{
		int currentXP = 0;
		int totalXP = 0;

		for(int i = 1; i < PlayerLevel.Instance.Level.Value; i++)
		{
			PlayerLevel.LevelData levelData = PlayerLevel.Instance.DataForLevel(i).Value;
			currentXP += levelData.pointsNeeded;
		}

		totalXP = currentXP;

		// Add the current surplus XP
		currentXP += PlayerLevel.Instance.XP.Value;

		// Add the points needed for the current level
		totalXP += PlayerLevel.Instance.DataForLevel((int)PlayerLevel.Instance.Level).Value.pointsNeeded;

		var xp = new XPProgress()
		{
			currentXP = currentXP,
			totalXP = totalXP
		};

		return xp;
	}

	#endregion

	/// <summary>
	/// The override defaults to true, so callers show the buttons even after a permanent hide
	/// unless they pass false.
	/// </summary>
	public void ShowCameraButtons(CameraNode.CameraNodeTypes type, bool overrideHidePerminently = true)
	{
		if (!hidePerminently || overrideHidePerminently)
		{
			ShowButtons();
		}
	}

	/// <summary>
	/// Toggles every primary button, skipping null list entries.
	/// </summary>
	void ShowPrimaryButtons(bool show = true)
	{
		foreach (KittyButton button in buttons)
		{
			if (button != null)
			{
				button.gameObject.SetActive(show);
			}
		}
	}

	public void ShowInventoryButton(bool show = true)
	{
		if (inventoryButton != null)
		{
			inventoryButton.gameObject.SetActive(show);
		}
	}

	public void SetCameraButtonInteractive(bool interactive)
	{
		if (cameraButton != null)
        {
            cameraButton.Interactable = interactive;
        }
	}

	public void ShowCameraButton(bool show = true)
	{
		if (cameraButton != null)
		{
			cameraButton.gameObject.SetActive(show);
		}
	}

	public void ShowFurnitureButtons(bool show = true)
	{
		if (furnitureCancelButton != null)
		{
			furnitureCancelButton.gameObject.SetActive(show);
		}

		if (furnitureConfirmButton != null)
		{
			furnitureConfirmButton.gameObject.SetActive(show);
		}
	}

	public void SwitchCancelAndDoneButtons(bool canConfirm = true)
	{
		if (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
		{
			return;
		}

		if (furnitureCancelledButton != null)
		{
			furnitureCancelledButton.gameObject.SetActive(!canConfirm);
		}

		if (furnitureConfirmButton != null)
		{
			furnitureConfirmButton.gameObject.SetActive(canConfirm);
		}
	}

	void ShowAdButtons(bool show = true)
	{

		if (slidingDrawer == null) return;

		if (slidingDrawer.HurryButton != null)
		{
			slidingDrawer.HurryButton.gameObject.SetActive(show);
		}

		if (slidingDrawer.WatchButton != null)
		{
			slidingDrawer.WatchButton.gameObject.SetActive(show);
		}
	}

	public void PulseHurryButton(bool pulse)
	{
		if (hurryButton != null)
		{
			hurryButton.Pulsing = pulse;
		}
	}

	/// <summary>
	/// This parameterless overload clears both hide flags and restores the normal set: primary,
	/// inventory and camera buttons plus the special deal container, with the furniture confirm and
	/// cancel buttons hidden. Calls written as ShowButtons() bind here rather than to the bool
	/// overload, because C# prefers the candidate that needs no default arguments.
	/// </summary>
	public void ShowButtons()
	{
		hidePerminently = false;
		hidingButtons = false;

		ShowPrimaryButtons();
		ShowFurnitureButtons(false);
		ShowInventoryButton();
		ShowCameraButton();

		if (specialDealContainer != null)
		{
			specialDealContainer.SetActive(true);
		}

		if(gameObject.activeSelf)
		{
			StartCoroutine(ShowButtonsIE());
		}
	}

	/// <summary>
	/// Disabling the layout group and enabling it again after end of frame makes it lay out once
	/// more with the buttons that were just activated.
	/// </summary>
	private IEnumerator ShowButtonsIE()
	{
		if(mainButtonPanel == null)
		{
			yield break;
		}
		mainButtonPanel.GetComponent<HorizontalLayoutGroup>().enabled = false;
		yield return new WaitForEndOfFrame();
		mainButtonPanel.GetComponent<HorizontalLayoutGroup>().enabled = true;
	}

	/// <summary>
	/// Goes through ShowCameraButtons, which ends up in the parameterless ShowButtons, and then
	/// also shows the ad buttons in the sliding drawer, which the parameterless overload leaves
	/// alone.
	/// </summary>
	public void ShowButtons(bool overrideHidePerminently = true)
	{
		if (!hidePerminently || overrideHidePerminently)
		{
			ShowCameraButtons(MasterCamera.Instance.CurrentCamType, true);
			hidingButtons = false;
			ShowAdButtons();
		}
	}

	/// <summary>
	/// Hides every button group, including the drawer's ad buttons and the deal container. With
	/// perminent true it also sets the flag that blocks later non-overriding show calls.
	/// </summary>
	public void HideButtons(bool perminent = false)
	{
		if (perminent)
		{
			hidePerminently = true;
		}
			
		hidingButtons = true;

		ShowPrimaryButtons(false);
		ShowFurnitureButtons(false);
		ShowInventoryButton(false);
		ShowCameraButton(false);
		ShowAdButtons(false);

		specialDealContainer.SetActive(false);
	}

	public void SetCurrencyButtonsEnabled(bool enabled)
	{
		if (addCoinButton != null)
		{
			addCoinButton.Interactable = enabled;
		}

		if (addGemButton != null)
		{
			addGemButton.Interactable = enabled;
		}
	}

	/// <summary>
	/// Builds a new list on each call, so callers can change it without affecting later calls.
	/// </summary>
	public List<Buttons> AllButtons()
	{
		List<Buttons> allButtons = new List<Buttons>();
		allButtons.Add(Buttons.Treats);
		allButtons.Add(Buttons.Map);
		allButtons.Add(Buttons.MyStuff);
		allButtons.Add(Buttons.Shop);

		return allButtons;
	}

	/// <summary>
	/// Sets interactability for each listed button by enum index and always sets the inventory
	/// button too, so even an empty list changes the inventory button.
	/// </summary>
	void ToggleButtons(List<Buttons> types, bool unlock = true)
	{
		foreach (Buttons button in types)
		{
			buttons[(int)button].Interactable = unlock;
		}

		if (inventoryButton != null)
		{
			inventoryButton.Interactable = unlock;
		}
	}

	public void LockButtons(List<Buttons> types)
	{
		ToggleButtons(types, false);
	}

	public void UnlockButtons(List<Buttons> types)
	{
		ToggleButtons(types, true);
	}

	public void ToggleButtonPanels(bool on)
	{
		if (furnitureButtonPanel != null)
			furnitureButtonPanel.gameObject.SetActive(on);

		if (mainButtonPanel != null)
			mainButtonPanel.gameObject.SetActive(on);
	}

	public void ToggleInventoryButton(bool interactable = true)
	{
		if (inventoryButton != null)
		{
			inventoryButton.Interactable = interactable;
		}
	}

	public void FtuToggles(bool interactable = true)
	{
		if (settingsButton != null)
		{
			settingsButton.Interactable = interactable;
		}
	}
		
	/// <summary>
	/// Forwards to the level bar animation; Start calls it with 0 as the starting value.
	/// </summary>
	public void UpdateLevelBarProgress(int current, int updated, bool overflow = false)
	{
		if (levelBar != null)
		{
			levelBar.Animate(current, updated, overflow);
		}
	}

	public void ToggleShopNotification(bool enable)
	{
		if (notificationShop != null)
		{
			notificationShop.gameObject.SetActive(enable);
		}
	}

	#endregion

	/// <summary>
	/// Order matters: each value's integer is the index into the serialized buttons list.
	/// </summary>
	public enum Buttons
	{
		Shop,
		MyStuff,
		Map,
		Treats
	}
}
