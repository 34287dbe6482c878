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
/// house start-up states to GameState; started again, it asks no consent.
/// </summary>
public class StartTests : NetworkingTest
{
	public StartTests(ServerFixture fixture) : base(fixture) { }

	static void RunToGameState()
	{
		Launcher.Boot();
		Assert.True(EngineHost.RunUntil(() => { Launcher.AfterFrame(true); return Launcher.Seen.Contains("house state: GameState"); }, 30f));
	}

	[Fact]
	public void StartsToTheHouseGameStateAndAsksConsentOnce()
	{
		// A new device: no user in this process, none on the server for this device.
		typeof(MKUserID).GetProperty("CurrentUser").SetValue(null, null);
		string deviceKey = MinoLioStandInServer.Key(UserDataSyncServiceIdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier);
		Server.Edit(s => s.identifiers.Remove(deviceKey));
		EngineHost.FixedStep = 0.05f;
		RunToGameState();
		string[] milestones = { "scene: Splash", "buttons: Accept, Decline, Support", "tap Accept", "Loading: 100%", "tap Play", "scene: Home",
			"house state: LoadingState", "house state: MinoLioInitializeState", "house state: PassiveRewardsState", "house state: SpecialOfferState", "house state: GameState" };
		Assert.Equal(milestones, Launcher.Seen.Where(milestones.Contains).Distinct());
		Assert.True(MKPlayerPrefs.GetBool("PlayerManager_GDPR", false));
		// Below level 3, with the tutorial not done, the game only asks the server to recover a user: none is made.
		Assert.Null(MKUserID.CurrentUser);
		Assert.False(Server.State.identifiers.ContainsKey(deviceKey));

		EngineHost.Reset();
		RunToGameState();
		Assert.DoesNotContain("tap Accept", Launcher.Seen);
		Assert.Contains("tap Play", Launcher.Seen);
	}
}
