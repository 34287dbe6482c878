/*
 * Runs the booted game through typed commands and frame steps, then reads state from the game's
 * singletons and prefs. The short properties read the singletons on each use. BuyCatBed,
 * ClearLivingRoom, LevelTo and Restart bring the game to the point a test starts from. Most tests
 * record values first, act, then compare, and end by checking that the log holds no exception.
 * Seen collects lines such as "panel shown: X", which the assertions search.
 */
using System;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// The house from the start (J12-J19): the camera, buying and rearranging furniture, renovating, extra cat slots,
/// materials, passive income and yard rewards, as the player types them on the Home.
/// </summary>
public class HouseTests : HomeTest
{
	public HouseTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// These are expression-bodied, so after a restart they read the new instances rather than the
	/// old ones.
	/// </summary>
	static MasterCamera Camera => MasterCamera.Instance;
	static RoomManager Room(string number) => HouseController.Instance.GetRoom(number);
	static int Coins => PlayerCurrency.Instance.Coins.Value;
	static int Gems => PlayerCurrency.Instance.Gems.Value;
	/// <summary>
	/// The total held across every hardware type; the yard test adds it to coins and gems so that
	/// any kind of reward shows as a gain.
	/// </summary>
	static int Materials => HardwareManager.Instance.AllHardware.Sum(material => HardwareManager.Instance.GetHardwareCount(material));
	static ShopItem CatBed => ItemManager.Instance.ShopItems.First(item => item.ItemId == "00002");

	/// <summary>The store's cat bed (the first furniture shown, available always) bought from the house view into R01.</summary>
	static void BuyCatBed()
	{
		Type("HUDPanel.ShowStorePanel");
		Type("StoreFurnitureCell[150].OnCellSelected");
		Type("StorePanel.MainButtonPressed");
		// Frames let the room selector come up before a room is tapped.
		Frames(20);
		Type("tap R01");
		Frames(20);
		// Only the purchase is confirmed here; callers confirm the placement with
		// HUDPanel.ConfirmFurniturePressed.
		Type("FurniturePurchasePopup.OnConfirmPurchase");
	}

	/// <summary>The tutorial's furniture (the bed and the armchair) taken from the living room to the inventory, as edit mode does.</summary>
	static void ClearLivingRoom()
	{
		// Iterates a copy, so removing items from the room's list does not disturb the loop.
		foreach (FurnitureItem item in Room("R01").RoomFurniture.LoadedItems.ToList())
		{
			// Marked unplaced first, so the item counts as back in the inventory.
			ItemManager.Instance.SetItemPlaced(item.Data, false);
			Room("R01").RoomFurniture.RemoveItemFromRoom(item, false);
			// Destroy takes effect at the end of a frame; the frames after the loop let it happen.
			UnityEngine.Object.Destroy(item.gameObject);
		}
		Frames(3);
	}

	/// <summary>Experience up to that level, as rewards give it, and the level-up panel closed (the camera then shows the room it unlocks).</summary>
	static void LevelTo(int level)
	{
		while (PlayerLevel.Instance.Level.Value < level)
		{
			// Each pass grants PointsForNextLevel XP and closes the level-up panel; the loop then
			// checks the level again.
			new XPReward(new PlayerReward(PlayerReward.Reward.XP, PlayerLevel.Instance.PointsForNextLevel, "test")).ApplyReward();
			Frames(5);
			Type("LevelUpPanel.Hide");
			Frames(20);
		}
	}

	/// <summary>The next run on this device, once the user the tutorial created is on the server.</summary>
	static void Restart()
	{
		Assert.True(Until(() => MKUserID.CurrentUser != null));
		EngineHost.Reset();
		// The static CurrentUser is cleared by reflection, as a new process would start with it
		// unset.
		typeof(MKUserID).GetProperty("CurrentUser").SetValue(null, null);
		Launcher.Boot();
		// The run is ready once the house has reached PassiveRewardsState and the PassiveRewards
		// object exists, waiting up to 30 seconds.
		Assert.True(Until(() => Seen.Contains("house state: PassiveRewardsState") && UnityEngine.Object.FindObjectOfType<PassiveRewards>() != null, 30f));
	}

	[Fact]
	public void TheCameraPansZoomsTurnsEntersARoomFollowsACatAndReturnsToTheHouse()
	{
		Boot();
		// Starting point to compare the pan against.
		Vector3 target = Camera.CamFollowObject.position;
		Type("pan 300 0");
		Frames(10);
		Assert.NotEqual(target.x, Camera.CamFollowObject.position.x);
		Type("pinch 3");
		Frames(10);
		// A pinch zooms in, so the field of view falls below the camera node's initial zoom.
		Assert.True(Camera.MainCam.fieldOfView < Camera.CameraNode.initialZoom);
		Type("rotate 30");
		Frames(10);
		Assert.NotEqual(0f, Camera.CamFollowObject.eulerAngles.y);
		// Tapping a room switches to its room camera.
		Type("tap R01");
		Frames(20);
		Assert.Equal(CameraNode.CameraNodeTypes.Room, Camera.CurrentCamType);
		Assert.Equal("R01", HouseController.Instance.CurrentRoom.RoomNumber);
		// Tapping a cat switches to the kitty camera following that cat.
		Type("tap Jude(Clone)");
		Frames(20);
		Assert.Equal(CameraNode.CameraNodeTypes.Kitty, Camera.CurrentCamType);
		Assert.Equal("Jude(Clone)", Camera.CurrentKittyCamKitty.name);
		// A tap off the cat goes back to its room, a tap off the room's cats (the tutorial's Boots is in it too) back to the house.
		Type("tap R03");
		Frames(20);
		Assert.Equal(CameraNode.CameraNodeTypes.Room, Camera.CurrentCamType);
		Type("tap R03");
		Frames(20);
		Assert.Equal(CameraNode.CameraNodeTypes.Pan, Camera.CurrentCamType);
		Assert.Null(HouseController.Instance.CurrentRoom);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void FurnitureBoughtFromTheHouseViewCostsCoinsAndIsSavedInTheRoom()
	{
		Boot();
		// Counts taken before the purchase, compared after the placement is confirmed.
		int coins = Coins, owned = ItemManager.Instance.GetItemOwnedCount(CatBed), placed = ItemManager.Instance.GetItemPlacedCount(CatBed);
		int items = Room("R01").RoomFurniture.LoadedItems.Count;
		Type("HUDPanel.ShowStorePanel");
		Type("StoreFurnitureCell[150].OnCellSelected");
		Type("StorePanel.MainButtonPressed");
		Frames(20);
		// With enough coins, the store moves on to choosing a room.
		Assert.Contains("panel shown: RoomSelectorPanel", Seen);
		Type("tap R01");
		Frames(20);
		// The purchase starts with the button that cancels it, not Done.
		Assert.Equal(ItemPlacement.EditModes.Placing, ItemPlacement.Instance.CurrentEditMode);
		Assert.True(Panel<HUDPanel>().FurnitureCancelledButton.gameObject.activeSelf);
		Assert.False(Panel<HUDPanel>().FurnitureConfirmButton.gameObject.activeSelf);
		Type("FurniturePurchasePopup.OnConfirmPurchase");
		// Coins are taken at the popup's confirm, before the placement is confirmed; the bed costs
		// 150.
		Assert.Equal(coins - 150, Coins);
		Type("HUDPanel.ConfirmFurniturePressed");
		Frames(20);
		Assert.Equal(ItemPlacement.EditModes.None, ItemPlacement.Instance.CurrentEditMode);
		// The owned and placed counts each rise by one.
		Assert.Equal((owned + 1, placed + 1), (ItemManager.Instance.GetItemOwnedCount(CatBed), ItemManager.Instance.GetItemPlacedCount(CatBed)));
		// R01's furniture is saved as JSON under its own prefs key.
		Assert.Contains("\"itemId\":\"00002\"", MKPlayerPrefs.GetString("Furniture_In_Room_R01", ""));
		Assert.Equal(items + 1, Room("R01").RoomFurniture.LoadedItems.Count);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void FurnitureThePlayerCannotAffordIsNotPlaced()
	{
		Boot();
		// Leaves 100 coins, less than the bed's 150, so the room selector never shows and nothing
		// is spent.
		PlayerCurrency.Instance.SpendCoins(Coins - 100, PlayerCurrency.SpendTypes.Furniture);
		Type("HUDPanel.ShowStorePanel");
		Type("StoreFurnitureCell[150].OnCellSelected");
		Type("StorePanel.MainButtonPressed");
		Frames(20);
		Assert.DoesNotContain("panel shown: RoomSelectorPanel", Seen);
		Assert.Equal(100, Coins);
		Assert.Equal(ItemPlacement.EditModes.None, ItemPlacement.Instance.CurrentEditMode);
	}

	[Fact]
	public void RearrangedFurnitureIsMovedTurnedAndSavedWithItsOwnConfirm()
	{
		Boot();
		// Emptying R01 first makes the bed its only item, so the Single() call finds it.
		ClearLivingRoom();
		BuyCatBed();
		Type("HUDPanel.ConfirmFurniturePressed");
		Frames(20);
		FurnitureItem bed = Room("R01").RoomFurniture.LoadedItems.Single();
		Vector3 was = bed.transform.localPosition;
		Type("HUDPanel.EditFurniture");
		Assert.Equal(ItemPlacement.EditModes.Editing, ItemPlacement.Instance.CurrentEditMode);
		Type("tap Furniture(Clone)");
		Type("drag Furniture(Clone) onto R02");
		Frames(10);
		Type("FurniturePlacementCanvas.RotatePressed");
		// After one rotate press, the saved rotation is 270.
		Type("FurniturePlacementCanvas.ConfirmFurniturePressed");
		Frames(20);
		Assert.Equal(ItemPlacement.EditModes.None, ItemPlacement.Instance.CurrentEditMode);
		Assert.Equal(CameraNode.CameraNodeTypes.Room, Camera.CurrentCamType);
		var saved = JsonHelper.FromJson<FurnitureAttributes>(MKPlayerPrefs.GetString("Furniture_In_Room_R01", "")).Single();
		Assert.Equal(270, saved.rotation);
		// The saved x and y are compared with the old local x and z, rounded, showing that the bed
		// has moved on the floor.
		Assert.NotEqual((Mathf.RoundToInt(was.x), Mathf.RoundToInt(was.z)), (saved.x, saved.y));
	}

	[Fact]
	public void FurnitureSwapsRoomGoesBackToTheInventoryAndIsPlacedFromItFree()
	{
		Boot();
		// FY01 is marked renovated so the bed can move there, and its reveal panel is closed.
		HouseController.Instance.SetRenovatedRoom("FY01");
		Type("RevealPanel.Hide");
		ClearLivingRoom();
		BuyCatBed();
		Type("HUDPanel.ConfirmFurniturePressed");
		Frames(20);
		int owned = ItemManager.Instance.GetItemOwnedCount(CatBed);
		int coins = Coins;
		Type("HUDPanel.EditFurniture");
		Type("tap Furniture(Clone)");
		Type("FurniturePlacementCanvas.SwapRoomPressed");
		Frames(10);
		Type("tap FY01");
		Frames(20);
		// Moving to another room goes through the purchase popup again.
		Type("FurniturePurchasePopup.OnConfirmPurchase");
		Type("HUDPanel.ConfirmFurniturePressed");
		Frames(20);
		Assert.Empty(Room("R01").RoomFurniture.LoadedItems);
		Assert.Single(Room("FY01").RoomFurniture.LoadedItems);
		Assert.Contains("00002", MKPlayerPrefs.GetString("Furniture_In_Room_FY01", ""));

		Type("HUDPanel.EditFurniture");
		Type("tap Furniture(Clone)");
		Type("FurniturePlacementCanvas.ReturnToInventoryPressed");
		Frames(10);
		// Back in the inventory, the bed is still owned but no longer placed.
		Assert.Equal((owned, 0), (ItemManager.Instance.GetItemOwnedCount(CatBed), ItemManager.Instance.GetItemPlacedCount(CatBed)));
		Assert.Empty(Room("FY01").RoomFurniture.LoadedItems);

		Type("HUDPanel.ShowInventoryPanel");
		// The furniture tab (the tutorial's treat left the treats tab open) and the bed's cell (the tutorial's furniture is there too).
		Type("InventoryFurniture");
		// The bed's cell is found among all inventory cells by its private item field.
		int cell = Array.FindIndex(UnityEngine.Object.FindObjectsOfType<InventoryFurnitureCell>(), c => c.Get<ShopItem>("item") == CatBed);
		Type("InventoryFurnitureCell[" + cell + "].OnCellSelected");
		Type("InventoryPanel.MainButtonPressed");
		Frames(20);
		Type("FurniturePurchasePopup.OnConfirmPurchase");
		Type("HUDPanel.ConfirmFurniturePressed");
		Frames(20);
		Assert.Equal((owned, 1), (ItemManager.Instance.GetItemOwnedCount(CatBed), ItemManager.Instance.GetItemPlacedCount(CatBed)));
		Assert.Single(Room("FY01").RoomFurniture.LoadedItems);
		// Coins did not fall, so placing from the inventory cost nothing.
		Assert.True(Coins >= coins);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void ARenovationCostsCoinsRunsItsTimerAndARushRevealsTheRoom()
	{
		Boot();
		// At the starting level the tap opens no renovation panel; after LevelTo(2) it does.
		Type("tap FY01");
		Assert.DoesNotContain("panel shown: RenovatePanel", Seen);
		LevelTo(2);
		int coins = Coins, gems = Gems;
		Type("tap FY01");
		Assert.Contains("panel shown: RenovatePanel", Seen);
		Type("RenovatePanel.RenovateButtomPressed");
		// The renovation costs 300 coins.
		Assert.Equal(coins - 300, Coins);
		Assert.Equal(RenovateInfo.RenovateStatus.Renovating, Room("FY01").RenovateInfo.CurrentStatus);
		Assert.NotEqual(DateTime.MinValue, HouseController.Instance.GetRenovationStartTime("FY01"));
		int rush = Room("FY01").RoomUnlock.RushGemRequirement;
		// The rush price must be above zero for the gem check to show a spend.
		Assert.True(rush > 0);
		// Rushing ends the renovation at once: the room counts as renovated and the reveal panel
		// is shown.
		Type("RenovateInfo[Rooms/FY01/Name].Rush");
		Assert.Equal(gems - rush, Gems);
		Assert.True(HouseController.Instance.GetRenovatedRoom("FY01"));
		Assert.Contains("panel shown: RevealPanel", Seen);
		// Once revealed, the room can be entered.
		Type("tap FY01");
		Frames(20);
		Assert.Equal("FY01", HouseController.Instance.CurrentRoom.RoomNumber);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void RenovationNeedsItsCoinsAndMaterialsAndEndsWhenItsTimeIsUp()
	{
		Boot();
		LevelTo(3);
		// The bedroom needs coins, two hammers and paint: without them nothing starts, the panel's button is off.
		PlayerCurrency.Instance.SpendCoins(Coins - 100, PlayerCurrency.SpendTypes.Furniture);
		Type("tap R02");
		var button = Panel<RenovatePanel>().Get<KittyButton>("renovateButton");
		// The button is off while coins and materials are short, and pressing it starts nothing.
		Assert.False(button.Interactable);
		Type("RenovatePanel.RenovateButtomPressed");
		Assert.Equal(RenovateInfo.RenovateStatus.Unlocked, Room("R02").RenovateInfo.CurrentStatus);
		Assert.Equal(100, Coins);
		// Bought with gems, the materials turn the button on, and the renovation spends them.
		PlayerCurrency.Instance.AddCoins(300, PlayerCurrency.CurrencyTypes.Soft, "test");
		Type("HardwareCell[0].OnIncrementHardware");
		Type("HardwareCell[1].OnIncrementHardware");
		Assert.True(button.Interactable);
		Type("RenovatePanel.RenovateButtomPressed");
		// The 100 coins left plus the 300 added all go, so the bedroom costs 400 coins.
		Assert.Equal(0, Coins);
		// Both required materials are used up.
		Assert.Equal(new[] { 0, 0 }, Room("R02").RoomUnlock.RequiredMaterials.Select(m => HardwareManager.Instance.GetHardwareCount(m.material)));
		Assert.Equal(RenovateInfo.RenovateStatus.Renovating, Room("R02").RenovateInfo.CurrentStatus);
		// The timer ends the renovation once its time has passed.
		HouseController.Instance.Get<ObservablePrefDictionary<ObservablePrefDateTime, DateTime>>("renovateStartTimeDict")["R02"].Value = DateTime.Now.AddHours(-2);
		Frames(3);
		Assert.True(Room("R02").IsRenovated);
		// The music room opens to a cat of level 2, not to the player's level.
		Assert.True(HouseController.Instance.IsRoomLocked("R03"));
		// Raising the first cat's level to 2 unlocks R03 without any level-up.
		PlayerKitties.Instance.CatCollection.First().level = 2;
		Assert.False(HouseController.Instance.IsRoomLocked("R03"));
	}

	[Fact]
	public void AnExtraCatSlotForAFullRoomCostsGemsAndIsSaved()
	{
		Boot();
		RoomManager room = Room("R01");
		// New female cats are added until R01 is full.
		while (!room.IsFullRoom)
		{
			var cat = KittyGenerator.Instance.GenerateNewKittyAttributes(KittyController.Gender.Female, "R01");
			PlayerKitties.Instance.AddToCatCollection(cat);
			HouseController.Instance.AddKitty(cat, room);
		}
		// A new cat's room choice shows each room's count; the full one offers more room.
		var newcomer = KittyGenerator.Instance.GenerateNewKittyAttributes(KittyController.Gender.Male, "");
		PlayerKitties.Instance.AddToCatCollection(newcomer);
		HouseController.Instance.SelectRoom(newcomer, chosen => HouseController.Instance.AddKitty(newcomer, chosen));
		Frames(5);
		int gems = Gems;
		// The full room's popup is picked by its count label.
		Type("RoomCountPopup[3 / 3].OnExpand");
		Assert.Contains("panel shown: AdditionalCatsPanel", Seen);
		Type("AdditionalCatsPanel.OnAddCatSlot");
		Assert.Equal(gems - PlayerDataManager.Instance.AdditionalCats.FirstCatCost, Gems);
		// One extra slot is saved for R01, and the waiting newcomer then goes in as the fourth
		// cat.
		Assert.Equal(1, MKPlayerPrefs.GetInt("RoomManager_AdditionalNumberOfCats_R01", 0));
		Assert.Equal(4, room.RoomKitties.KittiesInRoom.Count);
		Assert.True(room.IsCatInRoom(newcomer.catId));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void WithoutTheGemsNoSlotIsAdded()
	{
		Boot();
		// With every gem spent, the add fails and the currency shop opens instead.
		PlayerCurrency.Instance.SpendGems(Gems);
		Panel<AdditionalCatsPanel>().ShowForRoom(Room("R01"));
		Type("AdditionalCatsPanel.OnAddCatSlot");
		Assert.Equal(0, Room("R01").RoomKitties.AdditionalNumberOfCats);
		Assert.Contains("panel shown: ShopCurrencyPanel", Seen);
	}

	[Fact]
	public void MaterialsGainedShowInTheStorage()
	{
		Boot();
		LevelTo(3);
		Type("tap R02");
		// After one increment the hammer count is 2.
		Type("HardwareCell[0].OnIncrementHardware");
		Type("back");
		Type("HUDPanel.ShowStoragePanel");
		Assert.Contains("panel shown: StorageInfoPanel", Seen);
		Assert.Equal(2, HardwareManager.Instance.GetHardwareCount("Hammer"));
		// One storage cell for each hardware type.
		Assert.Equal(HardwareManager.Instance.AllHardware.Count, UnityEngine.Object.FindObjectsOfType<StorageCell>().Length);
		// A cell's amount text shows that hammer count.
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>(), text => text.name == "amount" && text.text == "2");
		Type("back");
		Assert.Contains("panel hidden: StorageInfoPanel", Seen);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void PassiveIncomeOnTheNextRunGrantsCoinsGemsAndExperience()
	{
		Boot();
		// Passive income comes on the run after the first.
		Restart();
		int coins = Coins, gems = Gems, xp = PlayerLevel.Instance.XP.Value;
		// The pending items wait until the rewards view is dismissed.
		Assert.NotEmpty(HouseController.Instance.PendingManager.PendingItems);
		Type("PassiveRewards.OnDismiss");
		Assert.True(Until(() => Seen.Contains("house state: GameState") && UnityEngine.Object.FindObjectOfType<PassiveRewards>() == null));
		Assert.True(Coins > coins);
		Assert.True(Gems > gems);
		Assert.True(PlayerLevel.Instance.XP.Value > xp);
		Assert.Empty(HouseController.Instance.PendingManager.PendingItems);
		// After the dismiss, the first HUD button is active again.
		Assert.True(Panel<HUDPanel>().Get<System.Collections.Generic.List<KittyButton>>("buttons")[0].gameObject.activeSelf);
	}

	[Fact]
	public void YardRewardsOnTheNextRunGiveCoinsGemsOrMaterialsFromTheTrees()
	{
		Boot();
		Restart();
		Type("PassiveRewards.OnDismiss");
		// Only animating trees hold a reward, and their number must equal TotalYardRewards.
		var trees = UnityEngine.Object.FindObjectsOfType<TreeReward>().Where(tree => tree.IsAnimating).ToList();
		Assert.Equal(PlayerDataManager.Instance.YardRewards.TotalYardRewards, trees.Count);
		// Coins from the first tree, a material from the second; each shows the count it gives.
		for (int i = 0; i < trees.Count; i++)
		{
			// For i = 0 the hardware chance is 0 and the coin chance 1; for i = 1 it is the
			// reverse, alternating for any later trees.
			PlayerDataManager.Instance.YardRewards.YardHardwareChance = i % 2;
			PlayerDataManager.Instance.YardRewards.YardCoinChance = 1 - i % 2;
			// The combined holdings and the log position are taken, so the gain and the count
			// shown for it can be matched.
			int owned = Coins + Gems + Materials, from = Seen.Count;
			Type("tap " + trees[i].name);
			Assert.True(trees[i].HasAddedReward);
			Assert.True(Coins + Gems + Materials > owned);
			// The log after the tap must name the exact gain; for example, a 25-coin tree must
			// give "count: 25".
			Assert.Contains("count: " + (Coins + Gems + Materials - owned), Seen.Skip(from));
		}
		// Collecting stamps the yard collection date with the current time.
		Assert.True((DateTime.Now - DataController.Instance.lastTreeTrewardsCollectedDate.Value).TotalMinutes < 1);
		Assert.DoesNotContain("Exception:", Log);
	}
}
