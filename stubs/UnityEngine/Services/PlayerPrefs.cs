// Stand-in for the Unity engine's PlayerPrefs: no registry serves Unity.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Int, float and string values kept in PlayerPrefs.json under EngineHost.DataPath. The file is read on
	/// first use and again whenever DataPath has changed (unsaved values of the old path are dropped, as when
	/// a player is killed); Save, Application.Quit and the end of the process write it.
	/// </summary>
	public static partial class PlayerPrefs
	{
		private static Dictionary<string, object> values;
		private static string loadedFrom;

		// The player writes its prefs when it quits.
		static PlayerPrefs() => System.AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (values != null) Save(); };

		private static string FilePath => Path.Combine(EngineHost.DataPath, "PlayerPrefs.json");

		private static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = new Dictionary<string, object>();
					loadedFrom = path;
					if (File.Exists(path))
					{
						// Integers come back as long and reals as double.
						foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)))
						{
							values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : (object)(string)pair.Value;
						}
					}
				}
				return values;
			}
		}

		public static void SetInt(string key, int value) => Values[key] = value;
		public static void SetFloat(string key, float value) => Values[key] = value;
		public static void SetString(string key, string value) => Values[key] = value ?? string.Empty;

		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) => Values.Remove(key);
		public static void DeleteAll() => Values.Clear();

		public static void Save()
		{
			string json = JsonConvert.SerializeObject(Values, Formatting.Indented);
			Directory.CreateDirectory(EngineHost.DataPath);
			File.WriteAllText(FilePath, json);
		}
	}
}
