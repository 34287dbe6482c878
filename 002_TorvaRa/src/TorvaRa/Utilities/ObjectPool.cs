using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace TorvaRa
{
	/// <summary>
	/// Keeps released elements for reuse; create makes a new one when none is kept.
	/// </summary>
	public class ObjectPool<T>
	{
		private readonly Stack<T> pool = new Stack<T>();
		private readonly Func<T> create;
		private readonly UnityAction<T> onGet;
		private readonly UnityAction<T> onRelease;

		public ObjectPool(Func<T> create, UnityAction<T> onGet, UnityAction<T> onRelease)
		{
			this.create = create;
			this.onGet = onGet;
			this.onRelease = onRelease;
		}

		public T Get()
		{
			T element = pool.Count > 0 ? pool.Pop() : create();
			if (onGet != null)
				onGet(element);
			return element;
		}

		/// <summary>
		/// Takes the element back and clears the caller's reference to it.
		/// </summary>
		public void Release(ref T element)
		{
			if (onRelease != null)
				onRelease(element);
			pool.Push(element);
			element = default(T);
		}
	}
}
