// Stand-in for the Unity engine's Debug: no registry serves Unity.
using System;

namespace UnityEngine
{
	/// <summary>Writes every message to standard output, one line each, errors and warnings marked.</summary>
	public static partial class Debug
	{
		public static bool isDebugBuild => true;

		public static void Log(object message) => Write("", message);
		public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
		public static void LogException(Exception exception) => Write("Exception: ", exception);

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }

		private static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message ?? "Null"));
	}
}
