using System;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// J36: at the start no ad is available, so every ad ends in the code's "no ad" path and grants nothing. With an ad made
/// available in the test, each watch grants its reward and stamps its cooldown date.
/// </summary>
public class RewardedAdTests : HomeTest
{
	public RewardedAdTests(ServerFixture fixture) : base(fixture) { }

	static bool JustNow(DateTime date) => DateTime.Now - date < TimeSpan.FromMinutes(1);

	[Fact]
	public void AtTheStartNoAdIsAvailableAndNothingIsGranted()
	{
		Boot();
		int coins = PlayerCurrency.Instance.Coins.Value, gems = PlayerCurrency.Instance.Gems.Value;
		Type("WatchVideoCamera.OnPlay");
		Type("SlidingDrawer.OnWatch");
		Assert.Contains("[WatchVideoCamera] OnPlay() failed", Log);
		Assert.Contains("Ad failed: No ad available", Log);
		Assert.Equal((coins, gems), (PlayerCurrency.Instance.Coins.Value, PlayerCurrency.Instance.Gems.Value));
		Assert.DoesNotContain("panel shown: VisitingPanel", Seen);
		Assert.False(JustNow(DataController.Instance.lastWatchSlidingDrawerAdDate.Value));
	}

	[Fact]
	public void EachWatchedAdGrantsItsRewardAndStartsItsCooldown()
	{
		MKAdManager.SetAdAvailableForTest(true);
		Boot();
		// Free coins or gems from the drawer, whichever its bubble offers.
		int currency = PlayerCurrency.Instance.Coins.Value + PlayerCurrency.Instance.Gems.Value;
		Type("WatchVideoCamera.OnPlay");
		Assert.Contains(PlayerCurrency.Instance.Coins.Value + PlayerCurrency.Instance.Gems.Value - currency, new[] { 250, 5 });
		Assert.True(JustNow(DataController.Instance.lastWatchSlidingDrawerAdDate.Value));

		// Free treats from the treats panel.
		Type("HUDPanel.ShowTreatsPanel");
		int treats = PlayerTreats.Instance.Get<System.Collections.Generic.List<Treat>>("treatsCollection").Sum(t => t.amount);
		Panel<InventoryPanel>().WatchAdButton.OnPlay();
		Assert.Equal(treats + 3, PlayerTreats.Instance.Get<System.Collections.Generic.List<Treat>>("treatsCollection").Sum(t => t.amount));
		Assert.True(JustNow(DataController.Instance.lastWatchTreatsPanelAdDate.Value));
		Type("back");

		// Thirty minutes off a cat's exploration, from its icon on the map (the start's map has no locations yet: an icon
		// as the map's zoomed view makes one per exploring cat).
		var jude = PlayerKitties.Instance.Jude;
		ExplorationManager.Instance.AddExploringCat(jude, LocationManager.Instance.Locations[0]);
		jude.explorationReturn = (JsonDateTime)DateTime.Now.AddMinutes(45);
		var icon = UnityEngine.Object.Instantiate(Wiring.Prefab(typeof(MapKittyIcon)), Panel<MapPanel>().transform).GetComponent<MapKittyIcon>();
		icon.SetIcon(jude);
		icon.OnWatch();
		Assert.InRange(((DateTime)jude.explorationReturn - DateTime.Now).TotalMinutes, 14, 15);
		Assert.True(JustNow(DataController.Instance.lastWatchAdMapDate.Value));

		// The next visit now, and the one after it a new wait away, not what was left of the old one.
		KittySpawner.Instance.SetSpawnTimeExplicitly(DateTime.Now.AddSeconds(5));
		Type("SlidingDrawer.OnWatch");
		Assert.Contains("panel shown: VisitingPanel", Seen);
		Assert.True(JustNow(DataController.Instance.lastWatchAdHudDate.Value));
		Type("VisitingPanel.Hide");
		Assert.InRange(KittySpawner.Instance.SpawnTimeSpan().TotalSeconds, 30, 61);

		// A free second spin of the day on the wheel.
		LuckySpinManager.Instance.SpinCount.Value = 1;
		LuckySpinManager.Instance.LastSpinDate.Value = DateTime.Now;
		Type("SlidingDrawer.OnLuckySpin");
		Panel<LuckySpinPanel>().Get<WatchVideoCamera>("watchVideoCamera").OnPlay();
		int gems = PlayerCurrency.Instance.Gems.Value;
		Type("LuckySpinPanel.OnSpin");
		Assert.Equal(gems, PlayerCurrency.Instance.Gems.Value);
		Assert.Equal(2, LuckySpinManager.Instance.SpinCount.Value);
		Assert.DoesNotContain("Exception:", Log);
	}
}
