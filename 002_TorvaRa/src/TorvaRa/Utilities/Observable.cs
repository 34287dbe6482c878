using System;
using System.Collections.Generic;
using System.Reflection;

namespace TorvaRa
{
	public delegate void ValueChangedEvent();

	/// <summary>
	/// A value whose observers are told each time it changes; it reads as its value where a T is expected.
	/// </summary>
	public class Observable<T>
	{
		protected T value;

		public event ValueChangedEvent onValueChanged;

		/// <summary>
		/// Setting an equal value raises no event.
		/// </summary>
		public T Value
		{
			get { return value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(this.value, value))
					return;
				this.value = value;
				if (onValueChanged != null)
					onValueChanged();
			}
		}

		public void AddObserver(ValueChangedEvent observer) { onValueChanged += observer; }
		public void RemoveObserver(ValueChangedEvent observer) { onValueChanged -= observer; }

		public static implicit operator T(Observable<T> observable) { return observable.value; }

		/// <summary>
		/// Finds an observable by "Class.Member", e.g. "PlayerCurrency.Coins": the member is read from the
		/// class's static Instance. Null when there is no such class, instance or member.
		/// </summary>
		public static Observable<T> Find(string name)
		{
			int dot = name.LastIndexOf('.');
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name.Substring(0, dot));
				if (type == null)
					continue;
				const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
				object instance = type.GetProperty("Instance", flags | BindingFlags.FlattenHierarchy)?.GetValue(null);
				PropertyInfo property = type.GetProperty(name.Substring(dot + 1), flags);
				return instance == null || property == null ? null : property.GetValue(instance) as Observable<T>;
			}
			return null;
		}
	}
}
