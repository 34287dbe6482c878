using System;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// Quests, story chains and level up from the start's Home (J29-J31): a quest of the quest bar is acted on, claimed
/// for its reward or skipped for gems, and its slot waits for the next; a story chain runs its links to its reward; XP
/// levels the player up with the level's rewards and unlocks, and the next level's unlocks show.
/// </summary>
public class QuestJobsTests : CatTest
{
	public QuestJobsTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// Boots with normal quests on, as the tutorial's first quest turns them on (done already or not), and this
	/// factory's quest in its slot, as a story moment starts one; both slots hold a quest.
	/// </summary>
	internal static KittyQuest BootWithQuest(string factory, long slot)
	{
		Boot();
		// The tutorial's first quest, done, claimed from the quest bar as the player claims it, and its slot's wait over.
		foreach (var ftu in KittyQuestManager.Instance.Quests)
		{
			if (ftu.Value is FtuTriggerQuestFactory.FtuTriggerQuest)
			{
				Details(ftu.Key);
				Type("QuestDetailsPopup.OnActionButton");
				Assert.True(Until(() => KittyQuestManager.Instance.Quests.GetQuest(ftu.Key) == null));
				foreach (var next in KittyQuestManager.Instance.Get<ObservablePrefDateTime[]>("nextQuestTimes"))
					next.Value = DateTime.Now;
				break;
			}
		}
		KittyQuestManager.Instance.PostFtuQuestsEnabled = true;
		Assert.True(Until(() => KittyQuestManager.Instance.Quests.CurrentActive == 2));
		return StartQuest(factory, slot);
	}

	/// <summary>The factory's quest started in the slot; its details show by themselves for a few seconds.</summary>
	internal static KittyQuest StartQuest(string factory, long slot)
	{
		KittyQuest quest = KittyQuestManager.Instance.FindQuestFactoryByID(factory).GenerateQuest();
		KittyQuestManager.Instance.Quests.StartQuest(quest, slot);
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<QuestDetailsPopup>() != null));
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<QuestDetailsPopup>() == null));
		return quest;
	}

	/// <summary>Opens the details of the quest bar's cell for the slot, as the player taps it.</summary>
	internal static QuestDetailsPopup Details(long slot)
	{
		var cells = UnityEngine.Object.FindObjectsOfType<QuestPopupCell>();
		Type("QuestPopupCell[" + Array.FindIndex(cells, cell => cell.QuestID == slot) + "].OnSelect");
		Frames(3);
		return UnityEngine.Object.FindObjectOfType<QuestDetailsPopup>();
	}

	[Fact]
	public void AQuestIsDonatedToClaimedForItsRewardAnotherSkippedForGemsAndTheSlotsWaitForTheirNext()
	{
		KittyQuest quest = BootWithQuest("CurrencyRequest", 1);
		int coins = PlayerCurrency.Instance.Coins.Value, gems = PlayerCurrency.Instance.Gems.Value, xp = PlayerLevel.Instance.XP.Value;
		Assert.Equal("Give 100 coins", Details(1).Quest.RequirementString);
		Type("QuestDetailsPopup.OnActionButton");
		Type("CharacterMessagePanel.OnConfirm");
		Assert.True(quest.IsComplete);
		Assert.Contains("\"donated\":100", MKPlayerPrefs.GetString("KittyQuestManager_Quests"));
		Details(1);
		Type("QuestDetailsPopup.OnActionButton");
		Assert.Contains("dialogueText: Thank you! The park's benches will be mended in no time.", Seen);
		Assert.True(Until(() => KittyQuestManager.Instance.Quests.GetQuest(1) == null));
		Assert.Equal((coins - 100, gems + 5, xp + 30), (PlayerCurrency.Instance.Coins.Value, PlayerCurrency.Instance.Gems.Value, PlayerLevel.Instance.XP.Value));

		int skipCost = KittyQuestManager.Instance.Quests.GetQuest(0) is KittyQuest quick ? quick.Tier.SkipCost.amount : 0;
		Details(0);
		Type("QuestDetailsPopup.OnSkip");
		Type("MessagePanel.OnConfirm");
		Assert.Equal(gems + 5 - skipCost, PlayerCurrency.Instance.Gems.Value);
		Assert.Equal("{}", MKPlayerPrefs.GetString("KittyQuestManager_Quests"));
		Assert.Equal(2, Panel<QuestPopupPanel>().QuestPopupCells.Count(cell => cell.Quest == null));
		Assert.StartsWith("timerText: 4", Seen.Last(line => line.StartsWith("timerText")));
	}

	[Fact]
	public void AGivenAwayCatLeavesTheHouseAndComesBackWhenItsDayIsOver()
	{
		BootWithCoins(100);
		CustomKittyAttributes cat = VisitAndOpenProfile();
		// A name of its own: the generated ones can repeat the tutorial visitor's.
		Type("ProfilePanel.OnInfoSelected");
		Type("type input Giveaway");
		Type("NamePanel.OnConfirm");
		Type("ProfilePanel.OnAddToCollection");
		KittyQuestManager.Instance.PostFtuQuestsEnabled = true;
		StartQuest("KittyGiveaway", 1);
		Details(1);
		Type("QuestDetailsPopup.OnActionButton");
		Type("CatSelectCell[" + cat.Name + "].OnSelectPressed");
		Type("CatSelectionPanel.OnSelectPressed");
		Type("CharacterMessagePanel.OnConfirm");
		Assert.Null(PlayerKitties.Instance.GetKitty(cat.catId));
		Assert.Contains(cat.catId, MKPlayerPrefs.GetString("PlayerKitties_VisitingQuest", ""));
		Assert.True(KittyQuestManager.Instance.AnyQuestsReadyToClaim());

		cat.giveawayStart = DateTime.Now.AddHours(-25);
		Assert.True(Until(() => PlayerKitties.Instance.GetKitty(cat.catId) != null));
		Assert.DoesNotContain(cat.catId, MKPlayerPrefs.GetString("PlayerKitties_VisitingQuest", ""));
	}

	[Fact]
	public void AStoryChainRunsItsTwoLinksThroughTheStorySlotToItsReward()
	{
		BootWithQuest("CurrencyRequest", 1);
		PlayerLevel.Instance.AddXP(PlayerLevel.Instance.PointsForNextLevel, PlayerLevel.XPSources.QuestReward, true);
		Assert.True(Until(() => PanelManager.Instance.IsPanelActive<LevelUpPanel>()));
		Type("back");
		int coins = PlayerCurrency.Instance.Coins.Value;
		Type("StoryChainController.TryStartNextStoryChain");
		Assert.Contains("dialogueText: Welcome to town! The park's benches need mending; could you spare some coins?", Seen);
		Assert.True(Until(() => PanelManager.Instance.GetActivePanel() == null && UnityEngine.Object.FindObjectOfType<QuestDetailsPopup>() == null));
		Assert.Equal("MayorsTour", StoryChainController.Instance.ActiveChainID);

		Details(1);
		Type("QuestDetailsPopup.OnActionButton");
		Type("CharacterMessagePanel.OnConfirm");
		Details(1);
		Type("QuestDetailsPopup.OnActionButton");
		Assert.True(Until(() => StoryChainController.Instance.CurrentStage == 1 && Seen.Any(line => line.StartsWith("dialogueText: One last thing"))));
		Assert.True(Until(() => PanelManager.Instance.GetActivePanel() == null && UnityEngine.Object.FindObjectOfType<QuestDetailsPopup>() == null));
		Assert.Contains("\"storyStageProgress\":1", MKPlayerPrefs.GetString("StoryChainController_Progress"));

		int gems = PlayerCurrency.Instance.Gems.Value;
		Details(1);
		Type("QuestDetailsPopup.OnActionButton");
		Type("CharacterMessagePanel.OnConfirm");
		Details(1);
		Type("QuestDetailsPopup.OnTitlePressed");
		Assert.Contains("progress: 2 / 2", Seen);
		Type("StoryOverviewPanel.OnActionButtonPressed");
		Assert.True(Until(() => Seen.Contains("panel shown: UnlockSpecialPanel")));
		Type("UnlockSpecialPanel.OnAddShopItem");
		Assert.False(StoryChainController.Instance.StoryChainActive);
		Assert.Contains("\"completedStories\":[\"MayorsTour\"]", MKPlayerPrefs.GetString("StoryChainController_Progress"));
		Assert.True(ScrapbookInventory.Instance.ContainsItem("SB001"));
		Assert.Equal((coins - 100 + 200, gems - 5), (PlayerCurrency.Instance.Coins.Value, PlayerCurrency.Instance.Gems.Value));
		Assert.True(ItemManager.Instance.GetItemOwned(ItemManager.Instance.ShopItems.First(item => item.ItemId == "00003")));
	}

	[Fact]
	public void XPLevelsThePlayerUpWithTheLevelsRewardsAndUnlocksAndTheNextLevelsUnlocksShow()
	{
		Boot();
		Type("HUDPanel.OnShowNextLevelUnlocks");
		Assert.Contains("amount: 100", Seen);
		Type("back");
		int coins = PlayerCurrency.Instance.Coins.Value, gems = PlayerCurrency.Instance.Gems.Value;
		PlayerLevel.Instance.AddXP(PlayerLevel.Instance.PointsForNextLevel, PlayerLevel.XPSources.PassiveReward, true);
		Assert.True(Until(() => PanelManager.Instance.IsPanelActive<LevelUpPanel>()));
		Type("back");
		Assert.True(Until(() => !PanelManager.Instance.IsPanelActive<LevelUpPanel>()));
		Assert.Equal((2, coins + 100, gems + 5), (PlayerLevel.Instance.Level.Value, PlayerCurrency.Instance.Coins.Value, PlayerCurrency.Instance.Gems.Value));
		Assert.Equal("2", MKPlayerPrefs.GetString("PlayerManager_Level", MKPlayerPrefs.GetInt("PlayerManager_Level").ToString()));
		Assert.True(LocationInventory.Instance.ContainsItem("Mlem Oasis"));

		int seen = Seen.Count;
		Type("HUDPanel.OnShowNextLevelUnlocks");
		Assert.Contains("amount: 150", Seen.Skip(seen));
		Assert.DoesNotContain("amount: 100", Seen.Skip(seen));
	}
}
