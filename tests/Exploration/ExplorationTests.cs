using System;
using System.Collections.Generic;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// Exploration from the start's Home (J27): a cat sent from the map's locations, with lures bought with coins, comes
/// home with what it found; a rush with gems brings it at once, the ad that would cut half an hour is never there; a
/// full location takes no more cats; a tap moves the map.
/// </summary>
public class ExplorationTests : HomeTest
{
	public ExplorationTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>As the player taps it on the open map: the location, Visit, Jude, Select; the lures panel is then open.</summary>
	internal static void ChooseJudeFor(string location)
	{
		Type(location);
		Type("MapZoomedView.VisitButtonPressed");
		Type("CatSelectCell[Jude].OnSelectPressed");
		Type("CatSelectionPanel.OnSelectPressed");
	}

	/// <summary>The time away passes, and the return waits for the house with no panel open.</summary>
	internal static ExplorationPanel Return(CustomKittyAttributes cat)
	{
		cat.explorationReturn = DateTime.Now;
		Type("MapPanel.CloseMap");
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<ExplorationPanel>() != null));
		return UnityEngine.Object.FindObjectOfType<ExplorationPanel>();
	}

	/// <summary>A player who has spent the coins and gems the tutorial gave.</summary>
	static void SpendAll()
	{
		PlayerCurrency.Instance.SpendCoins(PlayerCurrency.Instance.Coins.Value, PlayerCurrency.SpendTypes.Lures);
		PlayerCurrency.Instance.SpendGems(PlayerCurrency.Instance.Gems.Value);
	}

	[Fact]
	public void ACatSentExploringComesHomeWithWhatItFound()
	{
		Boot();
		CustomKittyAttributes jude = PlayerKitties.Instance.Jude;
		Type("HUDPanel.ShowMapPanel");
		ChooseJudeFor("Waverly Park");
		Type("LuresPanel.OnExplore");
		Assert.True(jude.exploring);
		Assert.Null(HouseController.Instance.FindCatInRooms(jude.catId));
		Assert.Contains(jude.catId, MKPlayerPrefs.GetString("ExplorationManager_Collection", ""));

		var found = Return(jude).Get<List<IReward<PlayerReward>>>("rewards");
		int coins = PlayerCurrency.Instance.Coins.Value, xp = PlayerLevel.Instance.XP.Value;
		Type("ExplorationPanel.OnDone");
		Assert.Equal(coins + found.OfType<CoinReward>().Sum(r => r.GetReward().amount), PlayerCurrency.Instance.Coins.Value);
		Assert.Equal(xp + found.OfType<XPReward>().Sum(r => r.GetReward().amount), PlayerLevel.Instance.XP.Value);
		foreach (HardwareReward material in found.OfType<HardwareReward>())
			Assert.Equal(material.GetReward().amount, HardwareManager.Instance.OwnedMaterials[material.Hardware.MaterialKey].Value);
		Assert.False(jude.exploring);
		Assert.NotNull(HouseController.Instance.FindCatInRooms(jude.catId));
		Assert.DoesNotContain(jude.catId, MKPlayerPrefs.GetString("ExplorationManager_Collection", ""));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void ARushWithGemsBringsTheCatHomeAndTheAdIsNeverThere()
	{
		Boot();
		SpendAll();
		CustomKittyAttributes jude = PlayerKitties.Instance.Jude;
		Type("HUDPanel.ShowMapPanel");
		ChooseJudeFor("Waverly Park");
		Type("LuresPanel.OnExplore");
		// The zoomed location shows the cat away, after the map's own pile of cats.
		Type("Waverly Park");
		DateTime back = jude.explorationReturn;
		Type("MapKittyIcon[1].OnWatch");
		Assert.Contains("panel shown: MessagePanel", Seen);
		Assert.Equal(back, (DateTime)jude.explorationReturn);
		Panel<MessagePanel>().Hide();

		// With no gems the rush opens the gem shop and the cat stays away.
		Type("MapKittyIcon[1].OnRush");
		Assert.Contains("panel shown: ShopCurrencyPanel", Seen);
		Assert.True(jude.exploring);
		Panel<ShopCurrencyPanel>().Hide();
		PlayerCurrency.Instance.AddGems(20, PlayerCurrency.CurrencyTypes.Soft, "test");
		Type("MapKittyIcon[1].OnRush");
		int cost = MapManager.Instance.ZoomedLocation.GetFirstIcon().RushGemRequirement;
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<ExplorationPanel>() != null));
		Assert.False(jude.exploring);
		Assert.Equal(20 - cost, PlayerCurrency.Instance.Gems.Value);
	}

	[Fact]
	public void LuresCostCoinsAndAFullLocationTakesNoMoreCats()
	{
		Boot();
		SpendAll();
		CustomKittyAttributes jude = PlayerKitties.Instance.Jude;
		// Islands open at level 5; one holds a single cat.
		PlayerLevel.Instance.Level.Value = 5;
		Type("HUDPanel.ShowMapPanel");
		Type("MapPanel.OnMysteryIsland");
		ChooseJudeFor("Shell Shore");
		Type("LuresCell.OnPlus");
		Type("LuresPanel.OnExplore");
		Assert.Contains("panel shown: ShopCurrencyPanel", Seen);
		Assert.False(jude.exploring);
		Panel<ShopCurrencyPanel>().Hide();

		PlayerCurrency.Instance.AddCoins(PlayerDataManager.Instance.Lures.BaseCost, PlayerCurrency.CurrencyTypes.Soft, "test");
		Type("LuresPanel.OnExplore");
		Assert.True(jude.exploring);
		Assert.Equal(0, PlayerCurrency.Instance.Coins.Value);
		Assert.Equal(1, PlayerLures.Instance.GetLure("Shell Shore").island);
		Type("Shell Shore");
		MapZoomedView zoomed = MapManager.Instance.ZoomedLocation;
		Assert.False(zoomed.Get<KittyButton>("visitButton").gameObject.activeSelf);
		Assert.True(zoomed.Get<TMPro.TextMeshProUGUI>("locationFullText").gameObject.activeSelf);
	}

	[Fact]
	public void ATapOnTheMapMovesItTowardTheTappedPoint()
	{
		Boot();
		Type("HUDPanel.ShowMapPanel");
		var map = MapManager.Instance.MapTouch.transform;
		// The tap is half the panel's size left of and below its centre, so the map moves that far right and up.
		TouchKit.Raise<TKTapRecognizer>(r => r.Tap(Vector2.zero));
		Frames(1);
		float first = map.localPosition.x;
		Frames(40);
		Assert.InRange(first, 1f, 49f);
		Assert.Equal(50f, map.localPosition.x, 0.5f);
		Assert.Equal(50f, map.localPosition.y, 0.5f);
	}
}
