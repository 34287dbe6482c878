// Stand-in for the Unity engine's JsonUtility: no registry serves Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// JSON through Newtonsoft with the engine's field rules: public fields and [SerializeField] non-public
	/// fields (not static, const, readonly or [NonSerialized]) whose type is a primitive, string, enum,
	/// [Serializable] class or struct, or a one-level array or List of those; no properties, no dictionaries.
	/// References to engine objects are left out (and left alone when overwriting). Enums are numbers.
	/// </summary>
	public static partial class JsonUtility
	{
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldRules(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) =>
			obj == null ? string.Empty : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);
		public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

		private sealed class FieldRules : DefaultContractResolver
		{
			public FieldRules() { IgnoreSerializableInterface = true; }

			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var fields = new List<MemberInfo>();
				var names = new HashSet<string>();
				// Most derived first; the engine's own object classes hold nothing serialized.
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineObject(t); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
							&& IsSerializable(f.FieldType, true) && names.Add(f.Name))
						{
							fields.Add(f);
						}
					}
				}
				return fields;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.PropertyName = member.Name;
				p.Readable = p.Writable = true;
				p.Ignored = false;
				return p;
			}

			/// <summary>Like the engine, builds a class that has no parameterless constructor without calling one.</summary>
			protected override JsonObjectContract CreateObjectContract(Type t)
			{
				JsonObjectContract c = base.CreateObjectContract(t);
				if (c.DefaultCreator == null && !t.IsAbstract && !t.IsInterface)
					c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				return c;
			}

			private static bool IsEngineObject(Type t) => t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t);

			private static bool IsSerializable(Type t, bool allowList)
			{
				if (t.IsPrimitive || t.IsEnum || t == typeof(string))
					return true;
				if (t.IsArray)
					return allowList && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					return allowList && IsSerializable(t.GetGenericArguments()[0], false);
				return !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
					&& !(t.Namespace ?? "").StartsWith("System") && t.IsDefined(typeof(SerializableAttribute), false);
			}
		}
	}
}
