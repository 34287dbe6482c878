/*
 * Runs a tutorial step that walks the player into the shop and through buying a furniture item.
 * PrepareMoment points the camera at a room, locks every HUD button except Shop with a tap hand on
 * it, and hooks the store's show callback. When the store opens, PanelShown applies lockdowns and
 * starts TapCheckIE, which replays a tap hand each frame for the current stage: tab, item or buy.
 * OnTabSelected and OnItemSelected move between stages through the three playing flags, and
 * TriggerComplete undoes the locks, callbacks and polling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Complete Quest.asset", menuName = "KittyKeeper/StoryMoments/StoryMomentBuyFurniture")]
public class StoryMomentBuyFurniture : StoryMoment
{
	[SerializeField]
	private ShopItem forceSelectedShopItem;

	[SerializeField]
	private bool tutorialTabSelectAndFindManually;

	[SerializeField]
	private int subCategoryToTutorial;

	[SerializeField]
	private string roomId;

	private Coroutine tapCheckRoutine;

	/// <summary>
	/// Stage flags polled by TapCheckIE. If several are set, buy takes precedence over item, and
	/// item over tab.
	/// </summary>
	private bool playingTapOnTab;
	private bool playingTapOnItem;
	private bool playingTapOnBuy;

	/// <summary>
	/// Time the last tap hand was shown. DateTime.MinValue makes the next poll show a hand at once.
	/// </summary>
	private DateTime lastHandShownTime = DateTime.MinValue;

	private TutorialHand buttonHand;

	private StorePanel storePanel;

    public override bool IsUIMoment()
    {
		return false;
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		// A repeated call while already prepared changes nothing, so the locks and hooks are
		// applied once.
		if (this.prepared) {
			return;
		}

		base.PrepareMoment();

		storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel> ();

		playingTapOnTab = false;
		playingTapOnItem = false;
		playingTapOnBuy = false;

		lastHandShownTime = DateTime.MinValue;

		SetReminderTick (false);

		ItemPlacement.Instance.ForceBuyNextShow = true;
		ItemPlacement.Instance.ShowHandOnBuy = true;

		MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(roomId), true); 

		HUDPanel hud = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
		hud.LockButtons(hud.AllButtons());
		hud.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.Shop });
		hud.HighLightShop(true);

		hud.ShowOverlay (true);

		buttonHand = PawManager.Instance.PlayTapHandOnUI (hud.GetButtonRect (HUDPanel.Buttons.Shop));
		buttonHand.LoopDelay = 1.5f;

		storePanel.onShowDelegate = PanelShown;
		storePanel.LockClose();

		// There are three setups. A forced item with manual search starts at the tab stage. A
		// forced item without manual search starts at the buy stage with a pulsing main button.
		// With no forced item, the moment only listens for item selection.
		if (forceSelectedShopItem != null) {
			if (tutorialTabSelectAndFindManually) {
				storePanel.SubCategorySelectedDelegate = OnTabSelected;
				storePanel.ItemSelectedDelegate = OnItemSelected;

				playingTapOnTab = true;
			} else {
				storePanel.PulseMainButton ();
				playingTapOnBuy = true;
			} 
		} else {
			storePanel.ItemSelectedDelegate = OnItemSelected;
		} 

		if (!string.IsNullOrEmpty (roomId)) {
			RoomSelectionManager.Instance.ForceSingleRoomNextShow (roomId);
		} 
	} 

	private void OnItemSelected(InventoryShopPanelCell cell)
	{
		// Exact type match, so subclasses of StoreFurnitureCell are ignored. Picking the forced
		// item moves to the buy stage. With no forced item, the buy hand runs only while the main
		// button is active and interactable. Picking any other item while an item is forced
		// changes nothing.
		if (cell.GetType () == typeof(StoreFurnitureCell)) {
			if (((StoreFurnitureCell)cell).Item == forceSelectedShopItem) {
				playingTapOnItem = false;
				playingTapOnBuy = true;

				// Backdating by 1.5 s against the 2 s threshold in TapCheckIE makes the next hand
				// appear about 0.5 s later instead of 2 s later.
				lastHandShownTime = DateTime.Now.AddSeconds (-1.5);
				storePanel.UnlockMainButton ();
			} else if(forceSelectedShopItem == null) {
				playingTapOnBuy = storePanel.MainButton.gameObject.activeInHierarchy && storePanel.MainButton.Interactable;
			} 
		}
	} 

	private void OnTabSelected(int tabIndex)
	{
		// Only the tutorial tab advances the flow. Once it is chosen, every sub-category is locked
		// and the item stage begins, using the same 0.5 s backdating as OnItemSelected.
		if (tabIndex == subCategoryToTutorial) {
			storePanel.LockAllSubCategories ();
			storePanel.LockDown (-99, true, -99, -99, true, true, true); // lock everything except main button
			lastHandShownTime = DateTime.Now.AddSeconds (-1.5);

			playingTapOnTab = false;
			playingTapOnItem = true;
		} 
	} 

	private IEnumerator TapCheckIE()
	{
		// Loops until TriggerComplete stops it, checking once per frame at end of frame. On every
		// pass the active stage keeps its target unlocked, either the forced cell or the tutorial
		// tab. It repeats its hand once more than 2 s have passed since the last one.
		while (true) {
			if (playingTapOnBuy) {
				if ((DateTime.Now - lastHandShownTime).TotalSeconds > 2.0) {
					lastHandShownTime = DateTime.Now;
					PlayTapOnBuy ();
				} 
			} else if(playingTapOnItem) {
				if (storePanel.CurrentInventoryCategoryContainer.GetType () == typeof(StorePanelFurnitureContainer)) {
					KittyButton cell = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem (forceSelectedShopItem);
					if (cell != null) {
						cell.Interactable = true;
					} 
				} 

				if ((DateTime.Now - lastHandShownTime).TotalSeconds > 2.0) {
					lastHandShownTime = DateTime.Now;
					PlayTapOnItem ();
				} 
			} else if (playingTapOnTab) {
				storePanel.UnlockSubCategory (subCategoryToTutorial);

				if ((DateTime.Now - lastHandShownTime).TotalSeconds > 2.0) {
					lastHandShownTime = DateTime.Now;
					PlayTapOnTab ();
				} 
			} 

			yield return new WaitForEndOfFrame();
		} 
	} 

	private void PlayTapOnTab()
	{
		storePanel.UnlockSubCategory(subCategoryToTutorial);
		storePanel.ShowFTUHandOnSubCategory (subCategoryToTutorial);
	} 

	private void PlayTapOnItem()
	{
		if (storePanel.CurrentInventoryCategoryContainer.GetType () == typeof(StorePanelFurnitureContainer)) {
			InventoryShopPanelCell cell = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem (forceSelectedShopItem);
			if (cell != null) {
				storePanel.PlayTapOnCell(cell);
			} 
		} 
	} 

	private void PlayTapOnBuy()
	{
		storePanel.ShowFTUHandOnMainButton ();
	} 

	private void PanelShown()
	{
		HUDPanel hud = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel (typeof(HUDPanel));
		hud.ShowOverlay (false);

		// Reset so that the first poll after the store opens shows a hand immediately.
		lastHandShownTime = DateTime.MinValue;

		if (forceSelectedShopItem != null) {
			if (tutorialTabSelectAndFindManually) {
				storePanel.LockDown (0, true, -99, subCategoryToTutorial, true, true); // lock everything, select tab and allow the right one to open
			} else {
				storePanel.LockDown (0, true, -99, -99, true, true, false); // all locked but cells and main button
				// Uses the item's sub-category enum value minus one as the tab index; for example,
				// a value of 3 opens tab 2.
				storePanel.ForceSubCategory((int)((ShopFurnitureItem)forceSelectedShopItem).SubCategory - 1);

				InventoryShopPanelCell cell = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem (forceSelectedShopItem);
				if (cell != null) {
					cell.OnCellSelected ();
					// Runs on StoryMomentManager because a ScriptableObject cannot start
					// coroutines.
					StoryMomentManager.Instance.StartCoroutine (UnlockCellIE (cell));

					// Shown only for this room id and only while the pref key is unset. The
					// callback adds 7000 soft coins and saves the key, so later openings skip the
					// dialogue.
					if (this.roomId == "FY02" && !MKPlayerPrefs.HasKey ("FTU_GiftCoinsForFY02")) {
						var dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel> ();
						var charIndex = 0;
						var component = new DialogueComponent {
							expression = DialoguePanel.Expressions.Happy, 
							term = Translation.Get("StoryMoments/BuyFurnitureThirdRoom/DialogueComponent/Index0/Text"),
						};
						dialoguePanel.ShowDialogue(
							(DialoguePanel.DialogueCharacters)charIndex, 
							component, 
							delegate {
								PlayerCurrency.Instance.AddCoins(7000, PlayerCurrency.CurrencyTypes.Soft, "FTU_UnlockFY02", string.Empty);
								MKPlayerPrefs.SetBool("FTU_GiftCoinsForFY02", true);
								MKPlayerPrefs.Save();
							},
							true);
					} 
				} 
			} 
		} 

		tapCheckRoutine = StoryMomentManager.Instance.StartCoroutine (TapCheckIE ());

		// Removes the HUD shop-button hand now that the store is open.
		KillHand ();
	} 

	private IEnumerator UnlockCellIE(InventoryShopPanelCell cell)
	{
		// Deferred to the end of the frame, after the selection made in PanelShown. The null check
		// covers a cell destroyed in the meantime, since destroyed Unity objects compare equal to
		// null.
		yield return new WaitForEndOfFrame();
		if (cell != null) {
			cell.Interactable = true;
			cell.OnCellSelected ();
		}
	} 

    public override void TriggerMoment()
    {
		base.TriggerMoment();

		// Completes immediately; all guidance is set up in PrepareMoment and PanelShown.
		TriggerComplete ();
	} 

	protected override void TriggerComplete ()
	{
		// Undoes what PrepareMoment and PanelShown set up before base completion: the close lock,
		// store callbacks, HUD highlight and overlay, tap polling and ItemPlacement flags.
		storePanel.SetCloseToNormal ();
		storePanel.SubCategorySelectedDelegate = null;
		storePanel.ItemSelectedDelegate = null;

		HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel> ();
		hud.HighLightShop(false);
		hud.ShowOverlay (false);

		StoryMomentManager.Instance.StopCoroutine (tapCheckRoutine);

		Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel> ().UnlockCells();

		ItemPlacement.Instance.ForceBuyNextShow = false;
		ItemPlacement.Instance.ShowHandOnBuy = false;

		base.TriggerComplete ();
	} 

	private void KillHand()
	{
		if (buttonHand != null) {
			PawManager.Instance.CleanupHand (buttonHand);

			buttonHand = null;
		} 
	} 
} 
