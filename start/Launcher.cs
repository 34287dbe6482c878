// The engine's part for this game: the start-up hooks, the two scenes, taps by name, and the screen told as lines.
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Start
{
	public static class Launcher
	{
		/// <summary>What the screen showed since Boot, one line per change ("scene: Home", "tap Play", "house state: GameState", ...).</summary>
		public static readonly List<string> Seen = new List<string>();

		private static readonly Dictionary<TMPro.TMP_Text, string> texts = new Dictionary<TMPro.TMP_Text, string>();
		private static DateTime buttonsShownAt;
		private static string scene, buttons, state, user;

		/// <summary>Runs the start-up hooks, registers scene 0 (the splash) and scene 1 (Home), and loads scene 0.</summary>
		public static void Boot()
		{
			Seen.Clear();
			texts.Clear();
			scene = buttons = state = user = null;
			EngineHost.RunInitializeHooks(typeof(MinoLio).Assembly, typeof(HouseController).Assembly);
			if (!HarmonyLib.Harmony.HasAnyPatches("start"))
				new HarmonyLib.Harmony("start").Patch(typeof(StateMachine).GetMethod(nameof(StateMachine.ChangeState)),
					prefix: new HarmonyLib.HarmonyMethod(typeof(Launcher), nameof(StateChanging)));
			EngineHost.RegisterScene(0, "Splash", SplashScene.Build);
			EngineHost.RegisterScene(1, Utils.Scenes.Home, HomeScene.Build);
			SceneManager.LoadScene(0);
		}

		/// <summary>Taps the active object of that name as a finger would: press, release, click.</summary>
		public static void Click(string name)
		{
			GameObject target = GameObject.Find(name);
			Say(target == null ? "nothing named '" + name + "' on screen" : "tap " + name);
			if (target == null)
				return;
			var pointer = new PointerEventData(EventSystem.current);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerClickHandler);
		}

		/// <summary>
		/// Called after each frame: tells what changed on screen (the scene, the texts shown, the buttons one can tap)
		/// and the user signed in on the server; with auto, taps Accept, Play or Continue a second after
		/// the buttons change.
		/// </summary>
		public static void AfterFrame(bool auto)
		{
			Show(ref scene, SceneManager.GetActiveScene().name, "scene: ");
			foreach (var text in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
				if (!string.IsNullOrEmpty(text.text) && (!texts.TryGetValue(text, out string was) || was != text.text))
					Say(text.name + ": " + (texts[text] = text.text));
			string[] tappable = UnityEngine.Object.FindObjectsOfType<KittyButton>().Where(b => b.Interactable).Select(b => b.name).ToArray();
			if (string.Join(", ", tappable) != buttons)
				buttonsShownAt = DateTime.UtcNow;
			Show(ref buttons, string.Join(", ", tappable), "buttons: ");
			Show(ref user, MKUserID.CurrentUser?.userId, "user on the server: ");
			// As a player would: reads the screen for a second of the clock on the wall, then taps.
			string next = new[] { "Accept", "Play", "Continue" }.FirstOrDefault(tappable.Contains);
			if (auto && next != null && DateTime.UtcNow - buttonsShownAt >= TimeSpan.FromSeconds(1))
			{
				Click(next);
				buttonsShownAt = DateTime.MaxValue;
			}
		}

		/// <summary>Runs before each StateMachine.ChangeState: the house's states, each one as it is entered.</summary>
		private static void StateChanging(StateMachine __instance, TorvaRa.IState newState)
		{
			if (HouseController.Instance != null && __instance == HouseController.Instance.StateMachine)
				Show(ref state, newState.GetType().Name, "house state: ");
		}

		private static void Show(ref string last, string now, string what)
		{
			if (now == last)
				return;
			last = now;
			if (!string.IsNullOrEmpty(now))
				Say(what + now);
		}

		private static void Say(string line)
		{
			Seen.Add(line);
			Console.WriteLine("[start] " + line);
		}
	}
}
