// Stand-in for the Unity engine's SystemInfo: no registry serves Unity.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	/// <summary>The data folder as the device; there is no graphics device.</summary>
	public static partial class SystemInfo
	{
		/// <summary>A device is its data folder: an id made for the folder on first use and kept in it (DeviceId), so it stays across runs.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(EngineHost.DataPath, "DeviceId");
				if (!File.Exists(file))
				{
					Directory.CreateDirectory(EngineHost.DataPath);
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(file).Trim();
			}
		}

		public static string deviceModel => RuntimeInformation.OSDescription;
		public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static int graphicsDeviceID => 0;
		public static int graphicsDeviceVendorID => 0;
		public static int graphicsMemorySize => 0;
	}
}
