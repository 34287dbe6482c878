// Stand-in for the Unity engine's SystemInfo: no registry serves Unity.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>This machine as the device; there is no graphics device.</summary>
	public static partial class SystemInfo
	{
		/// <summary>A hash of the machine's id (/etc/machine-id, else its name), so it stays the same across runs.</summary>
		public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(
			File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName))).ToLowerInvariant();

		public static string deviceModel => RuntimeInformation.OSDescription;
		public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static int graphicsDeviceID => 0;
		public static int graphicsDeviceVendorID => 0;
		public static int graphicsMemorySize => 0;
	}
}
