// Stand-in for the Unity engine's player loop, the part that runs the game: no registry serves Unity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Does the engine's part: start-up hooks, the frame loop (Start, Update, coroutines, LateUpdate, end of frame,
	/// destruction), scene registration and assets built in code. Main thread only, except Post.
	/// </summary>
	public static partial class EngineHost
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		/// <summary>Above 0 while a scene or a copy is being built: Awake and OnEnable wait until it is complete.</summary>
		internal static int suspend;
		internal static bool inStep, inEndOfFrame;
		private static string dataPath;

		/// <summary>The persistent data folder: TORVARA_DATA, else PlayerData in the current directory.</summary>
		public static string DataPath
		{
			get
			{
				if (dataPath == null)
				{
					var env = Environment.GetEnvironmentVariable("TORVARA_DATA");
					dataPath = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "PlayerData") : env;
				}
				return dataPath;
			}
			set => dataPath = value;
		}

		/// <summary>When above 0, each frame advances the clocks by this many seconds instead of the real time passed.</summary>
		public static float FixedStep { get; set; }

		/// <summary>Set once the game has called Application.Quit: the frame loop's owner stops.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>What the device does outside the game's own screen: a URL opened, the app quit, a notification scheduled.</summary>
		public static event Action<string> DeviceEvent;

		public static void Tell(string what) => DeviceEvent?.Invoke(what);

		/// <summary>Presses the device's key: it is down for the next frame.</summary>
		public static void PressKey(KeyCode key) => Input.keysPressed.Add(key);

		/// <summary>Puts the finger down on a screen point, or moves it there; null lifts it (a release seen in the next frame).</summary>
		public static void Touch(Vector2? at)
		{
			Input.released |= at == null && Input.finger != null;
			Input.finger = at;
			if (at != null)
				Input.mousePosition = at.Value;
		}

		/// <summary>Runs the [RuntimeInitializeOnLoadMethod] static methods, BeforeSceneLoad ones first.</summary>
		public static void RunInitializeHooks(params Assembly[] assemblies)
		{
			var hooks = new List<(MethodInfo method, RuntimeInitializeLoadType when)>();
			foreach (var assembly in assemblies)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (var type in types.Where(t => !t.ContainsGenericParameters))
					foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a)
							hooks.Add((method, a.loadType));
			}
			foreach (var hook in hooks.OrderBy(h => h.when == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1))
			{
				try
				{
					hook.method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>build creates the scene's root objects when SceneManager loads the scene.</summary>
		public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.Register(buildIndex, name, build);

		/// <summary>
		/// Makes the asset Resources.Load returns for path. A GameObject becomes a prefab: out of the scenes,
		/// never updated (build it inactive, register it, then activate it, and its own Awake never runs).
		/// </summary>
		public static void RegisterResource(string path, Object asset)
		{
			resources[path] = asset;
			if ((asset as GameObject ?? (asset as Component)?.gameObject) is GameObject go)
			{
				go = go.transform.root.gameObject;
				bool was = go.activeInHierarchy;
				go.sceneData = SceneManager.assets;
				ActiveChanged(go, was);
			}
		}

		/// <summary>Sets an object's serialized fields from JSON as a scene file holds them: other assets by their Resources path.</summary>
		public static void Fill(Object target, string json) => Resources.Fill(Newtonsoft.Json.Linq.JObject.Parse(json), target);

		/// <summary>Queues a call for the main thread at the start of the next frame. Thread-safe.</summary>
		public static void Post(Action action) => posted.Enqueue(action);

		/// <summary>One frame: posted calls, scene loads, Start, Update, coroutines, LateUpdate, end of frame, destruction.</summary>
		public static void Step()
		{
			inStep = true;
			try
			{
				Time.Advance(FixedStep);
				Input.BeginFrame();
				for (int n = posted.Count; n > 0 && posted.TryDequeue(out var action); n--)
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				SceneManager.ProcessLoads();
				// What a loaded scene's Awake destroyed (a duplicate of a kept object) goes before its first Start.
				FlushDestroyed();
				for (int i = 0, n = components.Count; i < n; i++)
				{
					var c = components[i];
					if (c.live && !c.started && !c.destroyed)
					{
						c.started = true;
						Send(c, "Start");
					}
				}
				SendStarted("Update");
				RunCoroutines(false);
				SendStarted("LateUpdate");
				FlushDestroyed();
				inEndOfFrame = true;
				RunCoroutines(true);
				FlushDestroyed();
			}
			finally
			{
				inStep = inEndOfFrame = false;
			}
			components.RemoveAll(c => c.destroyed);
			objects.RemoveAll(o => o.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		/// <summary>Steps frames until done() or until timeoutSeconds have passed on both the game's unscaled clock and the wall clock.</summary>
		public static bool RunUntil(Func<bool> done, float timeoutSeconds)
		{
			float end = Time.unscaledTime + timeoutSeconds;
			var wall = Stopwatch.StartNew();
			while (!done())
			{
				if (Time.unscaledTime >= end && wall.Elapsed.TotalSeconds >= timeoutSeconds)
					return false;
				Step();
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Calls a message such as OnApplicationPause(true), OnApplicationFocus(false) or OnApplicationQuit on every component of the active objects.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (var c in components.ToArray())
				if (c.awoken && !c.destroyed && c.gameObject.activeInHierarchy)
					Send(c, message, args);
		}

		/// <summary>Destroys every object at once and clears scenes, queues, assets, clocks and FixedStep. Registered scenes stay.</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToArray())
				if (go.transform.parentTransform == null)
					Object.DestroyNow(go);
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			resources.Clear();
			Resources.loaded.Clear();
			while (posted.TryDequeue(out _)) { }
			suspend = 0;
			SceneManager.Reset();
			Time.Reset();
			FixedStep = 0;
			QuitRequested = false;
			Input.finger = null;
			Input.keysPressed.Clear();
		}

		private static void SendStarted(string message)
		{
			for (int i = 0, n = components.Count; i < n; i++)
				if (components[i].live && components[i].started && !components[i].destroyed)
					Send(components[i], message);
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			for (int i = 0, n = coroutines.Count; i < n; i++)
				if (coroutines[i].Ready(endOfFrame))
					coroutines[i].Advance();
		}

		internal static void FlushDestroyed()
		{
			while (pendingDestroy.Count > 0)
			{
				var batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in batch)
					Object.DestroyNow(o);
			}
		}

		/// <summary>Calls the named method, of any visibility, declared on the object's class or a base below the engine's own; logs what it throws.</summary>
		internal static void Send(Object target, string message, params object[] args)
		{
			var type = target.GetType();
			if (!messages.TryGetValue((type, message), out var method))
			{
				var argTypes = args.Select(a => a.GetType()).ToArray();
				for (var t = type; method == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, argTypes, null);
				messages[(type, message)] = method;
			}
			if (method == null)
				return;
			try
			{
				method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			if (go.activeInHierarchy == was)
				return;
			if (was)
				Deactivate(go);
			else
				Activate(go);
		}

		/// <summary>Awake (once) and OnEnable for the components of an object that became active, then its active children.</summary>
		internal static void Activate(GameObject go)
		{
			if (suspend > 0)
				return;
			foreach (var c in go.comps.ToArray())
				Wake(c);
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					Activate(child.gameObject);
		}

		internal static void Wake(Component c)
		{
			if (suspend > 0 || c.destroyed || !c.gameObject.activeInHierarchy)
				return;
			if (!c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake");
			}
			if (!c.live && !c.destroyed && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy)
			{
				c.live = true;
				Send(c, "OnEnable");
			}
		}

		/// <summary>OnDisable for the components of an object that became inactive, then its children; their coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.comps.ToArray())
				Sleep(c);
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					Deactivate(child.gameObject);
		}

		internal static void Sleep(Component c)
		{
			(c as MonoBehaviour)?.StopAllCoroutines();
			Disable(c);
		}

		internal static void Disable(Component c)
		{
			if (!c.live)
				return;
			c.live = false;
			Send(c, "OnDisable");
		}
	}
}
