using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Start;
using Tests.Networking;
using TorvaRa;
using TorvaRa.Quests;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>The tutorial and the feature introductions (J32), and the tutorial's first quest (its FTU part).</summary>
public class TutorialTests : HomeTest
{
	public TutorialTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void J32_TheFirstRunPassesWelcomeFTUsMomentsThenTheFeatureIntroductionsWaitOnKittyAdventures()
	{
		Boot();
		// The first run (HomeTest.Tutorial, typed once per test run) went through each moment of the group in its turn.
		string[] moments = { "IntroWelcome", "IntroInheritedMansion", "IntroGiftBox", "IntroFirstFurniture", "IntroFirstQuest", "SevenDayRewards",
			"IntroNotifications", "IntroCatVisit", "IntroFreeplayToLevel6" };
		Assert.All(moments, id => Assert.True(MKPlayerPrefs.GetBool("Completed_Moments_" + id), id));
		Assert.NotNull(HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.BootsIdentifier));
		Assert.True(KittyQuestManager.Instance.PostFtuQuestsEnabled);
		Assert.True(MKPlayerPrefs.GetBool("Notifications_Info_Shown"));

		// Below level 10 the FTU states wait on Kitty Adventures, the first of the feature introductions.
		Frames(10);
		Assert.True(HouseController.Instance.FtuStateMachine.IsState(typeof(FTUKittyAdventuresState)));
		Assert.Equal("", MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", ""));
		Assert.DoesNotContain("Exception:", Log);
	}

	/// <summary>Frames until the screen has shown that line since the index given.</summary>
	static void Shows(string line, int from = 0) => Assert.True(Until(() => Seen.IndexOf(line, from) >= 0, 20f), "waiting for " + line + "\n" + string.Join("\n", Seen.Where(l => !l.StartsWith("randomK")).TakeLast(12)));

	/// <summary>A world tap typed again, as a player taps again while the camera still moves, till it has done what it should.</summary>
	static void TapUntil(string tap, Func<bool> done)
	{
		for (int i = 0; i < 5 && !done(); i++)
		{
			Type(tap);
			Until(done, 2f);
		}
		Assert.True(done(), tap);
	}

	[Fact]
	public void AfterKittyAdventuresARenovatedTerracedGardenIntroducesMysteryIslandThenTheLuckySpinThenHatsThenTheTutorialIsComplete()
	{
		Boot();
		MKPlayerPrefs.SetBool("Completed_Moment_Groups_KittyAdventures", true);
		// Levels 2 to 6 from the debug menu: level 4 opens the terraced garden, level 6 has its own moment.
		for (int level = 2; level <= 6; level++)
		{
			Type("SettingsPanel.OnDebugPressed");
			Type("Level Up");
			Shows("playerLevel: " + level);
			Type("back");
		}
		Shows("dialogueText: Level 6! New rooms and places to explore are waiting.");
		// Then Tipple's offer, closed.
		Shows("panel shown: SpecialCatPanel");
		Type("back");
		Type("tap FY02");
		Type("RenovatePanel.RenovateButtomPressed");
		Type("RenovateInfo[Rooms/FY02/Name].Rush");
		Type("back");
		// The tutorial's visitor, kept in the collection, moves into the garden: a cat free to explore. Back to the house view.
		Type("HUDPanel.ShowInventoryCatCollectionPanel");
		Type("InventoryCatCollectionPanel.MainButtonPressed");
		Frames(30);
		Type("tap FY02");
		Type("type input Marble");
		Type("NamePanel.OnConfirm");
		TapUntil("tap FY02", () => MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan);

		// Mystery Island: the map, the island, Marble sent with a free lure and rushed with the gems the moment gives.
		Shows("dialogueText: Tap the map to take a look.");
		Type("Continue");
		Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<TutorialHand>() != null));
		Type("HUDPanel.ShowMapPanel");
		Type("MapPanel.OnMysteryIsland");
		Shows("dialogueText: Pick a lure and send a cat exploring.");
		Type("Continue");
		Assert.True(Until(() => Seen.Any(line => line.StartsWith("buttons: Zone, Shell Shore,"))));
		foreach (string line in new[] { "Shell Shore", "MapZoomedView.VisitButtonPressed", "CatSelectCell[Marble].OnSelectPressed", "CatSelectionPanel.OnSelectPressed", "LuresPanel.OnExplore" })
			Type(line);
		Shows("dialogueText: Your cat is off exploring!");
		Type("Continue");
		Type("MapKittyIcon[1].OnRush");
		Shows("panel shown: ExplorationPanel");
		Type("ExplorationPanel.OnDone");
		Type("CardRevealPanel.OnReveal");
		Shows("dialogueText: Let us see what it brought back.");
		Type("CardRevealPanel.OnReveal");
		Shows("dialogueText: Give a card to a cat to level it up.");
		Type("Continue");
		Type("InventoryCatCollectionPanel.OnAssignAll");
		Shows("dialogueText: Your cat levelled up!");
		Type("Continue");
		Type("CatLevelUpPanel.OnDone");
		Shows("dialogueText: Open it from My Stuff any time.");
		int storage = Seen.Count;
		Type("Continue");
		Shows("panel shown: MapPanel", storage);
		Type("MapPanel.CloseMap");
		Assert.True(Until(() => StoryMomentManager.Instance.HasCompletedMysteryIsland));

		// The lucky spin's moment on a tap in a room: a spin that nearly wins a cat, a second that wins one.
		TapUntil("tap R01", () => Seen.Contains("dialogueText: The lucky spin! Spin it for free prizes."));
		for (int spin = 0; spin < 2; spin++)
		{
			int from = Seen.Count;
			Type("Continue");
			Type("LuckySpinPanel.OnSpin");
			Assert.True(Until(() => Panel<LuckySpinPanel>().Get<LuckySpinManager.LuckySpinReward?>("collectedReward") != null));
			Type("LuckySpinPanel.OnCollectRewards");
			Shows(spin == 0 ? "dialogueText: Tap Spin." : "panel shown: UnlockSpecialPanel", from);
		}
		Type("UnlockSpecialPanel.OnAddToCollection");
		Shows("dialogueText: Come back later for another spin.");
		int hats = Seen.Count;
		Type("Continue");
		Assert.True(Until(() => StoryMomentManager.Instance.HasCompletedLuckySpin));

		// The house offers the day's wheel now that its moment is done; once it is closed, hats, the last of the introductions.
		Shows("panel shown: LuckySpinPanel", hats);
		Type("back");
		Shows("dialogueText: Cats exploring can find hats! Send a cat to explore.", hats);
		Assert.True(HouseController.Instance.FtuStateMachine.IsState(typeof(FTUIntroduceHatsState)));
		// Hats: Jude sent to Waverly Park and rushed; the hat it finds goes on it from the inventory's hats tab.
		Type("Continue");
		foreach (string line in new[] { "MapZoomedView.VisitButtonPressed", "CatSelectCell[Jude].OnSelectPressed", "CatSelectionPanel.OnSelectPressed", "LuresPanel.OnExplore" })
			Type(line);
		Shows("dialogueText: Rush the exploration to see what your cat finds.", hats);
		Shows("panel hidden: LuresPanel", hats);
		foreach (string line in new[] { "Continue", "MapKittyIcon[1].OnRush", "ExplorationPanel.OnDone", "Continue", "UnlockSpecialPanel.OnAddShopItem" })
			Type(line);
		Shows("dialogueText: Tap your cat to try the hat on.", hats);
		foreach (string line in new[] { "Continue", "InventoryHatCell[0].OnCellSelected", "InventoryPanel.MainButtonPressed", "tap R01" })
			Type(line);
		TapUntil("tap Jude(Clone)", () => Seen.IndexOf("dialogueText: Looking good!", hats) >= 0);
		Type("Continue");
		// With every introduction done, the running event introduces itself; once it is seen, the tutorial is complete.
		Shows("panel shown: SplashPanel", hats);
		Type("SplashPanel.OnClose");
		Shows("dialogueText: It's Christmas! Cats exploring will find candy canes. Spend them in the candy store.", hats);
		Type("Continue");
		Shows("panel shown: EventCatPanel", hats);
		Type("back");
		Assert.True(Until(() => HouseController.Instance.FtuStateMachine.IsState(typeof(FTUCompletedState))));
		Assert.Equal("HAT0001", PlayerKitties.Instance.Jude.hatId);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void TheFtuQuestHighlightsTreatsAfterItsIntroductionAndAReloadedOneClearsItOnItsTrigger()
	{
		Boot();
		GameObject highlight = Panel<HUDPanel>().Get<List<KittyButton>>("buttons")[(int)HUDPanel.Buttons.Treats].Highlight.gameObject;
		var quest = (FtuTriggerQuestFactory.FtuTriggerQuest)Resources.Load<FtuTriggerQuestFactory>("Quests/FtuGiveCatTreat").GenerateQuest();
		quest.OnStartQuest();
		Frames(3);
		Assert.False(highlight.activeSelf);
		Type("Continue");
		Assert.True(highlight.activeSelf);

		// Saved and loaded as the quest storage does, the quest still runs its FTU part: its trigger clears the highlight.
		var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
		var loaded = (FtuTriggerQuestFactory.FtuTriggerQuest)JsonConvert.DeserializeObject<IQuest>(JsonConvert.SerializeObject(quest, typeof(IQuest), settings), settings);
		quest.OnEndQuest(false);
		Panel<HUDPanel>().HighlightTreat(true);
		loaded.OnQuestLoaded();
		FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveCatTreat);
		Assert.Equal(1f, loaded.Progress);
		Assert.False(highlight.activeSelf);
		loaded.OnEndQuest(true);
	}

	[Fact]
	public void AnUnfinishedTutorialOfAVersionBelowTheGroupsMinimumIsWipedThroughDeleteDataSceneAndStartsAgain()
	{
		// A device that began an older version of the tutorial and stopped at its welcome.
		MKPlayerPrefs.SetInt("Story_Moment_Group_Version_WelcomeFTU", 0);
		MKPlayerPrefs.SetString("Story_Moment_Current_Group", "WelcomeFTU");
		MKPlayerPrefs.SetInt("PlayerCurrency_Coins", 999);
		MKPlayerPrefs.Save();
		Launcher.Boot();
		Assert.True(Until(() => Seen.Contains("scene: DeleteDataScene"), 30f));
		int wiped = Seen.IndexOf("scene: DeleteDataScene");
		Assert.True(Until(() => Seen.IndexOf("dialogueText: Welcome to your new house! Let's make it a home for cats.", wiped) > wiped, 30f));
		Assert.Equal(1, MKPlayerPrefs.GetInt("Story_Moment_Group_Version_WelcomeFTU", -99));
		Assert.NotEqual(999, PlayerCurrency.Instance.Coins.Value);
	}
}
