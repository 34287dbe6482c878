// Stand-in for the Unity engine's Instantiate and its field serialisation rules: no registry serves Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public partial class Object
	{
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Clone(original, parent, instantiateInWorldSpace, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));

		/// <summary>
		/// Deep copy of the original's whole object tree, or of the object alone when it is not on one.
		/// References into the copied tree point at the copies; Awake and OnEnable run once it is complete.
		/// </summary>
		private static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var copy = (Object)SerializedFields.New(original.GetType());
				map[original] = copy;
				SerializedFields.CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					EngineHost.Send(copy, "Awake");
					EngineHost.Send(copy, "OnEnable");
				}
				return copy;
			}
			GameObject clone;
			EngineHost.suspend++;
			try
			{
				clone = CloneTree(source, map);
				foreach (var pair in map)
					if (pair.Key is Component && !(pair.Key is Transform))
						SerializedFields.CopyFields(pair.Key, pair.Value, map);
				clone.name = source.name + "(Clone)";
				Transform t = clone.transform, s = source.transform;
				if (parent == null || worldSpace)
				{
					t.position = s.position;
					t.rotation = s.rotation;
				}
				if (parent != null)
					t.SetParent(parent, worldSpace);
				if (pose.HasValue)
				{
					t.position = pose.Value.position;
					t.rotation = pose.Value.rotation;
				}
			}
			finally
			{
				EngineHost.suspend--;
			}
			if (clone.activeInHierarchy)
				EngineHost.Activate(clone);
			return original is Component oc ? map[oc] : clone;
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
			go.SetActiveRaw(source.activeSelf);
			go.layer = source.layer;
			go.tag = source.tag;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.CopyFrom(source.transform);
			foreach (var c in source.comps)
			{
				if (c is Transform)
					continue;
				var copy = go.Attach(c.GetType());
				map[c] = copy;
				if (c is Behaviour b)
					((Behaviour)copy).SetEnabledRaw(b.enabled);
			}
			foreach (var child in source.transform.children)
				CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}
	}

	/// <summary>
	/// The engine's field rules: public or [SerializeField] instance fields, not readonly or [NonSerialized];
	/// every field of the stand-ins' own classes. Values: objects by reference, strings, primitives, structs,
	/// one-dimensional arrays, List&lt;T&gt; and [Serializable] classes, depth at most 10.
	/// </summary>
	internal static class SerializedFields
	{
		private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Of(Type type)
		{
			if (cache.TryGetValue(type, out var fields))
				return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsStandIn(t)))
						list.Add(f);
			return cache[type] = list.ToArray();
		}

		private static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
			|| t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);

		private static bool IsStandIn(Type t) => t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins";

		private static bool IsSerializableClass(Type t) => t.IsClass && t.IsSerializable && !t.IsAbstract
			&& !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

		private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in Of(source.GetType()))
				if (TryCopy(f.GetValue(source), map, depth, out var value))
					f.SetValue(target, value);
		}

		private static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			// Every value type is copied whole here, and a null stays null. Unity copies only
			// [Serializable] structs and leaves other struct fields at their default. It also
			// gives a null [Serializable] class field a new instance.
			if (value is null || value is string || value.GetType().IsValueType)
				return true;
			if (value is Object o)
			{
				if (map.TryGetValue(o, out var mapped))
					copy = mapped;
				return true;
			}
			var type = value.GetType();
			if (depth >= 10 || value is Delegate)
				return false;
			// Nested collections, such as a List of Lists or an array of arrays, are copied here
			// too, unlike Unity, which does not serialize them.
			if (value is IList items && (type.IsArray && type.GetArrayRank() == 1 || IsList(type)))
			{
				var list = type.IsArray ? Array.CreateInstance(type.GetElementType(), items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++)
				{
					if (!TryCopy(items[i], map, depth + 1, out var item))
						return false;
					if (type.IsArray)
						list[i] = item;
					else
						list.Add(item);
				}
				copy = list;
				return true;
			}
			// The check is on the value's runtime type, so a field declared as a base class keeps
			// its subclass in the copy. Unity, without [SerializeReference], serializes by the
			// field's declared type.
			if (!IsSerializableClass(type))
				return false;
			copy = New(type);
			CopyFields(value, copy, map, depth + 1);
			return true;
		}

		/// <summary>As after loading: null strings, arrays, lists and [Serializable] classes in the game's fields become empty ones, nested ones too.</summary>
		internal static void FillNulls(object target, int depth = 0)
		{
			foreach (var f in Of(target.GetType()))
			{
				var t = f.FieldType;
				if (IsStandIn(f.DeclaringType) || t.IsValueType || depth >= 10)
					continue;
				object value = f.GetValue(target) ?? (t == typeof(string) ? "" : t.IsArray && t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0)
					: IsList(t) || IsSerializableClass(t) ? New(t) : null);
				if (value != null && IsSerializableClass(value.GetType()))
					FillNulls(value, depth + 1);
				else if (value is IList items && !(value is Array array && array.GetType().GetElementType().IsValueType))
					foreach (var item in items)
						if (item != null && IsSerializableClass(item.GetType()))
							FillNulls(item, depth + 1);
				f.SetValue(target, value);
			}
		}

	}
}
