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
/// J34: the lucky spin from the drawer: a spin, the wheel stopping on a segment, its reward collected; the spins of the day
/// counted; the wheel ready again once a cat it gave is taken. Once its tutorial is done, the house offers the wheel a day after the last offer, after the panel delay.
/// </summary>
public class LuckySpinWheelTests : HomeTest
{
	public LuckySpinWheelTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void ASpinStopsOnASegmentWhoseRewardIsCollectedAndTheSpinIsCounted()
	{
		Boot();
		// A wheel of one segment, so the wheel stops on it.
		LuckySpinManager.Instance.Set("wheelSegments", new List<LuckySpinManager.LuckySpinReward> { new() { type = LuckySpinManager.LuckySpinRewardType.Coins, amount = 250 } });
		int coins = PlayerCurrency.Instance.Coins.Value;
		Type("SlidingDrawer.OnLuckySpin");
		Type("LuckySpinPanel.OnSpin");
		Assert.True(Until(() => Seen.Contains("rewardAmount: 250")));
		Type("LuckySpinPanel.OnCollectRewards");
		Assert.Equal(coins + 250, PlayerCurrency.Instance.Coins.Value);
		Assert.Equal(1, MKPlayerPrefs.GetInt("LuckySpinManager_SpinCount"));
		Assert.True(DateTime.Now - LuckySpinManager.Instance.LastSpinDate.Value < TimeSpan.FromMinutes(1));

		// The day's second spin costs gems the player lacks: the gem shop opens instead.
		Assert.True(Until(() => Panel<LuckySpinPanel>().Get<KittyButton>("spinButton").Interactable));
		PlayerCurrency.Instance.SpendGems(PlayerCurrency.Instance.Gems.Value);
		Type("LuckySpinPanel.OnSpin");
		Assert.Contains("panel shown: ShopCurrencyPanel", Seen);
		Assert.Equal(1, MKPlayerPrefs.GetInt("LuckySpinManager_SpinCount"));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void AfterACatWonOnTheWheelIsTakenTheWheelIsReadyAgain()
	{
		Boot();
		LuckySpinManager.Instance.Set("wheelSegments", new List<LuckySpinManager.LuckySpinReward> { new() { type = LuckySpinManager.LuckySpinRewardType.Cat, amount = 1 } });
		int cats = PlayerKitties.Instance.CatCollection.Count();
		Type("SlidingDrawer.OnLuckySpin");
		Type("LuckySpinPanel.OnSpin");
		var wheel = Panel<LuckySpinPanel>();
		Assert.True(Until(() => wheel.Get<BaseReward>("baseCollectedReward") != null));
		Type("LuckySpinPanel.OnCollectRewards");
		// The cat's panel covers the wheel until the cat is taken.
		Assert.True(Until(() => Seen.Contains("panel shown: UnlockSpecialPanel")));
		Assert.False(wheel.gameObject.activeSelf);
		Type("UnlockSpecialPanel.OnAddToCollection");
		Assert.Equal(cats + 1, PlayerKitties.Instance.CatCollection.Count());
		Assert.True(Until(() => wheel.Get<object>("spinState").ToString() == "Ready" && wheel.Get<KittyButton>("closeButton").Interactable));
	}

	[Fact]
	public void TheHouseOffersTheWheelOnlyAfterThePanelDelayInGameState()
	{
		Boot();
		MKPlayerPrefs.SetBool("Completed_Moments_LuckySpin", true);
		Assert.True(ComeBack.ToTheHouse(() => Seen.Count(line => line == "house state: GameState") == 2));
		Frames(60);
		Assert.DoesNotContain("panel shown: LuckySpinPanel", Seen);
		Assert.True(Until(() => Seen.Contains("panel shown: LuckySpinPanel")));
		Assert.True(DateTime.Now - DataController.Instance.LuckySpinLastCheckDate.Value < TimeSpan.FromMinutes(1));
	}
}
