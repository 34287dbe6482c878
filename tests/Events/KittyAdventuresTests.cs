using System;
using System.Collections.Generic;
using System.Linq;
using MinoLioServer;
using Start;
using Tests.Networking;
using TorvaRa;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// Kitty Adventures from the start's Home (J38): at level 10 the adventure running on the server is introduced, its
/// board shown, ribbons buy a cat, challenge items found exploring score on the server; an adventure is introduced once
/// its introduction is done though it was waiting before, and at its end a player alone on its board is first, gets the
/// first tier's gift box (a hat previewed though none is owned) and moves up a league. The leaderboard profile (J39): a
/// clean name reaches the server, the picture is saved.
/// </summary>
public class KittyAdventuresTests : HomeTest
{
	public KittyAdventuresTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>An adventure running now, first in the server's list, on a board of its own with these players on it.</summary>
	int Adventure(params (string name, long score)[] players)
	{
		int board = 0;
		Server.Edit(s =>
		{
			board = s.NewId();
			var record = new LeaderboardRecord { id = board, name = "Adventure" + board };
			foreach (var (name, score) in players)
			{
				string id = Guid.NewGuid().ToString("N");
				s.users[id] = new UserRecord { name = name };
				record.joined.Add(id);
				record.scores[id] = score;
			}
			s.leaderboards.Add(record);
			s.events.Insert(0, new MKEvent { id = s.NewId(), name = record.name, start = MinoLioStandInServer.UtcNow().AddHours(-1),
				end = MinoLioStandInServer.UtcNow().AddDays(7), leaderboardId = board, data = new Dictionary<string, object> { { "AdventureItem", "Socks" } } });
		});
		return board;
	}

	/// <summary>XP as the game gives it, a level at a time, each level-up panel closed but the last one's if asked.</summary>
	static void ReachLevelTen(bool closeLast = true)
	{
		while (PlayerLevel.Instance.Level.Value < 10)
		{
			PlayerLevel.Instance.AddXP(PlayerLevel.Instance.PointsForNextLevel - PlayerLevel.Instance.XP.Value, PlayerLevel.XPSources.XPReward);
			Assert.True(Until(() => Panel<LevelUpPanel>().isActiveAndEnabled));
			if (closeLast || PlayerLevel.Instance.Level.Value < 10)
				Type("back");
			// At level 6 Tipple is offered, at level 7 the rating is asked for.
			if (PlayerLevel.Instance.Level.Value == 6)
			{
				Assert.True(Until(() => Panel<SpecialCatPanel>().isActiveAndEnabled));
				Type("back");
			}
			if (Panel<RateUsPanel>().isActiveAndEnabled)
				Type("RateUsPanel.OnLaterPressed");
		}
	}

	/// <summary>Jude sent exploring and back with what it found (what it found goes to the collection): how many of that reward.</summary>
	internal static int Explore<T>() where T : IReward<PlayerReward>
	{
		Type("HUDPanel.ShowMapPanel");
		ExplorationTests.ChooseJudeFor("Waverly Park");
		Type("LuresPanel.OnExplore");
		var found = ExplorationTests.Return(PlayerKitties.Instance.Jude).Get<List<IReward<PlayerReward>>>("rewards").OfType<T>().Single();
		Type("ExplorationPanel.OnDone");
		for (int i = 0; i < 3 && UnityEngine.Object.FindObjectsOfType<UnlockSpecialPanel>().Any(p => p.isActiveAndEnabled); i++)
			Type("UnlockSpecialPanel[0].OnAddToCollection");
		return found.GetReward().amount;
	}

	long Score(int board) => Peek(s => s.leaderboards.Find(b => b.id == board).scores.TryGetValue(MKUserID.CurrentUser.userId, out long score) ? score : -1);

	[Fact]
	public void AtLevelTenTheAdventureIsIntroducedRibbonsBuyACatAndItemsFoundExploringScoreOnTheServer()
	{
		int board = Adventure(("Whiskers", 3));
		Boot();
		ReachLevelTen();
		// Jude introduces it with the adventure's info; then the name, the picture, the board, the ribbon shop.
		Assert.True(Until(() => Panel<KittyAdventuresInfoPanel>().isActiveAndEnabled && Panel<DialoguePanel>().isActiveAndEnabled));
		Type("Continue");
		Type("back");
		Type("type inputField Tomcat");
		Type("NameSelectionPanel.OnNameSelection");
		Type("ProfileImageSelectorPanel.Hide");
		Type("HUDPanel.ShowKittyAdventuresLeaderboardPanel");
		Assert.True(Until(() => Seen.Contains("playerName: Whiskers") && Seen.Contains("playerName: Tomcat")));
		Type("Continue");
		Type("KittyAdventuresLeaderboardPanel.OnStoreSelection");
		Assert.True(Until(() => Panel<DialoguePanel>().isActiveAndEnabled));
		Type("Continue");
		Type("back");
		Assert.True(Until(() => StoryMomentManager.Instance.HasCompletedKittyAdventures));
		Assert.Equal(50, KittyAdventuresManager.Instance.RibbonAmount.Value);
		Type("StorePanel.MainButtonPressed");
		Type("UnlockSpecialPanel.OnAddToCollection");
		Assert.Contains(PlayerKitties.Instance.CatCollection, cat => cat.Name == "Scout");
		Assert.Equal(0, KittyAdventuresManager.Instance.RibbonAmount.Value);

		int found = Explore<ChallengeItemReward>();
		Assert.True(found > 0);
		Assert.True(Until(() => Score(board) == found));
		Assert.Contains("\"eventEntered\":true", MKPlayerPrefs.GetString(KittyAdventuresManager.CurrentAdventureEventString, ""));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void AWaitingAdventureIsIntroducedOnceItsIntroductionIsDoneAndAPlayerAloneOnItsBoardEndsFirst()
	{
		int board = Adventure();
		Boot();
		ReachLevelTen(false);
		Assert.True(Until(() => KittyAdventuresManager.Instance.Get<StateMachine>("challengeStateMachine")?.GetCurrentState() is WaitingKittyAdventuresState));
		// Its introduction done in an earlier adventure, this one's info shows.
		MKPlayerPrefs.SetBool("Completed_Moment_Groups_KittyAdventures", true);
		Assert.True(Until(() => Panel<KittyAdventuresInfoPanel>().isActiveAndEnabled));
		Type("back");
		Type("back");
		int found = Explore<ChallengeItemReward>();
		Assert.True(Until(() => Score(board) == found && KittyAdventuresManager.Instance.ChallengeFirstScoreSubmitted));

		// The end, a week on by the server's clock: first of one, the first tier's gift box, a league up.
		int ribbons = KittyAdventuresManager.Instance.RibbonAmount.Value, coins = PlayerCurrency.Instance.Coins.Value;
		Server.Edit(s => s.events.RemoveAll(e => e.leaderboardId == board));
		Server.ClockSkewMs = 8L * 24 * 3600 * 1000;
		Assert.True(Until(() => Panel<GiftBoxRevealPanel>().isActiveAndEnabled, 20f));
		Assert.Equal(1, KittyAdventuresManager.Instance.GetCurrentLeaderboardRank());
		Type("GiftBoxRevealPanel.OnGiftTapped");
		Type("GiftBoxRevealPanel.OnGiftClaimed");
		Assert.Equal(ribbons + 100, KittyAdventuresManager.Instance.RibbonAmount.Value);
		Assert.Equal(coins + 1000, PlayerCurrency.Instance.Coins.Value);
		Assert.Equal(KittyAdventuresManager.AdventureLeagues.League2, KittyAdventuresManager.Instance.PlayersLeague);
		Assert.Contains("panel shown: CharacterMessagePanel", Seen);
		// Its chest's cards and its hat taken, the adventure is done with.
		Type("CardRevealPanel.OnReveal");
		Assert.True(Until(() => !Panel<CardRevealPanel>().Get<bool>("revealing")));
		Type("CardRevealPanel.OnReveal");
		Type("UnlockSpecialPanel.OnAddShopItem");
		Type("CharacterMessagePanel.OnConfirm");
		Assert.True(Until(() => KittyAdventuresManager.CurrentChallenge?.LeaderboardId != board));
		Assert.Equal(1, MKPlayerPrefs.GetInt("KittyAdventures_PlayersLeague", 0));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void ThePlayersNameReachesTheServerOnlyWhenCleanAndTheirPictureIsSaved()
	{
		Boot();
		Type("NameSelectionPanel.Show");
		Type("type inputField Heckler");
		Type("NameSelectionPanel.OnNameSelection");
		Assert.True(Panel<NameSelectionPanel>().isActiveAndEnabled);
		Assert.Equal("", Panel<NameSelectionPanel>().InputField.text);
		Type("type inputField Tomcat");
		Type("NameSelectionPanel.OnNameSelection");
		Assert.False(Panel<NameSelectionPanel>().isActiveAndEnabled);
		string me = MKUserID.CurrentUser.userId;
		Assert.True(Until(() => Peek(s => s.users[me].name) == "Tomcat"));

		Type("ProfileImageSelectorPanel.Show");
		Type("ProfileImageCell[2].OnSelect");
		Type("ProfileImageSelectorPanel.Hide");
		Assert.Contains($"\"kitty\":\"{PlayerKitties.Instance.BootsIdentifier}\"", MKPlayerPrefs.GetString("PlayerManager_ProfilePicture", ""));
		Assert.DoesNotContain("Exception:", Log);
	}
}
