using System;
using System.Linq;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>The cat jobs' base: the house's GameState, coins earned, a cat's visit and what the device saved.</summary>
public abstract class CatTest : HomeTest
{
	protected CatTest(ServerFixture fixture) : base(fixture) { }

	/// <summary>Boots; the player has spent the tutorial's coins and gems, and the house's passive income gave these coins.</summary>
	protected static void BootWithCoins(int coins)
	{
		Boot();
		PlayerCurrency.Instance.SpendCoins(PlayerCurrency.Instance.Coins.Value, PlayerCurrency.SpendTypes.Furniture);
		PlayerCurrency.Instance.SpendGems(PlayerCurrency.Instance.Gems.Value);
		PlayerCurrency.Instance.AddCoins(coins, PlayerCurrency.CurrencyTypes.Soft, "PassiveRewards");
	}

	/// <summary>The visit comes due; the spawner shows it by itself; Go brings the cat and its alert opens the cat's profile.</summary>
	protected static CustomKittyAttributes VisitAndOpenProfile()
	{
		KittySpawner.Instance.SetSpawnTimeExplicitly(DateTime.Now);
		Assert.True(Until(() => Seen.Contains("panel shown: VisitingPanel")));
		Type("VisitingPanel.OnGo");
		Frames(5);
		Type("AlertPopup.OnSelect");
		Assert.Contains("panel shown: ProfilePanel", Seen);
		return HouseController.Instance.GetVisitingCats().Single();
	}

	/// <summary>The cat as the device saved it.</summary>
	protected static CustomKittyAttributes Saved(string catId) =>
		JsonHelper.FromJson<CustomKittyAttributes>(MKPlayerPrefs.GetString("PlayerKitties_Collection", "")).FirstOrDefault(cat => cat.catId == catId);

	/// <summary>Enters the cat's view from the list of cats in My Stuff, then taps the cat for its menu.</summary>
	protected static void OpenCatMenu(string name)
	{
		Type("MyStuffPanel.OnCollectionSelected");
		Type("CatListCell[" + name + "].OnFind");
		Frames(40);
		Type("tap " + name + "(Clone)");
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CatMenu>());
	}
}
