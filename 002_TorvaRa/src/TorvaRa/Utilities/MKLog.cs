using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Debug.Log with an optional rich-text colour. Messages are written in debug builds, and in release
	/// builds while enableOnRelease is set; errors are always written.
	/// </summary>
	public static class MKLog
	{
		public static bool enableOnRelease = true;

		private static bool Enabled { get { return Debug.isDebugBuild || enableOnRelease; } }

		public static void Log(string message, string colour = null)
		{
			if (Enabled)
				Debug.Log(Coloured(message, colour));
		}

		public static void LogFormat(string format, params object[] args)
		{
			if (Enabled)
				Debug.LogFormat(format, args);
		}

		public static void LogError(string message, string colour = null)
		{
			Debug.LogError(Coloured(message, colour));
		}

		private static string Coloured(string message, string colour)
		{
			return string.IsNullOrEmpty(colour) ? message : "<color=" + colour + ">" + message + "</color>";
		}
	}
}
