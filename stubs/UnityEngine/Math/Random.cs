// Stand-in for the Unity engine's Random: no registry serves Unity.
namespace UnityEngine
{
	/// <summary>One shared generator.</summary>
	public static partial class Random
	{
		private static readonly System.Random generator = new System.Random();

		/// <summary>min inclusive, max exclusive; min when the range is empty.</summary>
		public static int Range(int min, int max) => max > min ? generator.Next(min, max) : min;

		/// <summary>Both ends inclusive.</summary>
		public static float Range(float min, float max) => min + (max - min) * (float)(generator.Next(0, (1 << 24) + 1) / (double)(1 << 24));
	}
}
