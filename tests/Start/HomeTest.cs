using System;
using System.Collections.Generic;
using System.IO;
using MinoLioServer;
using Start;
using Tests.Networking;
using TorvaRa;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// The base of the job tests: the start run in-process against the stand-in server to the house's GameState (on a new
/// device, through the consent and the tutorial as --auto taps them), then lines typed as the player types them. What
/// the engine logs is kept in Log.
/// </summary>
public abstract class HomeTest : NetworkingTest, IDisposable
{
	private readonly StringWriter log = new StringWriter();
	private readonly TextWriter console = Console.Out;

	protected HomeTest(ServerFixture fixture) : base(fixture)
	{
		TorvaRa.Networking.UserData.MKUserData.DeleteAll(true);
		MKAdManager.SetAdAvailableForTest(false);
		UnityEngine.Purchasing.StandInStore.ClearPurchasesForTest();
		// A new device: no user signed in from an earlier test, none on the server for this device.
		typeof(MKUserID).GetProperty("CurrentUser").SetValue(null, null);
		Server.Edit(s => s.identifiers.Remove(MinoLioStandInServer.Key(UserDataSyncServiceIdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier)));
		EngineHost.FixedStep = 0.05f;
		Console.SetOut(log);
	}

	public void Dispose() => Console.SetOut(console);

	/// <summary>Everything the game and the start wrote since the test began.</summary>
	protected string Log => log.ToString();

	/// <summary>The start's screen lines since the last boot.</summary>
	protected static List<string> Seen => Launcher.Seen;

	/// <summary>
	/// Runs the start to the house's GameState with no panel open, through the consent and the tutorial on a new device;
	/// prefs set before it are what the device held.
	/// </summary>
	protected static void Boot()
	{
		Launcher.Boot();
		Assert.True(Until(() => Seen.Contains("house state: GameState") && MKPlayerPrefs.HasKey("Completed_Moment_Groups_WelcomeFTU")
			&& PanelManager.Instance.GetActivePanel() == null, 30f));
	}

	/// <summary>A line typed as the player types it, then a few frames.</summary>
	protected static void Type(string line)
	{
		Launcher.Command(line);
		Frames(3);
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.Step();
			Launcher.AfterFrame(true);
		}
	}

	/// <summary>Frames until done, the start telling the screen after each (and tapping Accept, Play or Continue as --auto does).</summary>
	protected static bool Until(Func<bool> done, float seconds = 10f)
	{
		return EngineHost.RunUntil(() =>
		{
			Launcher.AfterFrame(true);
			return done();
		}, seconds);
	}

	protected static T Panel<T>() where T : Panel => PanelManager.Instance.GetPanel<T>();
}
