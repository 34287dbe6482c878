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
/// Mystery Island from the start's Home (J28): a cat sent to an island finds a chest, the chest opens for cards, the
/// cards given to a cat raise its level; the chest slots: art, locate, the locked slot's purchase, the daily reset.
/// </summary>
public class MysteryIslandTests : HomeTest
{
	public MysteryIslandTests(ServerFixture fixture) : base(fixture) { }

	static int Cards() => KittyCardManager.Instance.PlayerCardsCounterTemp.Sum(c => c.count);

	[Fact]
	public void AnIslandChestGivesCardsThatGoToACat()
	{
		Boot();
		CustomKittyAttributes jude = PlayerKitties.Instance.Jude;
		PlayerLevel.Instance.Level.Value = 5;
		Type("HUDPanel.ShowMapPanel");
		// Before level 6 no chest slot is on screen, the HUD's overlay's nor the map's.
		Type("ChestCell[0].OnSelect");
		Assert.Contains("no ChestCell on screen", Seen);
		Type("MapPanel.OnMysteryIsland");
		ExplorationTests.ChooseJudeFor("Shell Shore");
		Type("LuresPanel.OnExplore");
		ExplorationTests.Return(jude);
		Type("ExplorationPanel.OnDone");
		Assert.Contains("panel shown: CardRevealPanel", Seen);
		Assert.Equal(KittyChestsManager.ChestFoundStates.Found, KittyChestsManager.Instance.FoundChests[0].foundState);
		Assert.Contains("\"foundState\":1", MKPlayerPrefs.GetString("KittyChestsManager_FoundChests", ""));
		Assert.InRange(Cards(), 6, 20);
		// A first tap opens the chest, a second closes the panel once the cards are shown.
		Type("CardRevealPanel.OnReveal");
		Assert.True(Until(() => !Panel<CardRevealPanel>().Get<bool>("revealing")));
		Type("CardRevealPanel.OnReveal");
		Assert.True(Until(() => Seen.Contains("panel hidden: CardRevealPanel")));

		// The cards in the inventory; one of them given to Jude, whose traits each card matches.
		Type("HUDPanel.ShowInventoryPanel");
		Type("InventoryCardCell[0].OnCellSelected");
		Type("InventoryCatCollectionCell[0].OnCellSelected");
		var collection = Panel<InventoryCatCollectionPanel>();
		KittyCard card = collection.SelectedKittyCard.Value;
		int owned = KittyCardManager.Instance.GetOwnedCardCount(card), before = Cards();
		Type("InventoryCatCollectionPanel.OnAssign");
		Assert.True(Until(() => KittyCardManager.Instance.GetOwnedCardCount(card) == owned - 1));
		Assert.Equal(1, jude.levelXP);
		Assert.Equal(before - 1, Cards());
		Assert.Contains("\"levelXP\":1", MKPlayerPrefs.GetString("PlayerKitties_Collection", ""));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void TheChestSlotsShowWhatWasFoundLocateALockedSlotIsNotBoughtAndTheDayResetsThem()
	{
		Boot();
		// The map shows the chest slots from level 6.
		PlayerLevel.Instance.Level.Value = 6;
		Type("HUDPanel.ShowMapPanel");
		List<ChestCell> slots = Panel<MapPanel>().Get<ChestRewardsPopup>("chestRewardsPopup").Get<List<ChestCell>>("cells");
		// A medium chest found after the slot showed a small one: the slot shows the medium chest opened.
		KittyChestsManager.Instance.UpdateChest(new KittyChestsManager.KittyChestItem { chestType = KittyChestsManager.KittyChestType.Medium,
			foundState = KittyChestsManager.ChestFoundStates.Found });
		Panel<MapPanel>().UpdateChestCells();
		Assert.Same(Resources.Load<Sprite>("KittyChests/Chest_Medium_Box"), slots[0].Get<ManagedImage>("openedChestType").sprite);
		Assert.Same(Resources.Load<Sprite>("KittyChests/Chest_Medium"), slots[0].Get<ManagedImage>("chestType").sprite);

		// A slot still to find shows the islands; a locked slot asks the store, which refuses, so it stays locked.
		slots[1].OnSelect();
		Assert.True(Panel<MapPanel>().IslandMap.gameObject.activeSelf);
		slots[3].OnSelect();
		Assert.True(Until(() => Seen.Contains("dialogueText: IAP/Common/Term/UnknownError")));
		Assert.Equal(KittyChestsManager.ChestFoundStates.Locked, KittyChestsManager.Instance.FoundChests[3].foundState);
		Assert.True(LocationManager.Instance.IsLocationLocked(LocationManager.Instance.GetLocationWithName("Treasure Trail")));
		Panel<DialoguePanel>().CloseDialogue();
		Type("MapPanel.CloseMap");

		// A day on, the house's GameState sets every slot back to be found.
		KittyChestsManager.Instance.GatherDate.Value = DateTime.Now;
		Assert.True(Until(() => KittyChestsManager.Instance.FoundChests[0].foundState == KittyChestsManager.ChestFoundStates.Locate));
		Assert.Equal(0, KittyChestsManager.Instance.FoundIndex.Value);
		Assert.True(KittyChestsManager.Instance.GatherDate.Value > DateTime.Now.AddHours(23));

		// Once Mystery Island is introduced the HUD's chest group shows; a tap on it opens the chest overlay in its place.
		MKPlayerPrefs.SetBool("Completed_Moment_Groups_MysteryIsland", true);
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<ChestHudGroup>() != null));
		Type("ChestHudGroup.OnSelect");
		Assert.True(Panel<HUDPanel>().ChestHud.gameObject.activeInHierarchy && UnityEngine.Object.FindObjectOfType<ChestHudGroup>() == null);
	}

	[Fact]
	public void TheInspectedCardIsShownAndCardsEnoughForALevelLevelTheCatUp()
	{
		Boot();
		CustomKittyAttributes jude = PlayerKitties.Instance.Jude;
		KittyCard relaxation = KittyCardManager.Instance.GetCard("C01"), lively = KittyCardManager.Instance.GetCard("C02");
		KittyCardManager.Instance.AddCards(Enumerable.Repeat(relaxation, 15).Append(lively).ToList());
		// From a card of the inventory to the cats it fits, then the owned cards to pick another.
		Type("HUDPanel.ShowInventoryPanel");
		Type("InventoryCardCell[Lively].OnCellSelected");
		Type("HUDPanel.ShowCardsPanel");
		var cards = Panel<KittyCardsPanel>();
		cards.Get<List<KittyCardCell>>("cells")[1].OnInspect();
		Assert.Equal("C02", cards.Get<KittyCardCell>("cardPanel").Get<KittyCard>("kittyCard").identifier);

		// Fifteen cards are a Hero cat's first level.
		Type("KittyCardCell[Relaxation].OnSelect");
		Type("InventoryCatCollectionCell[0].OnCellSelected");
		Type("InventoryCatCollectionPanel.OnAssignAll");
		Assert.True(Until(() => Seen.Contains("panel shown: CatLevelUpPanel")));
		Assert.Equal(2, jude.level);
		Assert.Equal(0, KittyCardManager.Instance.GetOwnedCardCount(relaxation));
		Assert.Contains("\"level\":2", MKPlayerPrefs.GetString("PlayerKitties_Collection", ""));
	}
}
