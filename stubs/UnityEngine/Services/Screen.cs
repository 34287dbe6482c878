// Stand-in for the Unity engine's Screen: no registry serves Unity.
namespace UnityEngine
{
	/// <summary>A portrait phone screen; tests may set the size.</summary>
	public static partial class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 440f;
	}
}
