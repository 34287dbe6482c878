// Stand-in for the Unity engine's GameObject: no registry serves Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>A named node of the scene: a Transform plus components, active or not.</summary>
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		/// <summary>The scene of a root object (its children follow the root).</summary>
		internal SceneData sceneData = SceneManager.active;
		private bool active = true;

		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public Transform transform { get; private set; }
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			EngineHost.objects.Add(this);
			transform = (Transform)Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
			foreach (var type in components)
				AddComponent(type);
		}

		public bool activeSelf => active;

		public bool activeInHierarchy => active && (transform.parentTransform is Transform p ? p.gameObject.activeInHierarchy : sceneData != SceneManager.assets);

		/// <summary>OnEnable (and Awake the first time) or OnDisable run on the objects below whose state changes.</summary>
		public void SetActive(bool value)
		{
			if (active == value)
				return;
			bool was = activeInHierarchy;
			active = value;
			EngineHost.ActiveChanged(this, was);
		}

		internal void SetActiveRaw(bool value) => active = value;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>Adds the [RequireComponent] types first; Awake and OnEnable run at once on an active object.</summary>
		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (typeof(Component).IsAssignableFrom(r.m_Type0) && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(transform))
					transform = transform.ReplaceWith((Transform)Attach(type));
				return transform;
			}
			var c = Attach(type);
			SerializedFields.FillNulls(c);
			EngineHost.Wake(c);
			return c;
		}

		internal Component Attach(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			comps.Add(c);
			EngineHost.components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in comps)
				if (c is T t)
					return t;
			return default;
		}

		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

		public bool CompareTag(string tag) => this.tag == tag;

		/// <summary>Calls the named method, of any visibility, on every component of this object.</summary>
		public void SendMessage(string methodName)
		{
			foreach (var c in comps.ToArray())
				EngineHost.Send(c, methodName);
		}

		internal Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			foreach (var c in InChildren(includeInactive))
				if (c is T t)
					return t;
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(includeInactive).OfType<T>().ToArray();

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (var t = transform; t != null; t = t.parentTransform)
				if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is T c)
					return c;
			return default;
		}

		/// <summary>Depth first, this object first; inactive objects only when asked.</summary>
		private IEnumerable<Component> InChildren(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			foreach (var c in comps.ToArray())
				yield return c;
			foreach (var child in transform.children.ToArray())
				foreach (var c in child.gameObject.InChildren(includeInactive))
					yield return c;
		}

		/// <summary>The first active object of that name.</summary>
		public static GameObject Find(string name) => EngineHost.objects.FirstOrDefault(go => !go.destroyed && go.name == name && go.activeInHierarchy);
	}
}
