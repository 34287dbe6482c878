using System.Linq;
using MinoLioServer;
using Start;
using Tests.Networking;
using TorvaRa;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// The start's own path, in-process against the stand-in server: splash, consent, loading, Play, Home and the
/// house start-up states to GameState, the user created at the tutorial's end; started again, it asks no
/// consent and recovers that user.
/// </summary>
public class StartTests : NetworkingTest
{
	public StartTests(ServerFixture fixture) : base(fixture) { }

	static void RunToGameStateSignedIn(bool newPlayer)
	{
		Launcher.Boot();
		if (newPlayer)
			HomeTest.PlayTutorial();
		Assert.True(EngineHost.RunUntil(() =>
		{
			Launcher.AfterFrame(true);
			// On a later run the living room's cat has earned passive rewards: the player collects them.
			if (Object.FindObjectOfType<PassiveRewards>() != null)
				Launcher.Command("PassiveRewards.OnDismiss");
			return Launcher.Seen.Contains("house state: GameState") && MKUserID.CurrentUser != null;
		}, 30f));
	}

	[Fact]
	public void StartsToTheHouseGameStateWithAUserCreatedOnceAndAsksConsentOnce()
	{
		// A new device: no prefs and no user in this process, none on the server for this device.
		TorvaRa.Networking.UserData.MKUserData.DeleteAll(true);
		typeof(MKUserID).GetProperty("CurrentUser").SetValue(null, null);
		string deviceKey = MinoLioStandInServer.Key(UserDataSyncServiceIdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier);
		Server.Edit(s => s.identifiers.Remove(deviceKey));
		EngineHost.FixedStep = 0.05f;
		RunToGameStateSignedIn(true);
		string[] milestones = { "scene: Splash", "buttons: Accept, Decline, Support", "tap Accept", "Loading: 100%", "tap Play", "house state: LoadingState",
			"scene: Home", "house state: MinoLioInitializeState", "house state: PassiveRewardsState", "house state: DailyRewardsState",
			"house state: SpecialOfferState", "house state: ProcessPendingRewardsState", "house state: IAPSpecialsState", "house state: GameState" };
		Assert.Equal(milestones, Launcher.Seen.Where(milestones.Contains).Distinct());
		Assert.True(MKPlayerPrefs.GetBool("PlayerManager_GDPR", false));
		// The end of the tutorial creates the user.
		string userId = MKUserID.CurrentUser.userId;
		Assert.Contains("user on the server: " + userId, Launcher.Seen);
		Assert.Equal(userId, Server.State.identifiers[deviceKey]);

		EngineHost.Reset();
		typeof(MKUserID).GetProperty("CurrentUser").SetValue(null, null);
		RunToGameStateSignedIn(false);
		Assert.DoesNotContain("tap Accept", Launcher.Seen);
		Assert.Contains("tap Play", Launcher.Seen);
		Assert.Equal(userId, MKUserID.CurrentUser.userId);
		// Prefs saved once the user is known reach the server, with those kept from before.
		Assert.True(EngineHost.RunUntil(() => Server.State.userData.TryGetValue(userId, out var saved) && saved.data.HasKey("PlayerManager_GDPR"), 10f));
	}
}
