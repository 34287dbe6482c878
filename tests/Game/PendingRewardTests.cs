/*
 * Checks that rewards queued in the PendingManager survive a saved restart and are then applied by
 * the house's pending-rewards state, one per update. AddHouse builds the same objects before and
 * after the reset, so the second PendingManager holds what the first one saved.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Game
{
	public class PendingRewardTests : GameTest
	{
		[Fact]
		public void PendingRewardsAreKeptOverARestartAndAppliedOneAfterAnother()
		{
			var (currency, treats, pending) = AddHouse();

			// Recorded as the lucky spin and the daily rewards record what they grant.
			var coins = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, 250, "LuckySpin"));
			coins.SetPendingRewardInfo("Coins", 250);
			var cookies = new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, 3, "LuckySpin"), treats.GetTreat("Cookie"));
			cookies.SetPendingRewardInfo("Cookie", 3);
			var gems = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, 5, "DailyReward"));
			gems.SetPendingRewardInfo("Gems", 5);
			foreach (BaseReward reward in new BaseReward[] { coins, cookies, gems })
				pending.AddPendingItem(reward.UniqueIdentifier, reward.RewardIdentifier, reward.RewardAmount, PendingManager.PendingType.LuckySpin, reward.GetReward().type);
			// One of a kind this state does not apply is dropped, and the rest still follow.
			pending.PendingItems.Insert(1, new PendingItem("Keepsake_1", "Keepsake", PendingManager.PendingType.LuckySpin, PlayerReward.Reward.Keepsake, 1));
			// The list is saved with the inserted item, and the prefs are written out before the
			// engine reset, so the rebuilt house finds all four items.
			pending.SavePendingItems();

			// The game closes before they are applied.
			MKPlayerPrefs.Save();
			EngineHost.Reset();
			(currency, treats, pending) = AddHouse();
			Assert.Equal(4, pending.PendingItems.Count);

			HouseController.Instance.StateMachine.ChangeState(new ProcessPendingRewardsState());
			var left = new List<int>();
			// The five-update cap ends the loop even if an item is never removed; the counts 3, 2,
			// 1, 0 show that each update takes exactly one item, the dropped keepsake included.
			while (pending.PendingItems.Count > 0 && left.Count < 5)
			{
				HouseController.Instance.StateMachine.Update();
				left.Add(pending.PendingItems.Count);
			}

			Assert.Equal(new[] { 3, 2, 1, 0 }, left);
			Assert.Equal(250, currency.Coins.Value);
			Assert.Equal(3, treats.GetTreat("Cookie").amount);
			Assert.Equal(5, currency.Gems.Value);
		}

		/// <summary>
		/// The debug menu comes first because managers add their entries to it in Awake; the
		/// HouseController is given this PendingManager.
		/// </summary>
		private static (PlayerCurrency, PlayerTreats, PendingManager) AddHouse()
		{
			AddDebugMenu();
			AddTreatsManager("Cookie");
			var currency = Add<PlayerCurrency>();
			var treats = Add<PlayerTreats>();
			treats.LoadTreats();
			var pending = Add<PendingManager>();
			Add<HouseController>(("pendingManager", pending));
			return (currency, treats, pending);
		}
	}
}
