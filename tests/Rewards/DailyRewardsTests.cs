using System;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// J33: a day after the last check, the house's DailyRewardsState shows the daily rewards; collecting grants the day's
/// reward and moves the saved day on. The tutorial's first showing forces the day's furniture into the house.
/// </summary>
public class DailyRewardsTests : HomeTest
{
	public DailyRewardsTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void ADayAfterTheLastCheckTheDaysRewardIsCollectedAndTheDaySaved()
	{
		Boot();
		// The first day's furniture came with the tutorial yesterday; the player comes back to the game.
		DataController.Instance.DailyRewardLastCheckDate.Value = DateTime.Now.AddDays(-1);
		DataController.Instance.DailyRewardCurrentDay.Value = 1;
		Assert.True(ComeBack.ToTheHouse(() => Seen.Contains("panel shown: DailyRewardsPanel")));
		int coins = PlayerCurrency.Instance.Coins.Value;

		Type("DailyRewardsPanel.OnCollect");
		Assert.Equal(coins + 500, PlayerCurrency.Instance.Coins.Value);
		Assert.Equal(2, MKPlayerPrefs.GetInt("DailyRewardCurrentDay"));
		Assert.True(Until(() => Seen.Contains("panel hidden: DailyRewardsPanel") && HouseController.Instance.StateMachine.IsState(typeof(GameState))));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void TheTutorialsShowingForcesTheDaysFurnitureIntoTheHouse()
	{
		Boot();
		Resources.Load<StoryMoment>("StoryMoments/SevenDayRewards").PrepareMoment();
		Frames(3);
		Type("DailyRewardsPanel.OnCollect");
		// The furniture's panel opens with only its place-in-the-house button to tap.
		var found = UnityEngine.Object.FindObjectsOfType<UnlockSpecialPanel>().Single();
		Assert.True(found.Get<KittyButton>("addToHouseButton").Pulsing);
		Assert.False(found.Get<KittyButton>("addItemButton").Interactable);
		Assert.Equal(1, MKPlayerPrefs.GetInt("DailyRewardCurrentDay"));
	}
}
