// Stand-in for the Unity engine's Object: no registry serves Unity.
using System;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2 }

	/// <summary>Base of what the engine owns. A destroyed object compares equal to null.</summary>
	public partial class Object
	{
		private string objectName = "";
		internal bool destroyed, destroyQueued;

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get => this is Component c ? c.gameObject.name : objectName;
			set
			{
				if (this is Component c)
					c.gameObject.name = value;
				else
					objectName = value;
			}
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

		/// <summary>The object goes at the end of the frame: OnDisable, OnDestroy, then it equals null.</summary>
		public static void Destroy(Object obj)
		{
			if (obj == null || obj.destroyQueued)
				return;
			obj.destroyQueued = true;
			EngineHost.pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
					EngineHost.Deactivate(go);
				go.transform.Detach();
				Kill(go);
			}
			else if (obj is Transform)
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			else if (obj is Component c)
			{
				EngineHost.Sleep(c);
				if (c.awoken)
					EngineHost.Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.comps.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		private static void Kill(GameObject go)
		{
			foreach (var c in go.comps.ToArray())
			{
				(c as MonoBehaviour)?.StopAllCoroutines();
				if (c.awoken)
					EngineHost.Send(c, "OnDestroy");
				c.destroyed = true;
			}
			foreach (var child in go.transform.children.ToArray())
				Kill(child.gameObject);
			go.destroyed = true;
		}

		/// <summary>Moves the object's root out of its scene, so scene loads keep it.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.sceneData = SceneManagement.SceneManager.dontDestroy;
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

		/// <summary>Components on active objects, in creation order.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object =>
			EngineHost.components.Where(c => !c.destroyed && c.gameObject.activeInHierarchy).OfType<T>().ToArray();
	}
}
