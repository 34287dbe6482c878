/*
 * Checks that LuckySpinManager builds its rewards from the wheel segments given to it and formats
 * their amounts. It also checks that the spin count survives a restart and is reset only once more
 * than a day has passed since the stored spin date.
 */
using System;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using Xunit;
using static LuckySpinManager;

namespace Game
{
	public class LuckySpinTests : GameTest
	{
		[Fact]
		public void TheWheelIsFilledFromItsSegmentsAndSpinsAreCountedUntilADayAfterTheFirst()
		{
			var wheel = new List<LuckySpinReward>
			{
				new LuckySpinReward { type = LuckySpinRewardType.Coins, amount = 2500 },
				new LuckySpinReward { type = LuckySpinRewardType.Gems, amount = 5 },
				new LuckySpinReward { type = LuckySpinRewardType.Treats, identifier = "Cookie", amount = 3 },
				new LuckySpinReward { type = LuckySpinRewardType.Cat, amount = 1 },
			};
			var spin = Add<LuckySpinManager>(("wheelSegments", wheel));

			spin.GenerateRewardTypes();
			Assert.Equal(4, spin.Rewards.Count);
			// Four segments share 360 degrees, so each gets 90.
			Assert.Equal(90f, spin.AnglePerItem);
			Assert.Equal("Cookie", spin.GetReward(2).Value.identifier);
			// Index 4 is past the last of the four segments and gives null.
			Assert.Null(spin.GetReward(4));
			Assert.Equal((2500).ToString("n0"), spin.GetItemAmount(spin.Rewards[0]));
			// The cat reward shows no amount text.
			Assert.Equal(string.Empty, spin.GetItemAmount(spin.Rewards[3]));

			// Two spins as LuckySpinPanel takes them: the first stamps the date.
			spin.LastSpinDate.Value = DateTime.Now.AddHours(-23);
			spin.SpinCount.Value += 1;
			spin.SpinCount.Value += 1;
			spin.CheckForFreeSpin();
			Assert.Equal(2, spin.SpinCount.Value);

			// The count is kept over a restart.
			MKPlayerPrefs.Save();
			EngineHost.Reset();
			spin = Add<LuckySpinManager>(("wheelSegments", wheel));
			Assert.Equal(2, spin.SpinCount.Value);

			// At 25 hours back, past a full day, the check resets the count; at 23 hours it was
			// kept.
			spin.LastSpinDate.Value = DateTime.Now.AddHours(-25);
			spin.CheckForFreeSpin();
			Assert.Equal(0, spin.SpinCount.Value);
		}
	}
}
