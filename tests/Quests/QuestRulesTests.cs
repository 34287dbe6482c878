using System.Linq;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// The rules the quest, story chain and level jobs rest on: an emptied quest slot waits in the quest bar without
/// closing the open details; a quest to reach the next level waits for it; a giveaway of several pieces takes them all;
/// a quest keeps its conditions through a reload and a photo quest counts only photos that meet them; a story chain
/// pays only for a completed final link, and its overview opens with its slot empty.
/// </summary>
public class QuestRulesTests : HomeTest
{
	public QuestRulesTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void AnEmptiedSlotWaitsInTheQuestBarAndTheOtherQuestsDetailsStayOpen()
	{
		QuestJobsTests.BootWithQuest("CurrencyRequest", 1);
		QuestJobsTests.Details(0);
		Type("QuestDetailsPopup.OnSkip");
		Type("MessagePanel.OnConfirm");
		bool listed = false;
		foreach (var quest in KittyQuestManager.Instance.Quests)
			listed |= quest.Key == 0 && quest.Value == null;
		Assert.True(listed);

		QuestDetailsPopup details = QuestJobsTests.Details(1);
		Assert.NotNull(details);
		Frames(60);
		Assert.True(details != null && details.gameObject.activeInHierarchy);
		Assert.Equal(2, Panel<QuestPopupPanel>().QuestPopupCells.Count);
	}

	[Fact]
	public void AQuestToReachTheNextLevelIsCompleteOnlyOnceThePlayerReachesIt()
	{
		KittyQuest quest = QuestJobsTests.BootWithQuest("LevelUp", 0);
		Assert.False(quest.IsComplete);
		PlayerLevel.Instance.AddXP(PlayerLevel.Instance.PointsForNextLevel, PlayerLevel.XPSources.QuestReward, true);
		Assert.True(Until(() => PanelManager.Instance.IsPanelActive<LevelUpPanel>()));
		Type("back");
		Assert.True(quest.IsComplete);
	}

	[Fact]
	public void AGiveawayOfTwoPiecesAsksForTwoAndTakesBoth()
	{
		KittyQuest quest = QuestJobsTests.BootWithQuest("FurnitureGiveaway", 0);
		ShopItem piece = ItemManager.Instance.ShopItems.First(item => item.ItemId == quest.GetConditionalStrings()[0]);
		ItemManager.Instance.SetItemOwned(piece);
		QuestJobsTests.Details(0);
		Type("QuestDetailsPopup.OnActionButton");
		Assert.Contains("title: Panels/Common/Term/OhNo!", Seen);
		Type("MessagePanel.OnConfirm");
		Assert.False(quest.IsComplete);

		ItemManager.Instance.SetItemOwned(piece);
		QuestJobsTests.Details(0);
		Type("QuestDetailsPopup.OnActionButton");
		Type("MessagePanel.OnConfirm");
		Assert.True(quest.IsComplete);
		Assert.Equal(0, ItemManager.Instance.GetItemOwnedCount(piece));
	}

	[Fact]
	public void APhotoQuestKeepsItsPersonalityThroughAReloadAndCountsOnlyPhotosOfThatTrait()
	{
		KittyQuest quest = QuestJobsTests.BootWithQuest("Photo", 0);
		var saved = (PhotoQuestFactory.PhotoQuest)new JsonQuestStorage("KittyQuestManager_Quests").LoadQuests()[0];
		Assert.Equal("Smart", saved.PersonalityTrait);

		Type("tap R01");
		Type("HUDPanel.ShowPhotoPanel");
		Type("TakePhotoPanel.OnTakePhoto");
		Assert.Equal(0f, quest.Progress);
		foreach (KittyController kitty in HouseController.Instance.CurrentRoom.RoomKitties.KittiesInRoom)
			kitty.Attributes.personalities = "Smart";
		Type("back");
		Type("HUDPanel.ShowPhotoPanel");
		Type("TakePhotoPanel.OnTakePhoto");
		Assert.Equal(1f, quest.Progress);
	}

	[Fact]
	public void AStoryChainsFinalLinkEndedWithoutCompletionPaysNothingAndItsOverviewOpensWithTheSlotEmpty()
	{
		QuestJobsTests.BootWithQuest("CurrencyRequest", 1);
		PlayerLevel.Instance.AddXP(PlayerLevel.Instance.PointsForNextLevel, PlayerLevel.XPSources.QuestReward, true);
		Assert.True(Until(() => PanelManager.Instance.IsPanelActive<LevelUpPanel>()));
		Type("back");
		Assert.True(StoryChainController.Instance.TryStartNextStoryChain());
		int coins = PlayerCurrency.Instance.Coins.Value;
		// The next link's start cancels the first link's quest, the last link's start included.
		Assert.True(Until(() => StoryChainController.Instance.TryStartNextStoryChain()));
		Assert.True(StoryChainController.Instance.StoryChainActive && StoryChainController.Instance.IsLastLinkActive);
		KittyQuestManager.Instance.CancelWithoutSkipping(1);
		Assert.True(StoryChainController.Instance.StoryChainActive);
		Assert.DoesNotContain("completedStories\":[\"MayorsTour", MKPlayerPrefs.GetString("StoryChainController_Progress"));
		Assert.False(ScrapbookInventory.Instance.ContainsItem("SB001"));
		Assert.Equal(coins, PlayerCurrency.Instance.Coins.Value);

		Type("StoryOverviewPanel.Show");
		Assert.Contains("actionText: Panels/Common/Term/Go", Seen);
	}
}
