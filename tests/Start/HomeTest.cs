using System;
using System.Collections.Generic;
using System.IO;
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
/// The base of the job tests: the start run in-process against the stand-in server to the house's GameState past the
/// tutorial (typed once per test run, later boots from that device's saved prefs), then lines typed as the player types
/// them. What the engine logs is kept in Log.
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
	/// The tutorial as a new player types it (dialogues are continued as --auto does): each line once the screen has
	/// told what it waits for since the line before.
	/// </summary>
	public static readonly (string waitFor, string line)[] Tutorial =
	{
		("panel shown: ChooseCatPanel", "ChooseCatCell[Boots].OnAdopt"),
		("panel shown: AdoptedKittyPanel", "AdoptedKittyPanel.OnClose"),
		("house state: FurniturePlacementState", "FurniturePurchasePopup.OnConfirmPurchase"),
		("panel hidden: DialoguePanel", "HUDPanel.ConfirmFurniturePressed"),
		("panel hidden: DialoguePanel", "HUDPanel.ShowTreatsPanel"),
		("panel shown: InventoryPanel", "InventoryTreatsCell[Cookie].OnCellSelected"),
		("panel shown: SelectCatPanel", "tap Boots(Clone)"),
		("panel shown: DailyRewardsPanel", "DailyRewardsPanel.OnCollect"),
		("panel shown: UnlockSpecialPanel", "UnlockSpecialPanel.OnAddToHouse"),
		("panel hidden: DailyRewardsPanel", "tap R01"),
		("house state: FurniturePlacementState", "HUDPanel.ConfirmFurniturePressed"),
		("panel shown: NotificationsPanel", "NotificationsPanel.OnOkPressed"),
		("panel shown: VisitingPanel", "VisitingPanel.OnGo"),
		("camera: Kitty R01", "AlertPopup.OnSelect"),
		("panel shown: ProfilePanel", "ProfilePanel.OnAddToCollection"),
	};

	/// <summary>The tutorial's lines typed in turn, from the start on a new device to its last dialogue.</summary>
	public static void PlayTutorial()
	{
		int from = 0;
		foreach (var (waitFor, line) in Tutorial)
		{
			Assert.True(Until(() => Seen.IndexOf(waitFor, from) >= 0), "waiting for " + waitFor + ": " + string.Join("\n", Seen.Skip(from)));
			from = Seen.Count;
			Type(line);
		}
	}

	/// <summary>The data folder of a device that played the tutorial to its last dialogue, kept for the later boots.</summary>
	private static string tutorialDevice;

	/// <summary>
	/// Runs the start to the house's GameState past the tutorial with no panel open. The first boot of the run plays the
	/// tutorial on a new device and keeps the device's data at its last dialogue; later boots start from a copy of it,
	/// as that player coming back, and see the last dialogue. A cat visit due on the way is closed.
	/// </summary>
	protected static void Boot()
	{
		if (tutorialDevice != null)
		{
			EngineHost.DataPath = Path.Combine(EngineHost.DataPath, "device");
			Directory.CreateDirectory(EngineHost.DataPath);
			File.Copy(Path.Combine(tutorialDevice, "PlayerPrefs.json"), Path.Combine(EngineHost.DataPath, "PlayerPrefs.json"));
			// A new process of that player reads its tracked keys and pending changes again.
			var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
			typeof(TorvaRa.Networking.UserData.MKUserData).GetField("initialized", statics).SetValue(null, false);
			typeof(TorvaRa.Networking.UserData.MKUserData).GetMethod("Initialize", statics).Invoke(null, null);
		}
		Launcher.Boot();
		if (tutorialDevice == null)
		{
			PlayTutorial();
			Assert.True(Until(() => MKPlayerPrefs.GetBool("Completed_Moments_IntroCatVisit")));
			MKPlayerPrefs.Save();
			tutorialDevice = Directory.CreateDirectory(EngineHost.DataPath + "-tutorial").FullName;
			File.Copy(Path.Combine(EngineHost.DataPath, "PlayerPrefs.json"), Path.Combine(tutorialDevice, "PlayerPrefs.json"));
			Assert.True(Until(() => MKPlayerPrefs.HasKey("Completed_Moment_Groups_WelcomeFTU")));
			Type("InventoryCatCollectionPanel.Hide");
		}
		Assert.True(Until(() =>
		{
			if (PanelManager.Instance?.GetActivePanel() is VisitingPanel)
				Type("VisitingPanel.Hide");
			return Seen.Contains("house state: GameState") && MKPlayerPrefs.HasKey("Completed_Moment_Groups_WelcomeFTU")
				&& PanelManager.Instance.GetActivePanel() == null && KittySpawner.Instance.SpawnTimeSpan() > TimeSpan.Zero;
		}, 30f), string.Join("\n", Seen.Where(line => !line.StartsWith("randomKittyTime")).TakeLast(30)));
		// The next visit (a minute apart by the wall clock) ten minutes off, so that none comes between a test's lines; a
		// test that wants one brings it due.
		KittySpawner.Instance.SetSpawnTimeExplicitly(DateTime.Now.AddMinutes(10));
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
