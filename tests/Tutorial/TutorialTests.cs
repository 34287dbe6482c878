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
	public void J32_TheFirstRunPassesWelcomeFTUsMomentsThenTheHatsIntroductionStartsWhenItsFtuStateAllows()
	{
		Boot();
		// The first run (HomeTest.Tutorial, typed once per test run) went through each moment of the group in its turn.
		string[] moments = { "IntroWelcome", "IntroInheritedMansion", "IntroGiftBox", "IntroFirstFurniture", "IntroFirstQuest", "SevenDayRewards",
			"IntroNotifications", "IntroCatVisit", "IntroFreeplayToLevel6" };
		Assert.All(moments, id => Assert.True(MKPlayerPrefs.GetBool("Completed_Moments_" + id), id));
		Assert.NotNull(HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.BootsIdentifier));
		Assert.True(KittyQuestManager.Instance.PostFtuQuestsEnabled);
		Assert.True(MKPlayerPrefs.GetBool("Notifications_Info_Shown"));

		// Below level 10 the FTU states wait on Kitty Adventures; with it, Mystery Island and the lucky spin done, hats come next.
		Frames(10);
		Assert.True(HouseController.Instance.FtuStateMachine.IsState(typeof(FTUKittyAdventuresState)));
		Assert.Equal("", MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", ""));
		MKPlayerPrefs.SetBool("Completed_Moment_Groups_KittyAdventures", true);
		MKPlayerPrefs.SetBool("Completed_Moment_Groups_MysteryIsland", true);
		MKPlayerPrefs.SetBool("Completed_Moments_LuckySpin", true);
		Assert.True(Until(() => Seen.Contains("panel shown: MapPanel")));
		Assert.True(HouseController.Instance.FtuStateMachine.IsState(typeof(FTUIntroduceHatsState)));
		Assert.Equal("IntroduceHats", MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", ""));
		Assert.True(Until(() => Seen.Contains("dialogueText: Cats exploring can find hats! Send a cat to explore.")));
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
