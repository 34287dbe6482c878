// Stand-in for the Unity engine's AndroidJavaObject and AndroidJavaClass: no registry serves Unity.
using System;

namespace UnityEngine
{
	/// <summary>This is not an Android player: there is no Java VM, so making a Java object throws.</summary>
	public partial class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className) => throw new InvalidOperationException("No Java VM: cannot use Java class " + className);

		public T Call<T>(string methodName, params object[] args) => default;
		public T CallStatic<T>(string methodName, params object[] args) => default;
		public T GetStatic<T>(string fieldName) => default;
		public void Dispose() { }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
