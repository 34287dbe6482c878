using System;
using System.Linq;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests;

/// <summary>
/// J35: at the start the billing service answers unpaid, so a purchase ends in the failure message, each time, Tipple's
/// offer at level six's too. Paid in the test, each kind of product is granted (a product new to the store on its first
/// purchase), and a restore gives back only what is kept, not the coin packs again.
/// </summary>
public class PurchaseTests : HomeTest
{
	public PurchaseTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void APurchaseAtTheStartIsRefusedWithTheFailureMessage()
	{
		Boot();
		int coins = PlayerCurrency.Instance.Coins.Value;
		Type("ShopCurrencyPanel.Show");
		Type("pileOfCoinsButton");
		Assert.True(Until(() => Seen.Contains("dialogueText: IAP/Common/Term/UnknownError")));
		Assert.Contains("panel shown: LoadingPurchasePanel", Seen);
		Assert.Contains("panel hidden: LoadingPurchasePanel", Seen);
		Assert.Equal(coins, PlayerCurrency.Instance.Coins.Value);
		// Refused again once the message is closed: it shows again.
		Assert.True(Until(() => !Panel<DialoguePanel>().isActiveAndEnabled));
		int from = Seen.Count;
		Type("pileOfCoinsButton");
		Assert.True(Until(() => Seen.Skip(from).Contains("panel shown: DialoguePanel")));
	}

	[Fact]
	public void AtLevelSixTipplesOfferShowsAndItsPurchaseIsRefused()
	{
		Boot();
		while (PlayerLevel.Instance.Level.Value < 6)
		{
			PlayerLevel.Instance.AddXP(PlayerLevel.Instance.PointsForNextLevel - PlayerLevel.Instance.XP.Value, PlayerLevel.XPSources.XPReward);
			Assert.True(Until(() => Panel<LevelUpPanel>().isActiveAndEnabled));
			Type("back");
		}
		Assert.True(Until(() => Panel<SpecialCatPanel>().isActiveAndEnabled && Seen.Contains("kittyName: Tipple")));
		Type("SpecialCatPanel.OnBuy");
		Assert.True(Until(() => Seen.Contains("dialogueText: IAP/Common/Term/UnknownError")));
		Assert.False(PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.TippleIdentifier));
	}

	[Fact]
	public void PaidPurchasesAreGrantedAndARestoreGivesBackOnlyWhatIsKept()
	{
		foreach (string product in new[] { "pileofcoins", "coinsgemsspecialpack3", "cattipple", "chestslot1", "xpdoubler" })
			StandInStore.SetPurchasedForTest(product);
		Boot();
		Observable<int> coins = PlayerCurrency.Instance.Coins, gems = PlayerCurrency.Instance.Gems;
		int coinsBefore = coins.Value, gemsBefore = gems.Value;
		Type("ShopCurrencyPanel.Show");
		Type("pileOfCoinsButton");
		Assert.True(Until(() => coins.Value == coinsBefore + 1000));
		Type("back");

		// The Kola offer's pack: coins, gems and the cat.
		Panel<SpecialCatPanel>().ShowWithKitty(KittyManager.Instance.Kola);
		Type("SpecialCatPanel.OnBuy");
		Assert.True(Until(() => Seen.Contains("panel shown: RoomSelectorPanel")));
		Assert.Equal(coinsBefore + 1000 + 13000, coins.Value);
		Assert.Equal(gemsBefore + 25, gems.Value);
		// Not placed in a room, the cat goes to the collection.
		Type("RoomSelectorPanel.OnCancel");
		Assert.True(PlayerKitties.Instance.ContainsKittyId(KittyManager.Instance.Kola.Attributes.catId));

		// A locked special cat bought from the collection: a product the store has not heard of before.
		Panel<InventoryCatCollectionPanel>().PurchaseKitty(KittyManager.Instance.Tipple.Attributes);
		Assert.True(Until(() => Seen.Count(line => line == "panel shown: RoomSelectorPanel") == 2));
		Type("RoomSelectorPanel.OnCancel");
		Assert.True(PlayerKitties.Instance.ContainsKittyId(KittyManager.Instance.Tipple.Attributes.catId));

		// The first bonus chest slot, as a tap on the map's locked chest asks for it.
		KittyChestsManager.Instance.UnlockChest(3);
		Assert.True(Until(() => KittyChestsManager.Instance.FoundChests[3].foundState == KittyChestsManager.ChestFoundStates.Locate));
		Assert.Equal(1, KittyChestsManager.Instance.LockedChestsCount.Value);

		// The XP doubler was bought on another device: a restore grants it; the coin pack is not granted again.
		int coinsNow = coins.Value;
		Type("SettingsPanel.OnRestorePurchases");
		Assert.True(Until(() => Seen.Contains("dialogueText: IAP/Common/Term/PurchaseRestoreSuccess")));
		Assert.True(MKPlayerPrefs.GetBool("IAP_Non_Consumables_Purchased_xpdoubler"));
		Assert.True(PlayerLevel.Instance.HasXPDoubler);
		Assert.Equal(coinsNow, coins.Value);
		Assert.DoesNotContain("Exception:", Log);
	}
}
