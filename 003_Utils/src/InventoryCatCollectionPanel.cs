/*
 * Drives an inventory panel for a cat collection, with two modes. Collection mode shows per-rarity
 * counts; AssignCard mode shows a selected kitty card next to a kitty. ConfigureWithType sets the
 * mode and the card before calling Show, so OnShow and UpdateCard already see them. Assigning
 * SelectedKittyCard redraws the card cell and the assign button. FillItems stores the kitty that
 * the assign, placement and level-up paths act on. AddToHouse and CheckPlacement open the room
 * selector and charge coins before checking for room, so a full house shows a message whose
 * callback refunds the charge. PurchaseKitty sends three particular cats to in-app purchases.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TorvaRa;

/// <summary>
/// Inventory cat collection panel.
/// </summary>
public class InventoryCatCollectionPanel : InventoryShopBasePanel {
	
	#region Inspector

	/// <summary>
	/// GetCounts fills these three labels for one rarity at a time.
	/// </summary>
	[Header("Cat Collection Panel")]
	[SerializeField] private TextMeshProUGUI homeCount;
	[SerializeField] private TextMeshProUGUI collectionCount;
	[SerializeField] private TextMeshProUGUI findableCount;

	[SerializeField] private ParticleSystem particles;
	[SerializeField] private TextMeshProUGUI emptyMessage;

	/// <summary>
	/// Set by FillItems and read by OnAssign, OnAssignAll, AddToHouse, CheckPlacement and the
	/// assign button check in UpdateCard.
	/// </summary>
	private CustomKittyAttributes kitty;

	private int currIndex;

	// List of profile cells.
	private List<ProfileCell> profileCells;

	/// <summary>
	/// Gets the particles.
	/// </summary>
	/// <value>The particles.</value>
	public ParticleSystem Particles {	
		get {
			return particles;
		}	
	}

	/// <summary>
	/// Gets the empty message.
	/// </summary>
	/// <value>The empty message.</value>
	public TextMeshProUGUI EmptyMessage {	
		get {
			return emptyMessage;
		}	
	}

	/// <summary>
	/// Gets the selected kitty.
	/// </summary>
	/// <value>The selected kitty.</value>
	public CustomKittyAttributes SelectedKitty {	
		get {
			return kitty;
		}	
	}

	/// <summary>
	/// Gets or sets the type.
	/// </summary>
	/// <value>The type.</value>
	public CollectionType Type {
		get;
		// Only ConfigureWithType writes the mode, and it does so before Show, so OnShow and
		// OnEnable read the mode just chosen.
		private set;
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="InventoryCatCollectionPanel"/> ftu is in ftu mode.
	/// </summary>
	/// <value><c>true</c> if ftu mode; otherwise, <c>false</c>.</value>
	public bool FtuMode {
		// Set by ConfigureForFtu and cleared by ReturnToNormal. While true, UpdateCard passes it
		// to the card cell and locks the close control.
		get;
		set;
	}

	// Level progress bar.
	[SerializeField] private LevelProgress levelProgress;

	/// <summary>
	/// Gets the level progress bar.
	/// </summary>
	/// <value>The level progress bar.</value>
	public LevelProgress LevelProgress {	
		get {
			return levelProgress;
		}	
	}

	#region Assign Panel
	[Header("Assign Card Panel")]
	[SerializeField] private Transform cardPanel;
	[SerializeField] private Transform assignPanel;
    [SerializeField] private KittyButton assignButton;
    [SerializeField] private KittyButton assignAllButton;
    
    public KittyButton AssignAllButton { get { return this.assignAllButton; } }

    public void RefreshInteractable(KittyCard? card, CustomKittyAttributes kitty)
    {
        // The assign button is usable only when a card is selected, a kitty is set, and that kitty
        // can level up.
        assignButton.Interactable = card.HasValue && kitty != null && kitty.CanLevelUp();
    }

    [SerializeField] private ProfileCell profilePrefab;
	[SerializeField] private Transform profileScrollParent;
	[SerializeField] private Image profileSeparator;
    [SerializeField] private TextMeshProUGUI catName;
    private InventoryShopPanelSubCategoryButton selectedButton;

	[SerializeField] private KittyCardCell kittyCardCell;
    
    [SerializeField] private ScrollViewPagination scrollViewPagination;

	/// <summary>
	/// Gets the scroll view pagination.
	/// </summary>
	/// <value>The scroll view pagination.</value>
	public ScrollViewPagination ScrollViewPagination {	
		get {
			return scrollViewPagination;
		}	
	}

	[SerializeField] private ScrollRect scrollRect;

	/// <summary>
	/// Gets the scroll rect.
	/// </summary>
	/// <value>The scroll rect.</value>
	public ScrollRect ScrollRect {	
		get {
			return scrollRect;
		}	
	}

	[SerializeField] private Transform collectionCountContainer;
	/// <summary>
	/// Rebuilt from the owned cards on each OnAssignCard; ToggleCard steps through this list by
	/// index.
	/// </summary>
	private List<KittyCard> filteredCards;

    private KittyCard? kittyCard;
    /// <summary>
    /// The setter always runs UpdateCard, so assigning even the same card redraws the card panel
    /// and refreshes the list.
    /// </summary>
    public KittyCard? SelectedKittyCard
    {
        get
        {
            return this.kittyCard;
        }
        set
        {
            this.kittyCard = value;
            this.UpdateCard(kittyCard);
        }
    }

	/// <summary>
	/// OnAssignAll sets this to true; inside the class it is otherwise written only through the
	/// public setter.
	/// </summary>
	private bool assigningAll;

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="InventoryCatCollectionPanel"/> assigning all.
	/// </summary>
	/// <value><c>true</c> if assigning all; otherwise, <c>false</c>.</value>
	public bool AssigningAll {	
		get {
			return assigningAll;
		}
		set {
			assigningAll = value;
		}
	}

	#endregion

	#endregion

	#region Private methods

	/// <summary>
	/// Asks PlayerKitties for traits using a list that holds only Gender. FillItems scans the
	/// result for the trait whose name contains the card's category name.
	/// </summary>
	private List<PlayerKitties.CatTraits> KittyCardTraits
	{
		get
		{
			PlayerKitties playerKitties =  PlayerKitties.Instance;
			List<PlayerKitties.CatTraits> list = new List<PlayerKitties.CatTraits>();
			list.Add(PlayerKitties.CatTraits.Gender);
			return playerKitties.GetCatTraits(list);
		}
	}

	/// <summary>
	/// Overridden.
	/// </summary>
	protected override void OnShow() {

		// The base panel is shown first. The profile cell list is created lazily, and ClearItems
		// removes cells left from an earlier showing.
		base.OnShow();

		if( profileCells == null ) {
			profileCells = new List<ProfileCell>();
		}

		ClearItems();

		// Pagination calls back here to refresh the cells and scroll to the top; a vertical
		// normalized position of 1 is the top of a ScrollRect. Hide sets this back to null.
		scrollViewPagination.RefreshCellsDelegate = delegate {
			this.Refresh();
			ScrollRect.verticalNormalizedPosition = 1;
		};

		// Hide the main button.
		PanelPreviewCell.MainButton.gameObject.SetActive(false);

        // In AssignCard mode the selected card is redrawn on every showing; OnEnable does the same
        // when the object is reactivated.
        if (this.Type == CollectionType.AssignCard)
        {
            this.UpdateCard(this.SelectedKittyCard);
        }

        if( StoryMomentManager.Instance.HasCompletedMysteryIsland )
			SetCloseToNormal();

        // The cat image check started here is paired with CleanupCatImageCheck in Hide, and both
        // apply only to a cat collection container.
        if(currentInventoryCategoryContainer != null && currentInventoryCategoryContainer is InventoryPanelCatCollectionContainer)
        {
            var container = (InventoryPanelCatCollectionContainer)currentInventoryCategoryContainer;
            container.StartCatImageCheck();
        }

		// The count labels are shown only in Collection mode.
		collectionCountContainer.gameObject.SetActive(Type == CollectionType.Collection);
	}

    void OnEnable()
    {
        if (this.Type == CollectionType.AssignCard)
        {
            this.UpdateCard(this.SelectedKittyCard);
        }
    }

	/// <summary>
	/// Overridden.
	/// </summary>
	public override void Hide() {
		
        // Stops the cat image check and detaches the pagination callback before the base hide, so
        // a hidden panel is not refreshed by pagination.
        if(currentInventoryCategoryContainer != null && currentInventoryCategoryContainer is InventoryPanelCatCollectionContainer)
        {
            var container = (InventoryPanelCatCollectionContainer)currentInventoryCategoryContainer;
            container.CleanupCatImageCheck();
        }

        scrollViewPagination.RefreshCellsDelegate = null;

		base.Hide();
	}

	/// <summary>
	/// Overridden.
	/// </summary>
	protected override void OnHide() {

		cardPanel.gameObject.SetActive(false);

		// Refreshes the inventory panel underneath so that it reflects any placement or card
		// change made here.
		Singleton<TorvaRa.PanelManager>.Instance.GetPanel<InventoryPanel>().Refresh();

		base.OnHide();
	}

	/// <summary>
	/// Callback triggered when back pressed.
	/// </summary>
	public override void OnBackPressed() {
		Hide();
	}

	/// <summary>
	/// Shows the the card panel.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public void ShowCardPanel( bool show = true ) {
		if( cardPanel != null )
			cardPanel.gameObject.SetActive(show);
	}

	/// <summary>
	/// Callback triggered when the user selects to change the animation.
	/// </summary>
	public void OnAssignCard() {
		// Moves to the owned card that follows the current one in filteredCards and wraps at the
		// end. For example, with owned cards A, B, C and C selected, index 2 equals Count - 1, so
		// A is chosen. This requires a selected card, because kittyCard.Value is read. If the
		// current card is not in the list, the selection stays the same, but the slide sound still
		// plays.
		int index = 0;

		if( Type != CollectionType.AssignCard ) return;

		filteredCards = Singleton<KittyCardManager>.Instance.GetCardList(KittyCardManager.KittyCardSort.None, KittyCard.Owned);
		foreach( KittyCard card in filteredCards ) {
			if( this.kittyCard.Value.name == card.name ) {
				ToggleCard(index);
				break;
			}

			index++;
		}

		PlayToggle();
	}

	private void PlayToggle()
	{
		// The integer Random.Range excludes its maximum, so this gives 0, 1 or 2, one value for
		// each slide sound.
		int toogle = Random.Range(0, 3);

		switch (toogle)
		{
			case 0:
				MKAudioManager.Play("CardSlide1", "Sounds", false, 0.1f, -1f);
				break;
			case 1:
				MKAudioManager.Play("CardSlide2", "Sounds", false, 0.1f, -1f);
				break;
			case 2:
				MKAudioManager.Play("CardSlide3", "Sounds", false, 0.1f, -1f);
				break;
		}
	}

	private void ToggleCard(int index) {
		if (index == filteredCards.Count - 1) {
			this.SelectedKittyCard = filteredCards[0];
		} else {
			this.SelectedKittyCard = filteredCards[index + 1];
		}
	}

	/// <summary>
	/// Callback triggered when the user selects to assign a kitty card.
	/// </summary>
	public void OnAssign() {
		// Only hides the assign-all button and starts the card panel's Animate trigger; the
		// assignment itself is not done here. Nothing happens without a selected kitty.
		if( kitty == null ) return;

		// Toggle visibility for the button.
		assignAllButton.gameObject.SetActive(false);

		if( cardPanel != null )
			cardPanel.GetComponent<Animator>().SetTrigger("Animate");
	}

	/// <summary>
	/// Callback triggered when the user selects to assign all kitty cards.
	/// </summary>
    public void OnAssignAll()
    {
        if( kitty == null ) return;

        // The flag is raised before the animation starts, so code reacting to the animation can
        // tell an assign-all from a single assign.
        this.assigningAll = true;
		
		if( cardPanel != null )
			cardPanel.GetComponent<Animator>().SetTrigger("Animate");
    }

	/// <summary>
	/// Fills the items for the kitty.
	/// </summary>
	/// <param name="kitty">Kitty.</param>
	public void FillItems( CustomKittyAttributes kitty ) {

		// The kitty is stored and the old cells are cleared before the null check, so passing null
		// empties the panel and drops the selection.
		this.kitty = kitty;
		
		ClearItems();

		if( kitty == null ) return;

		if( profileCells == null ) {
			profileCells = new List<ProfileCell>();
		}

		// The card's category is turned into its enum name so it can be matched against trait
		// names; this is null when no card is selected.
		string kittyCatg = kittyCard != null ? System.Enum.GetName(typeof(KittyCardManager.KittyCardCategory), kittyCard.Value.category) : null;
        
		if (this.Type == CollectionType.AssignCard)
        {
            if (this.kittyCard != null)
            {
                foreach (PlayerKitties.CatTraits cat in KittyCardTraits)
                {
					string cardName = System.Enum.GetName(typeof(PlayerKitties.CatTraits), cat);
					
                    // The match is a substring test of the trait name against the category name,
                    // and the break keeps only the first match. At most one profile cell is
                    // created, titled from the translation key and filled with the kitty's bio
                    // details for that trait.
                    if (!string.IsNullOrEmpty(kittyCatg) && !string.IsNullOrEmpty(cardName) &&cardName.Contains(kittyCatg))
                    {
                        ProfileCell profileCell = Instantiate(profilePrefab, profileScrollParent) as ProfileCell;
                        if (profileCell == null)
                            continue;
                        profileCell.Configure(Translation.Get("Cats/Trait/{0}/Title", new object[] { cardName }), PlayerKitties.Instance.GetBioDetails(kitty, cat));
                        profileCells.Add(profileCell);
                        // Used to offset centering issue with items in scrollview
                        profileCell.HighlightCell(true);

                        // The separator is shown only when a trait cell was added; ClearItems
                        // hides it again.
                        if (profileSeparator != null)
                            profileSeparator.gameObject.SetActive(true);

                        break;
                    }
                }
            }
        }

        // Level progress
        levelProgress.gameObject.SetActive(PlayerKitties.Instance.ContainsKittyId(this.kitty.catId));
        levelProgress.Configure(
            ref kitty,
            delegate {
                // When the level-up callback runs, it looks for the cat in the house rooms. If the
                // cat is found, it moves the camera to it, hides the inventory panel, the map
                // panel with its mystery island and this panel, then opens the level-up panel. If
                // the cat is in no room, nothing happens.
                var go = HouseController.Instance.FindCatInRooms(kitty.catId);
                if(go != null)
                {
                    MasterCamera.Instance.EnterKittyCam(go.GetComponentInChildren<KittyController>(), false);
                    Singleton<PanelManager>.Instance.HidePanel(typeof(InventoryPanel));
                    var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                    mapPanel.HideMysteryIsland();
                    mapPanel.Hide();
                    this.Hide();
                    var levelUpPanel = Singleton<PanelManager>.Instance.GetPanel<CatLevelUpPanel>();
                    levelUpPanel.ShowWithKitty(kitty);
                }
            }
        );
	}

	private void ClearItems() {
		// Unity's Destroy takes effect after the current update, so destroying children while
		// enumerating the parent does not disturb the loop.
		foreach( Transform transform in profileScrollParent ) {
			if( transform != null ) {
				Destroy(transform.gameObject);	
			}
		}

		if( profileCells != null ) {
			profileCells.Clear();
		}

		if( profileSeparator != null )
			profileSeparator.gameObject.SetActive(false);
	}

    /// <summary>
    /// Opens the card panel and checks the assign button against the current kitty. It then sets up
    /// the card cell for the card, or a blank cell when there is none. The cell's callback updates
    /// the card UI and refreshes the list again. Refresh runs in both cases.
    /// </summary>
    private void UpdateCard(KittyCard? kittyCard)
    {
        ShowCardPanel(true);
		RefreshInteractable(kittyCard, SelectedKitty);
        if (kittyCard != null)
        {
            kittyCardCell.Configure(kittyCard.Value, 0, true, delegate(int index, KittyCard card) {
                kittyCardCell.UpdateCardUI(card, true);
                Refresh();
            }, true, -1, FtuMode);
        }
        else
        {
            kittyCardCell.ConfigureBlank(null);
        }
        Refresh();
        
        if(FtuMode)
            FtuLockdown();
    }
    #endregion

    #region Public methods

	public void ConfigureWithType( CollectionType type = CollectionType.Collection, KittyCard? kittyCard = null, KittyController.Rarity? rarity = null ) {
		Type = type;
		// The card argument is used only in AssignCard mode, and it is assigned before Show so
		// that OnShow's UpdateCard draws it.
		if (Type == CollectionType.AssignCard) {
			SelectedKittyCard = kittyCard;
		}
		Show();
        if(rarity != null)
        {
            // The rarity selection runs as a coroutine hosted on HouseController, so it does not
            // depend on this panel's GameObject staying active.
            HouseController.Instance.StartCoroutine(ShowSubCategoryButtonWithRarity((KittyController.Rarity) rarity));
        }
	}

    public void ConfigureForFtu()
    {
        FtuMode = true;
    }

    /// <summary>
    /// Leaves FTU mode, makes every sub-category button usable again, and restores the normal close
    /// control that FtuLockdown locked.
    /// </summary>
    public void ReturnToNormal()
    {
        FtuMode = false;
        foreach (var button in subCategoryButtons)
        {
            if (button != null)
            {
                button.Interactable = true;
            }
        }
        SetCloseToNormal();
    }

    public IEnumerator ShowSubCategoryButtonWithRarity(KittyController.Rarity rarity)
    {
        // Waits until the end of the frame that called Show, then presses each sub-category button
        // whose rarity matches.
        yield return new WaitForEndOfFrame();
        foreach (var button in subCategoryButtons)
        {
            if (button != null && button.Rarity == rarity)
            {
                button.ButtonPressed();
            }
        }
    }

    public void FtuLockdown()
    {
        LockClose();
    }

    public void GetCounts(KittyController.Rarity rarity) {

		// Each count is written as a plain number string for the given rarity.
		homeCount.text = string.Format("{0}", PlayerKitties.Instance.GetHomeCount(rarity));
		collectionCount.text = string.Format("{0}", PlayerKitties.Instance.GetCollectionCount(rarity));
		findableCount.text = string.Format("{0}", PlayerKitties.Instance.GetFindableCount(rarity));
	}

    /// <summary>
    /// Looks for the identifier on the last day of each week, starting with week 1. Week n reads
    /// the rewards from day entry 7n - 7 and checks element 6. For example, a match in week 2 reads
    /// entry 7 and returns 14. Weeks 1 to 6 are tried, and reaching week 7 returns -1.
    /// </summary>
    public int GetDailyRewardCatIndex(string identifier, int weekCount = 1)
    {
        var daysInWeek = 7;
        var entry = (weekCount * daysInWeek) - daysInWeek;
        if (weekCount >= 7)
            return -1;
        var rewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(entry);
        if (identifier == rewards[daysInWeek - 1].identifier) // last day in the week
            return daysInWeek * weekCount;
        // next week
        return GetDailyRewardCatIndex(identifier, weekCount += 1);
    }

	/// <summary>
	/// Finds the location for rare cat.
	/// </summary>
	/// <returns>The location for rare cat.</returns>
	/// <param name="kitty">Kitty.</param>
	public LocationItem FindLocationForRareCat(CustomKittyAttributes kitty) {

		// Returns null for a missing kitty or unknown item. Otherwise it returns the first
		// location, leaving out mystery island areas, whose LocationKitties holds this cat's
		// KittyItem.
		if (kitty == null)
			return null;

		KittyItem item = KittyManager.Instance.GetKittyItem(kitty.catId);
		if (item == null) return null;

		foreach (LocationItem location in LocationManager.Instance.LocationsWithoutMysteryIslandAreas) {
			foreach (CatReward reward in location.LocationKitties) {
				if (reward.KittyItem == item) {
					return location;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Sets up the room selector for this collection kitty; the confirm delegate receives the
	/// RoomManager the player picks.
	/// </summary>
	private void SelectRoom( CustomKittyAttributes kitty, RoomSelectorPanel.OnConfirmDelegate confirmDelegate ) {

		var roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
		if (roomSelectorPanel != null) {
			roomSelectorPanel.Configure(false);
			roomSelectorPanel.ConfigureWithCollection(kitty);
			roomSelectorPanel.SetConfirmDelegate(confirmDelegate, null);
		}
	}

	/// <summary>
	/// Moves the camera at the end of the frame. It is started on MasterCamera, so hiding this
	/// panel right afterwards does not stop it.
	/// </summary>
	private IEnumerator SetCamNode(GameObject kittyGO)
	{
		if (kittyGO == null)
			yield break;

		yield return new WaitForEndOfFrame();
		
		MasterCamera.Instance.EnterKittyCam(kittyGO.GetComponentInChildren<KittyController>(), false);
	}
	
	/// <summary>
	/// Callback triggered when the user selects to add the cat to the home.
	/// </summary>
	public void AddToHouse() {

		// Places a newly owned cat. Special cats cost nothing, and other rarities pay the full
		// AddCatToHouseCost before the room is checked. If the spend fails, nothing further
		// happens.
		MasterCamera.Instance.ReturnToPan(false);

		// Show the room selector.
		SelectRoom(kitty, delegate(RoomManager room) {
				
			// Deduct the coins before proceeding.
			bool success = kitty.rarity != KittyController.Rarity.Special
				? PlayerCurrency.Instance.SpendCoins(Utils.Currency.AddCatToHouseCost(), PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty)
				: true;

			if (success) {
				if (room.HasAvailableRoom) {

					// Marks the kitty as owned and placed and saves the cats before it is spawned,
					// so the saved state already holds the placement.
					kitty.owned = true;
					kitty.placed = true;

					PlayerKitties.Instance.SaveCats();

					Singleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

					// Common cats get the naming panel and a spawned house kitty with the camera
					// moved to it. Other rarities are added as a rig from their KittyItem, which
					// receives the kitty itself only for adventure kitties.
					if (kitty.rarity == KittyController.Rarity.Common) {
						// Show name panel
						Singleton<TorvaRa.PanelManager>.Instance.GetPanel<NamePanel>().Configure(kitty);
						
						var go = HouseController.Instance.AddKitty(kitty, room);

						if (go != null) {
                            MasterCamera.Instance.StartCoroutine(SetCamNode(go));
                        }
					}
					else {
						var item = KittyManager.Instance.GetKittyItem(kitty.catId);
						if (item != null) {
							if(KittyManager.Instance.IsAdventuresKitty(kitty.catId))
								item.AddKittyRig(room, false, kitty);
							else
								item.AddKittyRig(room, false);
						}
					}

					StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddCollectionCatToHouse);

					this.Hide();
				}
				else {

					// The coins were taken before the room check, so closing the cat-limit message
					// refunds the same amount to non-Special cats.
					MessagePanel messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
					MessagePanel.OnMessageDelegate messageDelegate;
					
					messageDelegate = delegate() {
						if (kitty.rarity != KittyController.Rarity.Special)
							PlayerCurrency.Instance.AddCoins(Utils.Currency.AddCatToHouseCost(), PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund", string.Empty);
					};
					messagePanel.SetMessageDelegate(messageDelegate);
				}
			}
		}); 
	}

	/// <summary>
	/// Callback triggered when the cat is selected and need to be added to the map.
	/// </summary>
	public void CheckPlacement() {
		// A cat that is already in a room only gets the camera moved to it. Otherwise it is placed
		// like AddToHouse, but at half cost with integer division (251 gives 125), and only placed
		// is set, not owned.
		GameObject go =	HouseController.Instance.FindCatInRooms(kitty.catId);

		if (go != null) {
			MasterCamera.Instance.EnterKittyCam(go.GetComponentInChildren<KittyController>(), false);
			Hide();
		}
		else {

			MasterCamera.Instance.ReturnToPan(false);

			// Show the room selector.
			SelectRoom(kitty, delegate(RoomManager room) {
			// Deduct the coins before proceeding.
			bool success = kitty.rarity != KittyController.Rarity.Special
				? PlayerCurrency.Instance.SpendCoins(Utils.Currency.AddCatToHouseCost() / 2, PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty)
				: true;

			if (success) {
				if (room.HasAvailableRoom) {

					kitty.placed = true;

					PlayerKitties.Instance.SaveCats();

					Singleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

					if (kitty.rarity == KittyController.Rarity.Common) {
						// Show name panel
						Singleton<TorvaRa.PanelManager>.Instance.GetPanel<NamePanel>().Configure(kitty);
						
						var kittyGO = HouseController.Instance.AddKitty(kitty, room);

						if (kittyGO != null) {
							MasterCamera.Instance.StartCoroutine(SetCamNode(kittyGO));
						}
					}
					else {
						var item = KittyManager.Instance.GetKittyItem(kitty.catId);
						if (item != null) {
							if(KittyManager.Instance.IsAdventuresKitty(kitty.catId))
								item.AddKittyRig(room, false, kitty);
							else
								item.AddKittyRig(room, false);
						}
					}

					TorvaRa.MKLog.Log("Added existing cat to house");

					// Calculate age
					int ageDays = MKAnalytics.SessionManager.DaysPlayed - kitty.playerAgeOnCreation;
					// Ages are differences from the values recorded when the cat was created; for
					// example, 10 days played against 4 at creation gives 6.
					int ageSessions = MKAnalytics.SessionManager.SessionCount - kitty.playerSessionCountOnCreation;

					Dictionary<string, object> eventData = new Dictionary<string, object>() {
					{ "cat_age_days", ageDays},
					{ "cat_age_sessions", ageSessions},
				};
				MKAnalytics.ReportKittyEvent("added_cat_to_room", eventData);

				this.Hide();
				}
				else {

					MessagePanel messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
					MessagePanel.OnMessageDelegate messageDelegate;
					
					// The refund matches the half cost charged above.
					messageDelegate = delegate() {
						if (kitty.rarity != KittyController.Rarity.Special)
							PlayerCurrency.Instance.AddCoins(Utils.Currency.AddCatToHouseCost() / 2, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund", string.Empty);
					};
					messagePanel.SetMessageDelegate(messageDelegate);
				}
			}
			}); 
		}
	}

	private void PlayCoinSound(string item)
	{
		// Called back by the in-app purchase. It plays the coin sound, hides the panel and expires
		// the HUD's special deal banner.
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
		Hide();
		(Singleton<TorvaRa.PanelManager>.Instance.GetPanel<HUDPanel>()).SpecialDealBanner.OfferExpired();
	}

	/// <summary>
	/// Purchases the kitty.
	/// </summary>
	/// <param name="kitty">Kitty.</param>
	public void PurchaseKitty(CustomKittyAttributes kitty) {

		if (kitty == null)
			return;

		KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
		if (kittyItem == null)
			return;

		// Hack to prevent cats that made it into the app cat list (since it's the cat family) to pass.
		if (!kittyItem.Purchasable)
			return;

		// Tipple and Kola buy their special coin-and-gem pack when an offer date is set, meaning
		// not DateTime.MinValue, and the offer has not been shown; otherwise they buy the cat
		// product. Nosfurratu is sold only while a special event is running, and any other cat
		// starts no purchase.
		if (kitty.catId == PlayerKitties.Instance.TippleIdentifier)
		{
			if (!DataController.Instance.SpecialCatTippleOfferTargetDate.Value.Equals(System.DateTime.MinValue) &&
			    !DataController.Instance.HasShownSpecialCatTippleOffer.Value)
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack2.friendlyID, PlayCoinSound);
			}
			else
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.catTipple.friendlyID, PlayCoinSound);
			}
		}
		if (kitty.catId == PlayerKitties.Instance.KolaIdentifier)
		{
			if (!DataController.Instance.SpecialCatKolaOfferTargetDate.Value.Equals(System.DateTime.MinValue) &&
			    !DataController.Instance.HasShownSpecialCatKolaOffer.Value)
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack3.friendlyID, PlayCoinSound);
			else
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.catKola.friendlyID, PlayCoinSound);
		}
		if (kitty.catId == PlayerKitties.Instance.NosfurratuIdentifier)
		{
			if (SpecialEventManager.CurrentSpecialEvent != null)
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.halloweenPack.friendlyID, PlayCoinSound);
		}
	}

	#endregion

	#region Collection Type Enum

	/// <summary>
	/// Collection panel types
	/// </summary>
	public enum CollectionType
	{
		/// <summary>
		/// Collection is 0 and is also the default mode of ConfigureWithType.
		/// </summary>
		Collection = 0,
		AssignCard,
	}
	#endregion
}
