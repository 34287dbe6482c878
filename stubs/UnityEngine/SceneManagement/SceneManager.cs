// Stand-in for the Unity engine's SceneManager and Scene: no registry serves Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	internal sealed class SceneData
	{
		internal string name;
		internal int buildIndex = -1;
		internal bool loaded;
	}

	public partial struct Scene
	{
		internal SceneData data;

		public string name => data?.name;
		public int buildIndex => data?.buildIndex ?? -1;
		public bool isLoaded => data != null && data.loaded;

		public GameObject[] GetRootGameObjects()
		{
			var scene = data;
			// Returns roots even for a scene that is not loaded; Unity throws for one.
			return EngineHost.objects.Where(go => !go.destroyed && go.transform.parentTransform == null && go.sceneData == scene).ToArray();
		}
	}

	/// <summary>
	/// Loads the scenes registered with EngineHost.RegisterScene, at the start of the next frame: every object not kept by
	/// DontDestroyOnLoad is destroyed, the scene's build runs, its objects get Awake and OnEnable, then sceneLoaded is raised.
	/// </summary>
	public static partial class SceneManager
	{
		private sealed class Entry
		{
			internal int index;
			internal string name;
			internal Action build;
		}

		private static readonly List<Entry> registered = new List<Entry>();
		private static readonly List<(Entry entry, AsyncOperation op)> queue = new List<(Entry, AsyncOperation)>();
		private static readonly List<SceneData> loadedScenes = new List<SceneData>();
		internal static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad", loaded = true };
		internal static readonly SceneData assets = new SceneData { name = "" };
		internal static SceneData active;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager() => Reset();

		public static int sceneCount => loadedScenes.Count;
		public static Scene GetActiveScene() => new Scene { data = active };
		public static Scene GetSceneAt(int index) => new Scene { data = loadedScenes[index] };

		public static void LoadScene(int sceneBuildIndex) => Enqueue(Find(e => e.index == sceneBuildIndex, "#" + sceneBuildIndex), null);
		public static void LoadScene(string sceneName) => Enqueue(Find(e => e.name == sceneName, sceneName), null);

		/// <summary>Progress reaches 0.9 on the next frame; the scene loads on a frame when allowSceneActivation is true.</summary>
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Enqueue(Find(e => e.index == sceneBuildIndex, "#" + sceneBuildIndex), new AsyncOperation());

		private static Entry Find(Func<Entry, bool> match, string what)
		{
			var entry = registered.FirstOrDefault(match);
			if (entry == null)
				Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been registered.");
			return entry;
		}

		private static AsyncOperation Enqueue(Entry entry, AsyncOperation op)
		{
			if (entry == null)
				return null;
			queue.Add((entry, op));
			return op;
		}

		internal static void Register(int buildIndex, string name, Action build)
		{
			registered.RemoveAll(e => e.index == buildIndex);
			registered.Add(new Entry { index = buildIndex, name = name, build = build });
		}

		internal static void ProcessLoads()
		{
			while (queue.Count > 0)
			{
				var (entry, op) = queue[0];
				if (op != null && op.progress < 0.9f)
				{
					op.progress = 0.9f;
					return;
				}
				if (op != null && !op.allowSceneActivation)
					return;
				queue.RemoveAt(0);
				Load(entry);
				op?.SetDone();
			}
		}

		private static void Load(Entry entry)
		{
			foreach (var go in EngineHost.objects.ToArray())
				if (!go.destroyed && go.transform.parentTransform == null && go.sceneData != dontDestroy && go.sceneData != assets)
					Object.DestroyNow(go);
			foreach (var s in loadedScenes)
				s.loaded = false;
			loadedScenes.Clear();
			// Each load here replaces every loaded scene, and sceneLoaded always reports Single;
			// there is no additive loading as in Unity.
			var scene = new Scene { data = active = new SceneData { name = entry.name, buildIndex = entry.index, loaded = true } };
			loadedScenes.Add(active);
			EngineHost.suspend++;
			try
			{
				entry.build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				EngineHost.suspend--;
			}
			foreach (var root in scene.GetRootGameObjects())
				EngineHost.Activate(root);
			try
			{
				sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static void Reset()
		{
			queue.Clear();
			loadedScenes.Clear();
			loadedScenes.Add(active = new SceneData { name = "", loaded = true });
			sceneLoaded = null;
		}
	}
}
