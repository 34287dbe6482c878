// Stand-in for the Unity engine's Resources: no registry serves Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Assets by path: those given to EngineHost.RegisterResource, else files under Resources/ next to the program:
	/// path.json fills a ScriptableObject, path.txt, .json or .bytes makes a TextAsset. Loaded assets are kept.
	/// In an asset's JSON, a string where a field holds an engine object is that asset's Resources path, and
	/// "m_Script" names the asset's class when a reference asks for a base class. A sprite no file holds is blank.
	/// </summary>
	public static partial class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		internal static Object Load(string path, Type type)
		{
			if (EngineHost.resources.TryGetValue(path, out var asset))
				return type.IsInstanceOfType(asset) ? asset : asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
			asset = loaded.FirstOrDefault(p => p.Key.Item1 == path && type.IsInstanceOfType(p.Value) && p.Value != null).Value;
			if (asset != null)
				return asset;
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".json"))
			{
				var json = JObject.Parse(File.ReadAllText(file + ".json"));
				var script = (string)json["m_Script"];
				var created = script == null ? type : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).FirstOrDefault(t => t != null);
				if (created == null || created.IsAbstract || !type.IsAssignableFrom(created))
					return null;
				return ScriptableObject.Create(created, so =>
				{
					so.name = Path.GetFileName(path);
					loaded[(path, created)] = so;
					Fill(json, so);
				});
			}
			if (type.IsAssignableFrom(typeof(TextAsset)) && new[] { ".txt", ".json", ".bytes" }.FirstOrDefault(e => File.Exists(file + e)) is string ext)
			{
				asset = new TextAsset(File.ReadAllText(file + ext));
				asset.name = Path.GetFileName(path);
				return loaded[(path, typeof(TextAsset))] = asset;
			}
			// Missing art is a blank placeholder: a sprite asked for by a path that names one is a blank sprite.
			if (type == typeof(Sprite) && !path.EndsWith("/"))
			{
				asset = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
				asset.name = Path.GetFileName(path);
				return loaded[(path, type)] = asset;
			}
			return null;
		}

		/// <summary>Sets the target's fields from JSON as JsonUtility does, and its references to other assets from their paths.</summary>
		internal static void Fill(JObject json, object target)
		{
			JsonUtility.FromJsonOverwrite(json.ToString(), target);
			Link(json, target);
			SerializedFields.FillNulls(target);
		}

		private static void Link(JObject json, object target)
		{
			foreach (var field in SerializedFields.Of(target.GetType()))
			{
				if (!json.TryGetValue(field.Name, out var token))
					continue;
				Type type = field.FieldType, element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
				if (token.Type == JTokenType.String && typeof(Object).IsAssignableFrom(type))
					field.SetValue(target, Load((string)token, type));
				else if (token is JArray items && element != null && typeof(Object).IsAssignableFrom(element))
				{
					var list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
					for (int i = 0; i < items.Count; i++)
					{
						var item = items[i].Type == JTokenType.String ? Load((string)items[i], element) : null;
						if (type.IsArray)
							list[i] = item;
						else
							list.Add(item);
					}
					field.SetValue(target, list);
				}
				else if (token is JArray values && field.GetValue(target) is IList nested)
				{
					for (int i = 0; i < values.Count && i < nested.Count; i++)
					{
						if (values[i] is JObject o && nested[i] is object item)
						{
							Link(o, item);
							nested[i] = item;
						}
					}
				}
				else if (token is JObject inner && field.GetValue(target) is object value && !(value is Object))
				{
					Link(inner, value);
					field.SetValue(target, value);
				}
			}
		}

		/// <summary>The next Load reads the asset again.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
				loaded.Remove(key);
		}
	}
}
