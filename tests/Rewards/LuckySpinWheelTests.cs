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
/// J34: the lucky spin from the drawer: a spin, the wheel stopping on a segment, its reward collected; the spins of the
/// day counted; the wheel ready again once the furniture it gave is kept. Once its tutorial is done, the house offers
/// the wheel a day after the last offer, after the panel delay.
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
	public void AfterFurnitureWonOnTheWheelIsKeptTheWheelIsReadyAgain()
	{
		Boot();
		LuckySpinManager.Instance.Set("wheelSegments", new List<LuckySpinManager.LuckySpinReward> { new() { type = LuckySpinManager.LuckySpinRewardType.Furniture, amount = 1 } });
		int owned = ItemManager.Instance.ShopItems.Sum(item => ItemManager.Instance.GetItemOwnedCount(item));
		Type("SlidingDrawer.OnLuckySpin");
		Type("LuckySpinPanel.OnSpin");
		var wheel = Panel<LuckySpinPanel>();
		Assert.True(Until(() => wheel.Get<BaseReward>("baseCollectedReward") != null));
		Type("LuckySpinPanel.OnCollectRewards");
		// The furniture's panel covers the wheel until the furniture is kept; the wheel then offers furniture again, though the
		// player owns every piece of their level.
		Assert.True(Until(() => Seen.Contains("panel shown: UnlockSpecialPanel")));
		Assert.False(wheel.gameObject.activeSelf);
		Type("UnlockSpecialPanel.OnAddShopItem");
		Assert.Equal(owned + 1, ItemManager.Instance.ShopItems.Sum(item => ItemManager.Instance.GetItemOwnedCount(item)));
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
