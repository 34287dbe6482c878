// Stand-in for the Unity engine's Application: no registry serves Unity.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsEditor, WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer, Android }

	public enum ApplicationInstallMode { Unknown, DeveloperBuild }

	/// <summary>The running program as a standalone player; its name comes from the entry assembly. Tests may set the names and version.</summary>
	public static partial class Application
	{
		private static readonly AssemblyName entry = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();

		public static string version { get; set; } = "1.0.0";
		public static string productName { get; set; } = entry.Name;
		public static string identifier { get; set; } = "local." + entry.Name;
		public static RuntimePlatform platform { get; set; } =
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.DeveloperBuild;
		public static string installerName => string.Empty;
		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(EngineHost.DataPath);
				return EngineHost.DataPath;
			}
		}

		public static void OpenURL(string url) => EngineHost.Tell("open URL " + url);

		/// <summary>Saves PlayerPrefs and asks the frame loop's owner to stop.</summary>
		public static void Quit()
		{
			PlayerPrefs.Save();
			EngineHost.QuitRequested = true;
			EngineHost.Tell("quit");
		}
	}
}
