using System;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// The rules and error paths the cat jobs rest on: hurried visits, failed placing, the album's counts and order, names,
/// a treat for each cat of a room.
/// </summary>
public class CatRulesTests : CatTest
{
	public CatRulesTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void AVisitHurriedWithGemsShowsAtOnceAndTheTimerWaitsWhileItIsOpen()
	{
		BootWithCoins(0);
		PlayerCurrency.Instance.AddGems(40, PlayerCurrency.CurrencyTypes.Premium, "Purchase");
		int cost = KittySpawner.Instance.CurrentSkipCost;
		Assert.InRange(cost, 1, 10);
		Type("SlidingDrawer.OnHurry");
		Assert.Contains("panel shown: VisitingPanel", Seen);
		Assert.Equal(40 - cost, MKPlayerPrefs.GetInt("PlayerCurrency_Gems", 0));
		TimeSpan frozen = KittySpawner.Instance.SpawnTimeSpan();
		Frames(40);
		Assert.Equal(frozen, KittySpawner.Instance.SpawnTimeSpan());
		Type("back");
		Assert.Contains("panel hidden: VisitingPanel", Seen);
		Type("WatchAdPanel.OnHurry");
		Assert.Equal(10 - cost, MKPlayerPrefs.GetInt("PlayerCurrency_Gems", 0));
		Assert.Equal(2, Seen.Count(line => line == "panel shown: VisitingPanel"));
	}

	[Fact]
	public void PlacingAVisitorThePlayerCannotAffordSpendsAndRefundsNothing()
	{
		BootWithCoins(5);
		CustomKittyAttributes cat = VisitAndOpenProfile();
		Type("ProfilePanel.OnAddToHome");
		Frames(20);
		Type("tap R01");
		Assert.Contains("cant afford.", Log);
		Assert.DoesNotContain("panel shown: MessagePanel", Seen);
		Assert.Equal(5, MKPlayerPrefs.GetInt("PlayerCurrency_Coins", 0));
		Assert.False(Saved(cat.catId).owned);
	}

	[Fact]
	public void TheAlbumCountsFoundCatsByIdAndListsLimitedEditionCatsNewestFirst()
	{
		Boot();
		Type("MyStuffPanel.OnAlbumSelected");
		// The album's tabs: their presses reach the panel's handler with the tab pressed.
		void Tab(KittyController.Rarity rarity)
		{
			Panel<CollectionPanel>().TabButtonSelected(UnityEngine.Object.FindObjectsOfType<CollectionTabButton>().First(tab => tab.Rarity == rarity));
			Frames(3);
		}
		Tab(KittyController.Rarity.Rare);
		Assert.Equal("findableCount: 1", Seen.Last(line => line.StartsWith("findableCount")));
		// Tipple, found on an exploration, joins the collection as a copy of the catalogue's cat.
		PlayerKitties.Instance.AddKittyToCollection(KittyManager.Instance.Tipple);
		Tab(KittyController.Rarity.Rare);
		Assert.Equal("findableCount: 0", Seen.Last(line => line.StartsWith("findableCount")));

		// The daily rewards' seventh days give Marmalade in the first week and Kola, newer, in the second.
		DailyReward[] Week(string cat) => Enumerable.Range(0, 7).Select(day => new DailyReward(PlayerReward.Reward.Coins, day == 6 ? cat : "", 10)).ToArray();
		PlayerDataManager.Instance.DailyRewards = new PlayerDataDailyRewards { TotalDays = 42, weekOneRewards = Week("LE001"), weekTwoRewards = Week("LE005"),
			weekThreeRewards = Week(""), weekFourRewards = Week(""), weekFiveRewards = Week(""), weekSixRewards = Week("") };
		Tab(KittyController.Rarity.LimitedEdition);
		// The events' cats, given by no daily reward, come after them.
		Assert.Equal(new[] { "Kola", "Marmalade" }, UnityEngine.Object.FindObjectsOfType<CollectionCell>().OrderBy(cell => cell.Index).Select(cell => cell.Attributes.Name).Take(2));
	}

	[Fact]
	public void ANewNameIsCutToTheLimitAndAProfaneOneIsReplaced()
	{
		Boot();
		OpenCatMenu("Jude");
		Type("CatMenu.OnInfoSelected");
		Type("ProfilePanel.OnInfoSelected");
		Type("type input Whiskerina Fluffington The Third");
		Type("NamePanel.OnValueChanged");
		Type("NamePanel.OnConfirm");
		Assert.Equal("Whiskerina Fluffington T", Saved(PlayerKitties.Instance.JudeIdentifier).Name);
		Type("ProfilePanel.OnInfoSelected");
		Type("type input Darn Cat");
		Type("NamePanel.OnConfirm");
		string generated = Panel<NamePanel>().Get<TMPro.TMP_InputField>("input").text;
		Assert.True(generated.Length > 0 && generated.Length <= PlayerDataManager.Instance.NameManager.CharacterLimit && ProfanityFilter.Check(generated), generated);
		Assert.Equal("Whiskerina Fluffington T", Saved(PlayerKitties.Instance.JudeIdentifier).Name);
	}

	[Fact]
	public void ATreatForEveryCatOfARoomIsGivenWhenThereAreJustEnough()
	{
		Boot();
		// One cookie for the living room's one cat without a treat (the tutorial gave Boots one).
		PlayerTreats.Instance.GetTreat("Cookie").amount = 1;
		Assert.Equal(1, UnityEngine.Object.FindObjectOfType<RoomInfoPanel>().CheckForBuffs());
		Type("RoomInfoPanel.EnterRoom");
		Assert.True(Until(() => Panel<InventoryPanel>().isActiveAndEnabled));
		Type("InventoryTreatsCell[Cookie].OnCellSelected");
		Assert.DoesNotContain("panel shown: ShopTreatsPanel", Seen);
		Assert.Equal(0, PlayerTreats.Instance.GetTreat("Cookie").amount);
		Assert.Equal("Cookie", Saved(PlayerKitties.Instance.JudeIdentifier).treatId);
	}
}
