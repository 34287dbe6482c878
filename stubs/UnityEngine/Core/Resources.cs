// Stand-in for the Unity engine's Resources: no registry serves Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Assets by path: those given to EngineHost.RegisterResource, else files under Resources/ next to the program:
	/// path.json fills a ScriptableObject, path.txt, .json or .bytes makes a TextAsset. Loaded assets are kept.
	/// </summary>
	public static partial class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		internal static Object Load(string path, Type type)
		{
			if (EngineHost.resources.TryGetValue(path, out var asset))
				return type.IsInstanceOfType(asset) ? asset : asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
			if (loaded.TryGetValue((path, type), out asset) && asset != null)
				return asset;
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && File.Exists(file + ".json"))
				asset = ScriptableObject.Create(type, so => JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), so));
			else if (type.IsAssignableFrom(typeof(TextAsset)) && new[] { ".txt", ".json", ".bytes" }.FirstOrDefault(e => File.Exists(file + e)) is string ext)
				asset = new TextAsset(File.ReadAllText(file + ext));
			else
				return null;
			asset.name = Path.GetFileName(path);
			return loaded[(path, type)] = asset;
		}

		/// <summary>The next Load reads the asset again.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
				loaded.Remove(key);
		}
	}
}
