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
/// The seasonal event from the start's Home (J37): introduced once the feature introductions are done, the event cat's
/// offer refused by the store, candy found exploring and spent on the event's cat, furniture and hat, each purchase a
/// step of the gift-box bar whose first tier gives its rewards, and at the end the candy paid out as coins; a cat reward
/// naming no cat gives a generated one; a failed date lookup waits by the server's clock.
/// </summary>
public class SpecialEventTests : HomeTest
{
	public SpecialEventTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// A house whose feature introductions are done (and today's lucky spin seen): the event's splash, Jude's dialogue,
	/// then the event cat's offer.
	/// </summary>
	static void Introduced()
	{
		Boot();
		foreach (string done in new[] { "Completed_Moment_Groups_MysteryIsland", "Completed_Moments_LuckySpin", "Completed_Moment_Groups_IntroduceHats" })
			MKPlayerPrefs.SetBool(done, true);
		DataController.Instance.LuckySpinLastCheckDate.Value = DateTime.Now;
		Assert.True(Until(() => Panel<SplashPanel>().isActiveAndEnabled));
		Type("SplashPanel.OnClose");
		Assert.True(Until(() => Panel<DialoguePanel>().isActiveAndEnabled));
		Type("Continue");
		Assert.True(Until(() => Panel<EventCatPanel>().isActiveAndEnabled));
	}

	/// <summary>The candy store's cell i bought with its main button, and the unlock panel that shows the item dismissed.</summary>
	static void Buy(int cell, string dismiss)
	{
		Type("HUDPanel.ShowCandyStorePanel");
		Type($"CandyStoreItemCell[{cell}].OnCellSelected");
		Assert.True(Panel<CandyStorePanel>().MainButton.Interactable);
		Type("CandyStorePanel.MainButtonPressed");
		Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<UnlockSpecialPanel>().Any(p => p.isActiveAndEnabled)));
		Type("UnlockSpecialPanel." + dismiss);
	}

	[Fact]
	public void TheEventsCandyBuysItsItemsStepByStepAndTurnsIntoCoinsAtTheEnd()
	{
		Introduced();
		SpecialEvent christmas = SpecialEventManager.CurrentSpecialEvent;
		Assert.True(christmas.IsStarted());
		Assert.Equal(50, CandyManager.Instance.CandyAmount.Value);
		Type("EventCatPanel.OnBuy");
		Assert.True(Until(() => Seen.Contains("dialogueText: IAP/Common/Term/UnknownError")));
		Type("Continue");
		Type("back");
		Assert.False(PlayerKitties.Instance.ContainsKittyId(christmas.SpecialOfferPackageCat.Attributes.catId));

		int candy = 50 + KittyAdventuresTests.Explore<CandyReward>();
		Assert.Equal(candy, CandyManager.Instance.CandyAmount.Value);

		// The cat, the furniture and the hat (25, 15 and 10 candy) fill the bar's first tier of three steps.
		Buy(1, "OnAddToCollection");
		Buy(2, "OnAddShopItem");
		Buy(3, "OnAddShopItem");
		Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<GiftBoxRewardsPanel>().Any(p => p.isActiveAndEnabled)));
		int coins = PlayerCurrency.Instance.Coins.Value;
		Type("GiftBoxRewardsPanel.OnDone");
		Assert.Equal(candy - 50 + 10, CandyManager.Instance.CandyAmount.Value);
		Assert.Equal(coins + 100, PlayerCurrency.Instance.Coins.Value);
		Assert.Contains("\"gift\":1,\"progress\":0", MKPlayerPrefs.GetString("GiftBoxProgressBar_Progress", ""));
		Assert.True(PlayerKitties.Instance.ContainsKittyId("LE0102") && ItemManager.Instance.GetItemOwned("X0001"));

		// The event's end on the server's clock: the end panel reveals what was collected, then pays the candy out.
		candy = CandyManager.Instance.CandyAmount.Value;
		coins = PlayerCurrency.Instance.Coins.Value;
		Server.ClockSkewMs = (long)(christmas.EndDate - DateTime.UtcNow).TotalMilliseconds + 86400000;
		Assert.True(Until(() => Panel<EventEndedPanel>().isActiveAndEnabled, 20f));
		// A cell for each of the four prizes, each with its (blank) art.
		Assert.Equal(4, Panel<EventEndedPanel>().Get<List<EventEndedItemsCell>>("specialEventRewardCells").Count);
		Type("EventEndedPanel.OnGo");
		Assert.True(Until(() => Panel<EventEndedPanel>().Get<bool>("finishedReveal")));
		Frames(60);
		Assert.Equal(coins, PlayerCurrency.Instance.Coins.Value);
		Type("EventEndedPanel.OnGo");
		Assert.True(Until(() => !Panel<EventEndedPanel>().isActiveAndEnabled));
		Assert.Equal(coins + candy * 10, PlayerCurrency.Instance.Coins.Value);
		Assert.True(christmas.IsComplete());
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void ACatRewardNamingNoCatGivesAGeneratedOneAndAFailedDateLookupWaitsByTheServersClock()
	{
		Boot();
		int cats = PlayerKitties.Instance.CatCollection.Count();
		var reward = ScriptableObject.CreateInstance<SpecialEventReward>().Set("reward", new PlayerReward(PlayerReward.Reward.Cat, 1));
		reward.ApplyReward();
		Frames(3);
		UnlockSpecialPanel offered = ExplorationManager.Instance.CatUnlockSpecialPanel;
		Assert.True(offered != null && offered.isActiveAndEnabled);
		Type("UnlockSpecialPanel.OnAddToCollection");
		Assert.Equal(cats + 1, PlayerKitties.Instance.CatCollection.Count());

		// The server's clock an hour ahead of the device's: the lookup that fails is not tried again for ten seconds.
		Server.ClockSkewMs = 3600000;
		Assert.True(Until(() => Math.Abs((TorvaRa.Networking.MinoLioTime.GetServerUTCNow() - DateTime.UtcNow).TotalMinutes - 60) < 1));
		SpecialEvent christmas = SpecialEventManager.CurrentSpecialEvent;
		Assert.Null(SpecialEventManager.GetSpecialEventStartDateTimeFromServer(christmas));
		Assert.Null(SpecialEventManager.GetSpecialEventStartDateTimeFromServer(christmas));
		Assert.Equal(1, SpecialEventManager.Instance.Get<int>("failedServerCheckSpecialEventDatesAttempts"));
		Assert.DoesNotContain("Exception:", Log);
	}
}
