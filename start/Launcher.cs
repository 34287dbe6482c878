// The engine's part for this game: the start-up hooks, the scenes, the player's taps, and the screen told as lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TorvaRa;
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
		/// <summary>The steps of a tap or drag still to come, one after each frame.</summary>
		private static readonly Queue<Action> gesture = new Queue<Action>();
		private static DateTime buttonsShownAt;
		private static string scene, buttons, state, user, view;
		private static PanelManager panels;

		/// <summary>Runs the start-up hooks, registers scene 0 (the splash) and scene 1 (Home), and loads scene 0.</summary>
		public static void Boot()
		{
			Seen.Clear();
			texts.Clear();
			gesture.Clear();
			scene = buttons = state = user = view = null;
			panels = null;
			EngineHost.DeviceEvent -= Say;
			EngineHost.DeviceEvent += Say;
			EngineHost.RunInitializeHooks(typeof(MinoLio).Assembly, typeof(HouseController).Assembly);
			if (!HarmonyLib.Harmony.HasAnyPatches("start"))
				new HarmonyLib.Harmony("start").Patch(typeof(StateMachine).GetMethod(nameof(StateMachine.ChangeState)),
					prefix: new HarmonyLib.HarmonyMethod(typeof(Launcher), nameof(StateChanging)));
			EngineHost.RegisterScene(0, "Splash", SplashScene.Build);
			EngineHost.RegisterScene(1, Utils.Scenes.Home, HomeScene.Build);
			EngineHost.RegisterScene(2, "FriendHouse", OtherScenes.FriendHouse);
			EngineHost.RegisterScene(3, Utils.Scenes.ToyHome, OtherScenes.ToyHome);
			EngineHost.RegisterScene(4, "RemoteDataReplace", OtherScenes.RemoteDataReplace);
			EngineHost.RegisterScene(5, "DeleteDataScene", OtherScenes.DeleteDataScene);
			SceneManager.LoadScene(0);
		}

		/// <summary>
		/// One line the player typed: "Type.Method" (or "Type[2].Method", "Type[text it shows].Method") calls that
		/// handler as a button bound to it would; "type NAME text" fills an input field; "back" presses the back
		/// key; "tap NAME" taps a thing in the world; "drag NAME onto NAME" drags one onto another; "swipe left"
		/// or "swipe right" swipes; "pan X Y", "pinch SCALE" and "rotate DEGREES" move the camera with fingers; any
		/// other line taps the UI object of that name.
		/// </summary>
		public static void Command(string line) => Logged(() => Run(line));

		/// <summary>A handler run as the engine runs a button's or an animation event's: what it throws is logged and the frame goes on.</summary>
		private static void Logged(Action handler)
		{
			try
			{
				handler();
			}
			catch (Exception e)
			{
				Debug.LogException(e is TargetInvocationException invoked ? invoked.InnerException : e);
			}
		}

		private static void Run(string line)
		{
			string[] words = line.Split(' ', 3);
			if (words[0] == "back")
			{
				Say("back key");
				EngineHost.PressKey(KeyCode.Escape);
			}
			else if (words[0] == "type" && words.Length == 3)
				TypeInto(words[1], words[2]);
			else if (words[0] == "tap" && words.Length > 1)
				WorldTap(line.Substring(4));
			else if (words[0] == "drag" && line.Contains(" onto "))
				Drag(line.Substring(5, line.IndexOf(" onto ") - 5), line.Substring(line.IndexOf(" onto ") + 6));
			else if (line == "swipe left" || line == "swipe right")
				Swipe(line == "swipe left" ? -1 : 1);
			else if ((words[0] == "pan" && words.Length == 3 || (words[0] == "pinch" || words[0] == "rotate") && words.Length == 2)
				&& words.Skip(1).All(w => float.TryParse(w, out _)))
				Gesture(words[0], words.Skip(1).Select(float.Parse).ToArray());
			else if (Regex.IsMatch(line, @"^\w+(\[[^\]]*\])?\.\w+$"))
				Handler(line);
			else
				Click(line);
		}

		/// <summary>Taps the active object of that name, or the text showing it (a debug menu entry), as a finger would: press, release, click.</summary>
		public static void Click(string name)
		{
			GameObject target = GameObject.Find(name) ?? UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().FirstOrDefault(t => t.text == name)?.gameObject;
			Say(target == null ? "nothing named '" + name + "' on screen" : "tap " + name);
			if (target == null)
				return;
			var pointer = new PointerEventData(EventSystem.current);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerClickHandler);
		}

		/// <summary>Calls a public parameterless method on the object of that type on screen (a panel not yet shown too).</summary>
		private static void Handler(string line)
		{
			int dot = line.LastIndexOf('.'), open = line.IndexOf('[');
			string typeName = line.Substring(0, open > 0 && open < dot ? open : dot), method = line.Substring(dot + 1);
			string pick = open > 0 && open < dot ? line.Substring(open + 1, line.LastIndexOf(']', dot) - open - 1) : null;
			Type[] types = new[] { typeof(HouseController).Assembly, typeof(PanelManager).Assembly }.SelectMany(a => a.GetTypes())
				.Where(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t)).ToArray();
			MethodInfo handler = types.Length == 1 ? types[0].GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null) : null;
			if (handler == null)
			{
				Say(types.Length == 1 ? "no handler " + line : "no type " + typeName);
				return;
			}
			Component[] onScreen = OnScreen(types[0]);
			if (onScreen.Length == 0 && typeof(Panel).IsAssignableFrom(types[0]) && PanelManager.Instance?.GetPanel(types[0]) is Panel panel)
				onScreen = new Component[] { panel };
			Component target = pick == null ? (onScreen.Length == 1 ? onScreen[0] : null)
				: int.TryParse(pick, out int i) ? onScreen.ElementAtOrDefault(i)
				: onScreen.FirstOrDefault(c => c.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text?.Contains(pick) == true));
			if (target == null)
			{
				Say(onScreen.Length == 0 ? "no " + typeName + " on screen" : "which " + typeName + "?");
				for (int n = 0; n < onScreen.Length; n++)
					Say(typeName + "[" + n + "]: " + string.Join(", ", onScreen[n].GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Where(t => t != "")));
				return;
			}
			Say(line);
			handler.Invoke(target, null);
		}

		private static Component[] OnScreen(Type type) => ((IEnumerable<Component>)typeof(UnityEngine.Object).GetMethod("FindObjectsOfType")
			.MakeGenericMethod(type).Invoke(null, null)).ToArray();

		/// <summary>Fills the input field of that name on screen, as the player's typing would.</summary>
		private static void TypeInto(string name, string text)
		{
			var field = OnScreen(typeof(TMPro.TMP_InputField)).Cast<TMPro.TMP_InputField>().FirstOrDefault(f => f.name == name);
			Say(field == null ? "no input field '" + name + "' on screen" : "type " + name + ": " + text);
			if (field != null)
				field.text = text;
		}

		/// <summary>
		/// A finger on the named thing in the world: down for a frame (OnMouseDown on what it touches), then up
		/// (OnMouseUp, the tap gesture) and lifted.
		/// </summary>
		private static void WorldTap(string name)
		{
			if (!ScreenPoint(name, out Vector2 at, out GameObject touched))
				return;
			Say("world tap " + name);
			EngineHost.Touch(at);
			touched?.SendMessage("OnMouseDown");
			gesture.Enqueue(() =>
			{
				touched?.SendMessage("OnMouseUp");
				touched?.SendMessage("OnMouseUpAsButton");
				TouchKit.Raise<TKTapRecognizer>(r => r.Tap(at));
				EngineHost.Touch(null);
			});
		}

		/// <summary>
		/// Drags the named thing onto another over a few frames: a finger on the first's own collider, through its drag
		/// handlers, released over the second's.
		/// </summary>
		private static void Drag(string from, string to)
		{
			if (!ScreenPoint(from, out Vector2 a, out _) || !ScreenPoint(to, out Vector2 b, out _))
				return;
			GameObject dragged = GameObject.Find(from).GetComponentsInChildren<Collider>().First(c => c.enabled).gameObject;
			Say("drag " + from + " onto " + to);
			var pointer = new PointerEventData(EventSystem.current) { position = a };
			EngineHost.Touch(a);
			ExecuteEvents.ExecuteHierarchy(dragged, pointer, ExecuteEvents.beginDragHandler);
			for (int step = 1; step <= 5; step++)
			{
				Vector2 at = Vector2.Lerp(a, b, step / 5f);
				gesture.Enqueue(() =>
				{
					EngineHost.Touch(pointer.position = at);
					ExecuteEvents.ExecuteHierarchy(dragged, pointer, ExecuteEvents.dragHandler);
				});
			}
			gesture.Enqueue(() =>
			{
				ExecuteEvents.ExecuteHierarchy(dragged, pointer, ExecuteEvents.endDragHandler);
				EngineHost.Touch(null);
			});
		}

		/// <summary>A finger swept across the middle of the screen, leftwards (-1) or rightwards (1): the swipe gesture.</summary>
		private static void Swipe(int direction)
		{
			Say(direction < 0 ? "swipe left" : "swipe right");
			var from = new Vector2(Screen.width / 2f - direction * 100, Screen.height / 2f);
			TouchKit.Raise<TKSwipeRecognizer>(r => r.Swipe(from, new Vector2(Screen.width / 2f + direction * 100, Screen.height / 2f)));
		}

		/// <summary>
		/// Fingers on the middle of the screen over a few frames: a pan by (x, y) pixels, a pinch by a scale (out when
		/// below 0) or a turn by degrees, then lifted.
		/// </summary>
		private static void Gesture(string kind, float[] by)
		{
			Say(kind + " " + string.Join(" ", by));
			Vector2 at = new Vector2(Screen.width, Screen.height) * 0.5f;
			Action move = kind == "pan" ? () => TouchKit.Raise<TKPanRecognizer>(r => r.Pan(at, new Vector2(by[0], by[1]) * 0.2f))
				: kind == "pinch" ? () => TouchKit.Raise<TKPinchRecognizer>(r => r.Pinch(at, by[0] * 0.2f))
				: () => TouchKit.Raise<TKRotationRecognizer>(r => r.Rotate(at, by[0] * 0.2f));
			Action lift = kind == "pan" ? () => TouchKit.Raise<TKPanRecognizer>(r => r.EndPan())
				: kind == "pinch" ? () => TouchKit.Raise<TKPinchRecognizer>(r => r.EndPinch()) : () => TouchKit.Raise<TKRotationRecognizer>(r => r.EndRotate());
			for (int step = 0; step < 5; step++)
				gesture.Enqueue(() =>
				{
					EngineHost.Touch(at);
					move();
				});
			gesture.Enqueue(() =>
			{
				lift();
				EngineHost.Touch(null);
			});
		}

		/// <summary>Where the main camera sees the named object's collider, and the object a ray from there first touches.</summary>
		private static bool ScreenPoint(string name, out Vector2 at, out GameObject touched)
		{
			at = default;
			touched = null;
			GameObject named = GameObject.Find(name);
			Collider collider = named?.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled);
			Camera camera = Camera.main;
			Vector3 p = collider != null && camera != null ? camera.WorldToScreenPoint(collider.bounds.center) : new Vector3(-1, -1, -1);
			if (p.z <= 0 || p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height)
			{
				Say(collider == null ? "nothing named '" + name + "' to touch" : name + " is not in view");
				return false;
			}
			// The player taps a part of it in view with no cat on that line (a cat before a room, or behind a suitcase, takes the tap).
			Bounds b = collider.bounds;
			var parts = named.GetComponentsInChildren<Collider>().Select(c => c.gameObject).ToList();
			var points = Enumerable.Range(0, 27).Select(i => camera.WorldToScreenPoint(b.center + Vector3.Scale(b.extents, new Vector3(i % 3 - 1, i / 3 % 3 - 1, i / 9 - 1) * 0.8f)))
				.Prepend(p).Where(q => q.z > 0 && q.x >= 0 && q.y >= 0 && q.x <= Screen.width && q.y <= Screen.height && parts.Contains(Touched(camera, q))).ToList();
			at = points.Where(q => !Physics.RaycastAll(camera.ScreenPointToRay(q), Mathf.Infinity, ~0)
				.Any(hit => hit.collider.GetComponentInParent<KittyController>() is KittyController cat && cat != named.GetComponentInParent<KittyController>())).Concat(points).DefaultIfEmpty(p).First();
			touched = Touched(camera, at);
			return true;
		}

		private static GameObject Touched(Camera camera, Vector3 at)
		{
			return Physics.Raycast(camera.ScreenPointToRay(at), out RaycastHit hit, Mathf.Infinity, ~(1 << LayerMask.NameToLayer("Ignore Raycast"))) ? hit.collider.gameObject : null;
		}

		/// <summary>
		/// Called after each frame: the next step of a gesture; tells what changed on screen (the scene, the panels,
		/// the texts shown, the buttons one can tap, the camera's view and room) and the user signed in on the server;
		/// with auto, taps Accept, Play or Continue a second after the buttons change.
		/// </summary>
		public static void AfterFrame(bool auto)
		{
			if (gesture.Count > 0)
				Logged(gesture.Dequeue());
			Show(ref scene, SceneManager.GetActiveScene().name, "scene: ");
			if (PanelManager.Instance != panels && (panels = PanelManager.Instance) != null)
			{
				panels.onPanelShown += p => Say("panel shown: " + p.GetType().Name);
				panels.onPanelHidden += p => Say("panel hidden: " + p.GetType().Name);
			}
			foreach (var text in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
				if (!string.IsNullOrEmpty(text.text) && (!texts.TryGetValue(text, out string was) || was != text.text))
					Say(text.name + ": " + (texts[text] = text.text));
			string[] tappable = UnityEngine.Object.FindObjectsOfType<KittyButton>().Where(b => b.Interactable).Select(b => b.name).ToArray();
			if (string.Join(", ", tappable) != buttons)
				buttonsShownAt = DateTime.UtcNow;
			Show(ref buttons, string.Join(", ", tappable), "buttons: ");
			Show(ref user, MKUserID.CurrentUser?.userId, "user on the server: ");
			Show(ref view, MasterCamera.Instance != null && HouseController.Instance != null
				? (MasterCamera.Instance.CurrentCamType + " " + HouseController.Instance.CurrentRoom?.RoomNumber).Trim() : null, "camera: ");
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
