/*
 * Drives the living room's keepsake suitcase and a story chain's scrapbook reward through the
 * player's typed commands, then checks both the strings the device saved under its inventory keys
 * and the text the collectable panels show. Each test starts from Boot and uses the inherited
 * helpers: Type for commands, Frames to let the engine run, and Panel to read a panel's fields.
 */
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>J41: the living room's suitcase opened for its keepsake, the keepsakes and the scrapbook browsed from My Stuff.</summary>
public class KeepsakeTests : HomeTest
{
	public KeepsakeTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void J41_TheSuitcaseInTheLivingRoomGivesItsKeepsakeToReadAndKeep()
	{
		Boot();
		// Tapped from outside its room, the suitcase stays shut.
		RoomManager living = HouseController.Instance.GetRoom("R01");
		living.KeepsakeSuitcase.SuitcaseTapped();
		Frames(10);
		// This checks the in-memory inventory; after the tap inside the room, the saved string is
		// checked instead.
		Assert.DoesNotContain("KU004", KeepsakeInventory.Instance.GetItems());

		Type("tap R01");
		Frames(20);
		Type("tap Suitcase(Clone)");
		Frames(10);
		Assert.Contains("KU004", MKPlayerPrefs.GetString("PlayerInventory_Keepsakes", ""));
		// Compared with == rather than Assert.Null, so that Unity's equality treats the destroyed
		// suitcase as null.
		Assert.True(living.KeepsakeSuitcase == null);
		var info = Panel<CollectableInfoPanel>();
		Assert.Equal("Travel Diary", info.Get<TMPro.TextMeshProUGUI>("title").text);
		// Two pages: next stops at the last, previous at the first.
		Type("CollectableInfoPanel.OnNext");
		Type("CollectableInfoPanel.OnNext");
		// Two presses from the first page: the second finds the last page already shown and keeps
		// it.
		Assert.StartsWith("Its last page", info.Get<TMPro.TextMeshProUGUI>("description").text);
		Type("CollectableInfoPanel.OnPrevious");
		Type("CollectableInfoPanel.OnPrevious");
		Assert.StartsWith("The diary", info.Get<TMPro.TextMeshProUGUI>("description").text);
		Type("CollectableInfoPanel.Hide");

		Type("MyStuffPanel.OnKeepsakesSelected");
		Assert.Equal("4/4", Panel<CollectablePanel>().Get<TMPro.TextMeshProUGUI>("count").text);
		Type("CollectableCell[0].OnSelection");
		Assert.Equal("Old Photo Frame", info.Get<TMPro.TextMeshProUGUI>("title").text);
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void AFinishedStoryChainsScrapbookRewardIsKeptAndShownInTheScrapbook()
	{
		Boot();
		var chain = ScriptableObject.CreateInstance<StoryChain>();
		// The chain has a scrapbook entry and an empty general rewards list, so the scrapbook is
		// the only reward this test follows.
		EngineHost.Fill(chain, "{ \"id\": \"Park\", \"reward\": { \"scrapbook\": \"Scrapbook/SB001\", \"generalRewards\": { \"rewards\": [] } } }");
		chain.RewardForCompletion();
		// A few frames pass so the reward can be saved and its info panel opened before either is
		// read.
		Frames(3);
		Assert.Contains("SB001", MKPlayerPrefs.GetString("PlayerInventory_Scraps", ""));
		Assert.Equal("A Day at the Park", Panel<CollectableInfoPanel>().Get<TMPro.TextMeshProUGUI>("title").text);
		Type("CollectableInfoPanel.Hide");
		Type("MyStuffPanel.OnScrapbookSelected");
		Assert.Equal("1/2", Panel<CollectablePanel>().Get<TMPro.TextMeshProUGUI>("count").text);
		Type("CollectableCell[0].OnSelection");
		Assert.Contains("panel shown: CollectableInfoPanel", Seen);
		Assert.DoesNotContain("Exception:", Log);
	}
}
