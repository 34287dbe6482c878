// The engine's part for this game: the start-up hooks, the two scenes, taps by name, and the screen told as lines.
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Start
{
	public static class Game
	{
		/// <summary>The house states seen, in order, one entry per change.</summary>
		public static readonly List<string> HouseStates = new List<string>();

		private static string scene, progress, buttons;

		/// <summary>Runs the start-up hooks, registers scene 0 (the splash) and scene 1 (Home), and loads scene 0.</summary>
		public static void Boot()
		{
			HouseStates.Clear();
			scene = progress = buttons = null;
			EngineHost.RunInitializeHooks(typeof(MinoLio).Assembly, typeof(HouseController).Assembly);
			EngineHost.RegisterScene(0, "Splash", SplashScene.Build);
			EngineHost.RegisterScene(1, Utils.Scenes.Home, HomeScene.Build);
			SceneManager.LoadScene(0);
		}

		/// <summary>Taps the active object of that name as a finger would: press, release, click.</summary>
		public static bool Click(string name)
		{
			GameObject target = GameObject.Find(name);
			if (target == null)
			{
				Console.WriteLine("[start] nothing named '" + name + "' on screen");
				return false;
			}
			Console.WriteLine("[start] tap " + name);
			var pointer = new PointerEventData(EventSystem.current);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerClickHandler);
			return true;
		}

		/// <summary>The names of the buttons one can tap now.</summary>
		public static string[] Buttons()
		{
			return UnityEngine.Object.FindObjectsOfType<KittyButton>().Where(b => b.Interactable).Select(b => b.name).ToArray();
		}

		public static string HouseState()
		{
			return HouseController.Instance != null ? HouseController.Instance.StateMachine?.GetCurrentState()?.GetType().Name : null;
		}

		/// <summary>Tells what changed on screen since the last frame: the scene, the loading label, the buttons, the house state.</summary>
		public static void Watch()
		{
			Show(ref scene, SceneManager.GetActiveScene().name, "scene");
			Show(ref progress, SplashScene.Progress != null ? SplashScene.Progress.text : null, "loading");
			Show(ref buttons, string.Join(", ", Buttons()), "buttons");
			string state = HouseState();
			if (state != null && state != HouseStates.LastOrDefault())
			{
				HouseStates.Add(state);
				Console.WriteLine("[start] house state: " + state);
			}
		}

		private static void Show(ref string last, string now, string what)
		{
			if (now == last)
				return;
			last = now;
			if (!string.IsNullOrEmpty(now))
				Console.WriteLine("[start] " + what + ": " + now);
		}
	}
}
