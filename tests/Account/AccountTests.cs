/*
 * Tests of account sync, settings, support, content codes, notifications, the rating prompt and
 * outside links. Each test drives the game with the same commands a player's taps send. It then
 * judges what the game shows (Seen), what it logs (Log), what it keeps in PlayerPrefs and what
 * Server.State records. Most tests call Boot and then SignedIn, because the server-side checks
 * look up Server.State.userData by the signed-in id. Server.Edit changes the server's data from
 * outside the game, which is how a newer save from a second device is staged. Until polls a
 * condition, and its result is asserted so that a timeout fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinoLioServer;
using Start;
using Tests.Networking;
using TorvaRa;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

/// <summary>
/// Account, settings, support, content codes, notifications, rating and links (J2-J10), each typed on the start's
/// Home as the player types it.
/// </summary>
public class AccountTests : HomeTest
{
	public AccountTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>The user created at the tutorial's end, once the server has answered.</summary>
	static string SignedIn()
	{
		// Callers index Server.State.userData by the returned id, so the wait requires MKUserData
		// to be Idle as well as a user to exist.
		Assert.True(Until(() => MKUserID.CurrentUser != null && MKUserData.CurrentState == MKUserData.State.Idle));
		return MKUserID.CurrentUser.userId;
	}

	[Fact]
	public void ConsentGivenOnTheSplashIsWithdrawnAndGivenAgainInTheSettings()
	{
		Boot();
		string user = SignedIn();
		Assert.True(MKPlayerPrefs.GetBool("PlayerManager_GDPR"));
		Type("HUDPanel.ShowSettingsPanel");
		Launcher.Command("SettingsPanel.OnGDPRToggle");
		// With a default of true, this passes only when false is actually stored, not when the key
		// is missing.
		Assert.False(MKPlayerPrefs.GetBool("PlayerManager_GDPR", true));
		Assert.True(Panel<SettingsPanel>().Get<UnityEngine.UI.Image>("gdprOff").gameObject.activeSelf);
		// Given again while the withdrawal's save is under way: sent to the server once that save completes.
		Type("SettingsPanel.OnGDPRToggle");
		Assert.True(MKPlayerPrefs.GetBool("PlayerManager_GDPR"));
		// The server is read only once syncing is Idle again, and it must hold 1: the consent
		// given again, not the withdrawal's 0, is what ends up saved.
		Assert.True(Until(() => MKUserData.CurrentState == MKUserData.State.Idle
			&& Server.State.userData[user].data.integers.GetValueOrDefault("PlayerManager_GDPR") == 1));
	}

	[Fact]
	public void TenTapsOnTheSettingsCreateTheUserBeforeTheTutorialsEnd()
	{
		// The first run, its consent and Play tapped, the tutorial's welcome left open: no user yet.
		static bool Run(Func<bool> done) => EngineHost.RunUntil(() =>
		{
			// Each step lets the launcher finish a frame before done is tested; RunUntil's result
			// tells whether done held within the 30f limit.
			Launcher.AfterFrame(false);
			return done();
		}, 30f);
		// Launcher.Boot is used instead of Boot so the first run can stop partway, with consent
		// and Play tapped as each button appears.
		Launcher.Boot();
		foreach (string button in new[] { "Accept", "Play" })
		{
			// Each button is clicked only once GameObject.Find sees it: Accept first, then Play.
			Assert.True(Run(() => GameObject.Find(button) != null));
			Launcher.Click(button);
		}
		// Waiting for both the house state line and the Continue button places the run inside the
		// tutorial, before any user exists.
		Assert.True(Run(() => Seen.Contains("house state: GameState") && GameObject.Find("Continue") != null));
		Assert.Null(MKUserID.CurrentUser);
		Launcher.Command("HUDPanel.ShowSettingsPanel");
		// Nine taps must not create the user, so InitOnDemand must be absent from the log before
		// the tenth tap.
		for (int tap = 0; tap < 9; tap++)
			Launcher.Command("SettingsPanel.ForceGenerateUserIdPressed");
		Assert.DoesNotContain("InitOnDemand called", Log);
		Launcher.Command("SettingsPanel.ForceGenerateUserIdPressed");
		Assert.True(Run(() => MKUserID.CurrentUser != null));
		// The server maps the device-platform key built from this machine's deviceUniqueIdentifier
		// to the new id, so the user was created for this device.
		Assert.Equal(MKUserID.CurrentUser.userId, Server.State.identifiers[MinoLioStandInServer.Key(UserDataSyncServiceIdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier)]);
		// Reopening the settings lets the panel show the new id, which must then appear in Seen.
		Launcher.Command("SettingsPanel.Hide");
		Launcher.Command("HUDPanel.ShowSettingsPanel");
		Assert.True(Run(() => Seen.Contains("minolioId: ID: " + MKUserID.CurrentUser.userId)));
	}

	/// <summary>A second device of the same user saved since this one last did: the server holds a newer version.</summary>
	void SavedOnASecondDevice(string user)
	{
		Server.Edit(s =>
		{
			// A version raised by 2 makes the server copy newer than this device's, while 777
			// coins and level 3 make that copy recognisable on the conflict panel and after it
			// replaces the local data.
			s.userData[user].version += 2;
			s.userData[user].data.integers["PlayerCurrency_Coins"] = 777;
			s.userData[user].data.integers["PlayerManager_Level"] = 3;
		});
		// This device's next save meets the conflict.
		Type("HUDPanel.ShowSettingsPanel");
		Type("SettingsPanel.OnGDPRToggle");
		Assert.True(Until(() => Seen.Contains("panel shown: ConflictResolverPanel")));
	}

	[Fact]
	public void ASaveConflictShowsBothCopiesAndTheServersReplacesThisDevicesBackOnHome()
	{
		Boot();
		string user = SignedIn();
		SavedOnASecondDevice(user);
		// The conflict panel shows the server copy's staged values: 777 coins and level 3.
		Assert.Contains("coinsText: 777", Seen);
		Assert.Contains("levelText: Panels/Common/Term/Level 3", Seen);
		Type("DataSummaryDisplay[Remote].ButtonEvent_Selected");
		Type("MessagePanel.OnConfirm");
		// Choosing the server copy reloads through the RemoteDataReplace scene and returns to the
		// house, so the house state line is seen a second time. On a timeout, the message carries
		// the last 20 Seen lines and at most the last 6000 log characters.
		Assert.True(Until(() => Seen.Contains("scene: RemoteDataReplace") && Seen.Count(line => line == "house state: GameState") == 2, 60f),
			string.Join("\n", Seen.TakeLast(20)) + "\n" + Log.Substring(Math.Max(0, Log.Length - 6000)));
		Assert.Equal(777, PlayerCurrency.Instance.Coins.Value);
		Assert.Equal(3, PlayerLevel.Instance.Level.Value);
		// Later saves reach the server again.
		Type("HUDPanel.ShowSettingsPanel");
		Type("SettingsPanel.OnGDPRToggle");
		Assert.True(Until(() => Server.State.userData[user].data.integers.TryGetValue("PlayerManager_GDPR", out int consent) && consent == 1));
	}

	[Fact]
	public void ChoosingThisDevicesCopyInAConflictSavesItOverTheServers()
	{
		Boot();
		string user = SignedIn();
		SavedOnASecondDevice(user);
		Type("DataSummaryDisplay[Local].ButtonEvent_Selected");
		Type("MessagePanel.OnConfirm");
		// This is checked at once, with no wait: picking the local copy closes the conflict panel
		// without a reload.
		Assert.Contains("panel hidden: ConflictResolverPanel", Seen);
		// The local copy holds the withdrawn consent (0) from the toggle that caused the conflict,
		// so a 0 on the server shows that this copy was saved.
		Assert.True(Until(() => Server.State.userData[user].data.integers.TryGetValue("PlayerManager_GDPR", out int consent) && consent == 0));
		// The server's 777 coins must be gone and must not have reached the device either.
		Assert.NotEqual(777, Server.State.userData[user].data.integers.GetValueOrDefault("PlayerCurrency_Coins"));
		Assert.NotEqual(777, PlayerCurrency.Instance.Coins.Value);
	}

	[Fact]
	public void TheDebugResetWipesTheDataAndSavesTheWipeToTheServer()
	{
		Boot();
		string user = SignedIn();
		Type("HUDPanel.ShowSettingsPanel");
		Type("SettingsPanel.OnGDPRToggle");
		// The toggle's save first puts the consent key on the server, so the wipe below has
		// something to remove.
		Assert.True(Until(() => Server.State.userData[user].data.HasKey("PlayerManager_GDPR")));
		Type("SettingsPanel.OnDebugPressed");
		Type("Reset Data");
		Assert.True(Until(() => GameObject.Find("ResetPopup") != null));
		// The wipe runs through the RemoteDataReplace scene, which is still active when ResetPopup
		// is found.
		Assert.Equal("RemoteDataReplace", SceneManager.GetActiveScene().name);
		// Only the one debug key is left among the server's integers; every saved game value is
		// gone.
		Assert.Equal(new[] { "MinoLio_Debug" }, Server.State.userData[user].data.integers.Keys);
	}

	[Fact]
	public void SettingsTurnSoundAndMusicOffOpenThePrivacyPolicySupportAndDebugAndResetTheData()
	{
		Boot();
		Type("HUDPanel.ShowSettingsPanel");
		Type("SettingsPanel.OnSoundToggle");
		Type("SettingsPanel.OnMusicToggle");
		Assert.False(MKPlayerPrefs.GetBool("MKAudioManager_SoundEffectsEnabled", true));
		Assert.False(MKPlayerPrefs.GetBool("MKAudioManager_MusicEnabled", true));
		// The settings panel shows the change by turning on its soundOff image.
		Assert.True(Panel<SettingsPanel>().Get<UnityEngine.UI.Image>("soundOff").gameObject.activeSelf);
		Type("SettingsPanel.OnPrivacyPolicy");
		// Application.OpenURL is told to the host, so an opened page appears as an open URL line
		// in Seen.
		Assert.Contains("open URL https://www.example.com/privacy-policy", Seen);
		// The billing stand-in has nothing to restore.
		Type("SettingsPanel.OnRestorePurchases");
		Type("SettingsPanel.OnSupportPressed");
		Assert.Contains("panel shown: SupportPanel", Seen);
		Type("SettingsPanel.OnDebugPressed");
		Assert.True(DebugMenu.Instance.gameObject.activeSelf);
		// The debug menu opens in place of the settings, which are hidden.
		Assert.Contains("panel hidden: SettingsPanel", Seen);
		Type("SettingsPanel.OnResetData");
		// Resetting clears the completed moment groups, so the first-time welcome's key is gone.
		Assert.False(MKPlayerPrefs.HasKey("Completed_Moment_Groups_WelcomeFTU"));
		// Debug.LogException writes lines beginning with Exception:, so none of these taps may
		// have thrown into the log.
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void ASupportRequestWithABadEmailShowsTheErrorThenReachesTheServerAndTheSplashShowsTheUserAndMailsSupport()
	{
		Boot();
		string user = SignedIn();
		Type("HUDPanel.ShowSettingsPanel");
		Type("SettingsPanel.OnSupportPressed");
		Type("type emailInput not an address");
		Type("type messageInput The cat sleeps on the stairs.");
		Type("SupportPanel.ButtonEvent_OnSubmit");
		// The malformed address is refused on the panel itself: the invalid-email text shows and
		// the panel stays open.
		Assert.Contains("description: MinoLio/Support/InvalidEmail", Seen);
		Assert.DoesNotContain("panel hidden: SupportPanel", Seen);
		Type("type emailInput me@example.com");
		Type("SupportPanel.ButtonEvent_OnSubmit");
		Assert.True(Until(() => Seen.Contains("description: MinoLio/Support/Submitted")));
		// The ticket must carry the signed-in user's id, the corrected address and the message
		// typed once.
		Assert.Contains(Server.State.tickets, ticket => ticket.userId == user && ticket.email == "me@example.com" && ticket.message == "The cat sleeps on the stairs.");

		// The next run's splash: its support panel shows the user's id and writes to support with it.
		EngineHost.Reset();
		// The next run is started without the fixture's Boot so it stays on the splash, where the
		// Support button is waited for.
		Launcher.Boot();
		Assert.True(Until(() => GameObject.Find("Support") != null));
		Type("Support");
		Assert.Contains("UserID: " + user, Seen);
		Type("InfoPanel.EmailSupportPressed");
		// The support mail link must include the user's id.
		Assert.Contains(Seen, line => line.StartsWith("open URL mailto:support@studio.example?") && line.Contains(user));
	}

	[Fact]
	public void AContentCodeGrantsItsRewardsOnceAndAnUnknownCodeIsRefused()
	{
		Boot();
		SignedIn();
		// The code is stored in upper case and typed in lower case below, so redeeming has to
		// match without regard to case.
		Server.Edit(s => s.contentCodes["WELCOME"] = new ContentCodeRecord { json = "{\"rewards\":[{\"type\":\"Coins\",\"amount\":500},{\"type\":\"Gems\",\"amount\":5}]}" });
		// Balances are read first so the check holds whatever the starting amounts: for example,
		// 1000 coins and 10 gems must become 1500 and 15.
		int coins = PlayerCurrency.Instance.Coins.Value, gems = PlayerCurrency.Instance.Gems.Value;
		Type("ContentCodePanel.Show");
		Type("type codeInput welcome");
		Type("ContentCodePanel.ButtonEvent_RedeemCode");
		Assert.True(Until(() => Seen.Contains("description: Code redeemed, enjoy your rewards!")));
		Assert.Equal((coins + 500, gems + 5), (PlayerCurrency.Instance.Coins.Value, PlayerCurrency.Instance.Gems.Value));
		// The sending indicator must be off again once the answer is shown.
		Assert.False(Panel<ContentCodePanel>().Get<GameObject>("sendingGroup").activeSelf);
		// Redeeming again without retyping sends the same code, which is refused as already used.
		Type("ContentCodePanel.ButtonEvent_RedeemCode");
		Assert.True(Until(() => Seen.Contains("description: You have already redeemed this code.")));
		Type("type codeInput NOSUCHCODE");
		Type("ContentCodePanel.ButtonEvent_RedeemCode");
		Assert.True(Until(() => Seen.Contains("description: Code is invalid, please check code and try again.")));
		// Neither the repeat nor the unknown code adds coins, so the total stays at the first
		// grant.
		Assert.Equal(coins + 500, PlayerCurrency.Instance.Coins.Value);
	}

	[Fact]
	public void NotificationsAcceptedScheduleTheRemindersAndTheNextVisitAndTheSettingsTurnThemOff()
	{
		Boot();
		// The next cat visit over an hour away (the debug menu's visit timer).
		Type("HUDPanel.ShowSettingsPanel");
		Type("SettingsPanel.OnDebugPressed");
		Type("Force visit timer");
		Type("NotificationsPanel.Show");
		Type("NotificationsPanel.OnOkPressed");
		Assert.True(MKPlayerPrefs.GetBool("Notifications_Active"));
		// Each listed id needs its own scheduled line; KittyVisiting is among them because the
		// visit timer was forced first.
		foreach (int id in new[] { 11, 12, 13, 18, 30, (int)NotificationID.KittyVisiting })
			Assert.Contains(Seen, line => line.StartsWith("notification " + id + " scheduled"));
		Type("SettingsPanel.NotificationButtonPressed");
		// The default of true means this passes only when false is stored.
		Assert.False(MKPlayerPrefs.GetBool("Notifications_Active", true));
	}

	[Fact]
	public void ClosingTheLevelUpAtARateLevelAsksForARatingUntilThePlayerRates()
	{
		Boot();
		// Levels up through the debug menu, closing each level's panel: the seventh asks for a rating.
		for (int level = 2; level <= 7; level++)
		{
			// Checked before each level-up, so the rating panel cannot have appeared before level
			// 7.
			Assert.DoesNotContain("panel shown: RateUsPanel", Seen);
			Type("SettingsPanel.OnDebugPressed");
			Type("Level Up");
			// The failure message names the level being reached.
			Assert.True(Until(() => PanelManager.Instance.IsPanelActive<LevelUpPanel>()), "level " + level);
			Type("back");
			// Level 6's moment offers Tipple.
			if (level == 6)
			{
				Assert.True(Until(() => PanelManager.Instance.IsPanelActive<SpecialCatPanel>()));
				Type("back");
			}
		}
		Assert.Equal(7, PlayerLevel.Instance.Level.Value);
		Assert.Contains("panel shown: RateUsPanel", Seen);
		Type("RateUsPanel.OnLaterPressed");
		// Later leaves the prompt allowed: ShowIfPossible still returns true.
		Assert.True(Panel<RateUsPanel>().ShowIfPossible());
		Type("RateUsPanel.OnSurePressed");
		Assert.Contains(Seen, line => line.StartsWith("open URL market://details?id="));
		// Once Sure has opened the store page, the prompt is no longer offered.
		Assert.False(Panel<RateUsPanel>().ShowIfPossible());
	}

	[Fact]
	public void TheDrawersLinksOpenTheirPages()
	{
		Boot();
		Type("SlidingDrawer.OnFacebookLike");
		Type("SlidingDrawer.OnInstagramFollow");
		// Each drawer link must appear as an open URL line for its own site.
		Assert.Contains(Seen, line => line.StartsWith("open URL https://www.facebook.com/"));
		Assert.Contains(Seen, line => line.StartsWith("open URL https://www.instagram.com/"));
	}
}
