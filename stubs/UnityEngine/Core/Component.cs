// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour, ScriptableObject and TextAsset: no registry serves Unity.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>A part of a GameObject.</summary>
	public partial class Component : Object
	{
		/// <summary>Awake delivered; OnEnable delivered and no OnDisable since; Start delivered.</summary>
		internal bool awoken, live, started;

		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public string tag
		{
			get => gameObject.tag;
			set => gameObject.tag = value;
		}

		public bool CompareTag(string tag) => gameObject.CompareTag(tag);

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
	}

	/// <summary>A component that can be switched off: only enabled ones on active objects get OnEnable and Update.</summary>
	public partial class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (value)
					EngineHost.Wake(this);
				else
					EngineHost.Disable(this);
			}
		}

		public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;

		internal void SetEnabledRaw(bool value) => isEnabled = value;
	}

	/// <summary>Base of the game's scripts; runs coroutines.</summary>
	public partial class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the routine to its first yield now, then from the frame loop.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			EngineHost.coroutines.Add(co);
			co.Advance();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (var co in EngineHost.coroutines)
				if (ReferenceEquals(co.owner, this))
					co.done = true;
		}
	}

	/// <summary>A data object outside the scenes.</summary>
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Create(typeof(T), null);

		/// <summary>Builds the object, lets fill set its data, then calls Awake and OnEnable.</summary>
		internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
		{
			// As the engine, a class with only constructors that take arguments is built without calling one.
			var so = (ScriptableObject)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
			SerializedFields.FillNulls(so);
			fill?.Invoke(so);
			EngineHost.Send(so, "Awake");
			EngineHost.Send(so, "OnEnable");
			return so;
		}
	}

	/// <summary>A text file asset.</summary>
	public partial class TextAsset : Object
	{
		public TextAsset(string text) => this.text = text;

		public string text { get; }

		public override string ToString() => text;
	}
}
