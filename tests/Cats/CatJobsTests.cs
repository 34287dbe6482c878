using System;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

/// <summary>The cat jobs J20-J26, each typed from the house's GameState as the player does it.</summary>
public class CatJobsTests : CatTest
{
	public CatJobsTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void J20_AVisitingCatIsKeptInTheLivingRoomForCoinsAndNamed()
	{
		BootWithCoins(100);
		CustomKittyAttributes cat = VisitAndOpenProfile();
		Type("ProfilePanel.OnAddToHome");
		Frames(20);
		Type("tap R01");
		Assert.Contains("panel shown: NamePanel", Seen);
		Type("type input Pebbles");
		Type("NamePanel.OnConfirm");
		CustomKittyAttributes saved = Saved(cat.catId);
		Assert.True(saved.owned && saved.placed && !saved.isVisiting);
		Assert.Equal(("R01", "Pebbles"), (saved.roomNumber, saved.Name));
		Assert.Equal(50, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
		Assert.NotNull(HouseController.Instance.GetRoom("R01").RoomKitties.KittiesInRoom.SingleOrDefault(kitty => kitty.Attributes.catId == cat.catId));
	}

	[Fact]
	public void J21_TheFirstCatIsChosenAndAdoptedIntoTheLivingRoom()
	{
		Boot();
		// The tutorial's group (J32) prepares this moment in its turn; here it is prepared as the group does.
		Resources.Load<StoryMoment>("StoryMoments/IntroInheritedMansion").PrepareMoment();
		Frames(3);
		Type("Continue");
		Assert.Contains("panel shown: ChooseCatPanel", Seen);
		Type("ChooseCatCell[Custard].OnAdopt");
		Assert.Contains("catName: Custard!", Seen);
		Type("AdoptedKittyPanel.OnClose");
		Assert.Contains("ftu_cat_adopted", Log);
		CustomKittyAttributes custard = Saved(PlayerKitties.Instance.CustardIdentifier);
		Assert.True(custard.owned && custard.placed && custard.roomNumber == "R01");
		Assert.Contains("\"catId\":\"S2000\"", MKPlayerPrefs.GetString("PlayerKitties_Adopted", ""));
		Assert.NotNull(HouseController.Instance.FindCatInRooms(custard.catId));
	}

	[Fact]
	public void J22_ACatKeptInTheCollectionIsPlacedFromItRenamedAndItsProfileAndMoveOpenFromItsMenu()
	{
		BootWithCoins(100);
		CustomKittyAttributes cat = VisitAndOpenProfile();
		Type("ProfilePanel.OnAddToCollection");
		Assert.False(Saved(cat.catId).owned);
		Type("back");
		Type("HUDPanel.ShowInventoryCatCollectionPanel");
		// The cell of this cat (the tutorial's visitor is kept in the collection too).
		int cell = Array.FindIndex(UnityEngine.Object.FindObjectsOfType<InventoryCatCollectionCell>(), c => c.Get<CustomKittyAttributes>("kitty").catId == cat.catId);
		Type("InventoryCatCollectionCell[" + cell + "].OnCellSelected");
		Type("InventoryCatCollectionPanel.MainButtonPressed");
		Frames(20);
		Type("tap R01");
		Type("NamePanel.OnRandomise");
		Type("NamePanel.OnConfirm");
		CustomKittyAttributes saved = Saved(cat.catId);
		Assert.True(saved.owned && saved.placed && saved.roomNumber == "R01");
		Assert.Equal(50, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
		OpenCatMenu("Jude");
		Type("CatMenu.OnInfoSelected");
		Assert.Contains("panel shown: ProfilePanel", Seen);
		Type("back");

		// The full living room refuses the tutorial's visitor; the move after the refusal still places Jude where picked.
		Type("HUDPanel.ShowInventoryCatCollectionPanel");
		cell = Array.FindIndex(UnityEngine.Object.FindObjectsOfType<InventoryCatCollectionCell>(), c => !c.Get<CustomKittyAttributes>("kitty").placed);
		Type("InventoryCatCollectionCell[" + cell + "].OnCellSelected");
		Type("InventoryCatCollectionPanel.MainButtonPressed");
		Frames(20);
		int refused = Seen.Count;
		Type("tap R01");
		Assert.Contains("panel hidden: RoomSelectorPanel", Seen.Skip(refused));
		OpenCatMenu("Jude");
		Type("CatMenu.OnSwapSelected");
		Assert.Contains("panel shown: CharacterMessagePanel", Seen);
		Type("CharacterMessagePanel.OnConfirm");
		Frames(20);
		Type("tap R01");
		CustomKittyAttributes jude = Saved(PlayerKitties.Instance.JudeIdentifier);
		Assert.True(jude.placed && jude.roomNumber == "R01");
		Assert.NotNull(HouseController.Instance.GetRoom("R01").RoomKitties.KittiesInRoom.SingleOrDefault(kitty => kitty.Attributes.catId == jude.catId));
	}

	[Fact]
	public void J23_ACatDraggedOntoFurnitureEarnsXPAndCoins()
	{
		Boot();
		// An armchair the player placed in the living room, on the device's next start.
		MKPlayerPrefs.SetString("Furniture_In_Room_R01", "{\"Items\":[{\"itemId\":\"00001\",\"x\":-3,\"y\":-3,\"rotation\":0}]}");
		Launcher.Boot();
		Assert.True(Until(() =>
		{
			if (UnityEngine.Object.FindObjectOfType<PassiveRewards>() != null)
				Launcher.Command("PassiveRewards.OnDismiss");
			return Seen.Contains("house state: GameState") && PanelManager.Instance.GetActivePanel() == null;
		}, 30f));
		int xp = PlayerLevel.Instance.XP.Value, coins = -1;
		Type("tap R01");
		Frames(20);
		// Jude dragged onto the armchair, again if the drop missed, as a player would. Should the other cat keep it (a cat the
		// house view hid while it played stays on it), the player first drags that one off. The dragged cat, dropped by the
		// player, is the one that plays on it.
		var jude = GameObject.Find("Jude(Clone)").GetComponent<KittyController>();
		var armchair = GameObject.Find("Furniture(Clone)").GetComponent<FurnitureItem>();
		Func<bool> played = () => jude.InteractionCausedByPlayerDrop && jude.CurrentProp == armchair;
		// The coins as the dropped Jude's play ends; its reward is paid right after.
		KittyController.InteractionDelegate judePlayed = (kitty, furniture) => { if (kitty == jude && played()) coins = PlayerCurrency.Instance.Coins.Value; };
		KittyController.onFurnitureInteractionComplete += judePlayed;
		for (int drag = 0; drag < 3 && !played(); drag++)
		{
			if (!Until(() => armchair.IsAvailableForDrop || jude.CurrentProp == armchair, 10f))
				Type("drag Boots(Clone) onto R01");
			Until(() => armchair.IsAvailableForDrop || jude.CurrentProp == armchair);
			Type("drag Jude(Clone) onto Furniture(Clone)");
			Until(played, 5f);
		}
		Assert.True(played(), string.Join("\n", Seen.Where(line => !line.StartsWith("randomK")).TakeLast(15)));
		Assert.True(Until(() => coins >= 0 && PlayerLevel.Instance.XP.Value > xp));
		KittyController.onFurnitureInteractionComplete -= judePlayed;
		Assert.Equal(PlayerLevel.Instance.XP.Value, MKPlayerPrefs.GetInt("PlayerManager_XP", 0));
		// The armchair pays the base 5 coins, raised by Jude's level bonus (5 % at level 1, rounded), once.
		Assert.Equal(coins + 5, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
	}

	[Fact]
	public void J24_ATreatBoughtWithCoinsIsGivenToACatAndEaten()
	{
		BootWithCoins(100);
		int cookies = PlayerTreats.Instance.GetTreat("Cookie").amount;
		Type("HUDPanel.ShowStorePanel");
		Type("StoreTreats");
		Type("StoreTreatsCell[Cookie].OnBuy");
		Assert.Equal(90, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
		// Each of the store's treats has its price.
		Type("StoreTreatsCell[Catnip].OnBuy");
		Assert.Equal(80, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
		Type("back");
		Type("HUDPanel.ShowTreatsPanel");
		Type("InventoryTreatsCell[Cookie].OnCellSelected");
		Type("InventoryPanel.MainButtonPressed");
		Frames(20);
		Type("tap R01");
		Assert.Contains("panel shown: SelectCatPanel", Seen);
		// Jude's menu (the first cat of the house; the tutorial's Boots is beside it).
		Type("TreatsMenu[0].OnTreat");
		KittyController jude = HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.JudeIdentifier).GetComponent<KittyController>();
		Assert.True(Until(() => jude.CurrentAction != KittyController.CurrentActions.RunningTreatAnim));
		Assert.Contains("{\"name\":\"Cookie\",\"amount\":" + cookies + "}", MKPlayerPrefs.GetString("PlayerTreats_Collection", ""));
		CustomKittyAttributes saved = Saved(jude.Attributes.catId);
		Assert.Equal(("Cookie", 2f), (saved.treatId, saved.xpMultiplier));
	}

	[Fact]
	public void J25_AHatBoughtInTheStoreIsPutOnACat()
	{
		BootWithCoins(100);
		Type("HUDPanel.ShowStorePanel");
		Type("StoreHats");
		Type("StoreHatCell[0].OnCellSelected");
		Type("StorePanel.MainButtonPressed");
		Type("back");
		Assert.Equal(50, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
		Type("InventoryPanel.Show");
		Type("InventoryHats");
		Type("InventoryHatCell[0].OnCellSelected");
		Type("InventoryPanel.MainButtonPressed");
		Frames(20);
		Type("tap R01");
		// Jude's menu (the first cat of the house; the tutorial's Boots is beside it).
		Type("HatMenu[0].OnHat");
		Assert.Equal("HAT0001", Saved(PlayerKitties.Instance.JudeIdentifier).hatId);
		// The house leaves the cat selection, and furniture can be edited again.
		Assert.True(HouseController.Instance.StateMachine.IsState(typeof(GameState)));
		Assert.False(ItemPlacement.Instance.LockFurnitureEditing);
		Assert.Contains("{\"identifier\":\"HAT0001\",\"unlocked\":false,\"ownedCount\":0", MKPlayerPrefs.GetString(HatManager.prefsKey, ""));
		Assert.Equal("HAT0001", HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.JudeIdentifier).GetComponentsInChildren<KittyHat>().Single().HatId);
	}

	[Fact]
	public void J26_AHeroCatChasesTheLaserInTheToyRoomAndHomeShowsItAgain()
	{
		Boot();
		// The passive rewards were collected a moment ago, so coming home shows the cat and not them.
		DataController.Instance.lastPassiveRewardsCollectedDate.Value = DateTime.Now;
		OpenCatMenu("Jude");
		Type("CatMenu.OnToySelected");
		Assert.True(Until(() => SceneManager.GetActiveScene().name == Utils.Scenes.ToyHome));
		Frames(5);
		Transform cat = UnityEngine.Object.FindObjectOfType<UnityEngine.AI.NavMeshAgent>().transform;
		Vector3 from = cat.position;
		Type("tap Floor");
		Frames(10);
		Assert.True(cat.position.z > from.z, "the cat runs after the laser towards the middle of the floor");
		Type("ToyUIPanel.Exit");
		Assert.True(Until(() => MasterCamera.Instance?.CurrentKittyCamKitty?.Attributes.catId == PlayerKitties.Instance.JudeIdentifier, 20f));
		Assert.False(Log.Contains("Exception:"), Log.Contains("Exception:") ? Log.Substring(Log.IndexOf("Exception:"), 1500) : "");
	}
}
