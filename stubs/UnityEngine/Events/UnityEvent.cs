// Stand-in for the Unity engine's UnityEvent and UnityAction: no registry serves Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>Listeners added in code; they are not copied by Instantiate nor saved.</summary>
	[Serializable]
	public abstract partial class UnityEventBase
	{
		[NonSerialized]
		internal readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() => listeners.Clear();
	}

	[Serializable]
	public partial class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => listeners.Add(call);

		/// <summary>Calls the listeners in the order they were added.</summary>
		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}
}
