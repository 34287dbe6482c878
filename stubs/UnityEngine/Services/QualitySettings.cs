// Stand-in for the Unity engine's QualitySettings: no registry serves Unity.
namespace UnityEngine
{
	/// <summary>Stored values only; nothing is rendered.</summary>
	public static partial class QualitySettings
	{
		private static int level;

		public static int masterTextureLimit { get; set; }
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index) { level = index; }
	}
}
