/*
 * Gathers the names of Unity layers as shared static strings, for code that refers to layers by
 * name.
 */
using UnityEngine;

namespace Utils
{
	public static class LayerMasks
	{
		public static string Kitty				= "Kitty";
		public static string Suitcase			= "Suitcase";
		public static string RoomSelection		= "RoomSelection";
		public static string PlacementGuide		= "PlacementGuide";
		public static string FurnitureBuffer	= "FurnitureBuffer";
		public static string Wall				= "Wall";
		public static string FloatCollider		= "FloatCollider";
		public static string Floor				= "Floor";
		public static string Default			= "Default";
		/// <summary>
		/// This value matches Unity's built-in layer name, which contains a space, unlike the other
		/// entries.
		/// </summary>
		public static string IgnoreRaycast		= "Ignore Raycast";
		public static string UI					= "UI";

		public static string UIParticle			= "UIParticle";
		public static string Photo				= "Photo";
	}
}
