// Stand-in for the Unity engine's LayerMask: no registry serves Unity.
using System;

namespace UnityEngine
{
	/// <summary>Bit mask of layers; layer names come from a fixed table of the project's layers.</summary>
	[Serializable]
	public partial struct LayerMask
	{
		private static readonly string[] names =
		{
			"Default", null, "Ignore Raycast", null, null, "UI", null, null,
			"Kitty", "Suitcase", "RoomSelection", "PlacementGuide", "FurnitureBuffer", "Wall", "FloatCollider", "Floor",
			"UIParticle", "Photo", "Room", "RoomGrid", "RegionOverlay",
		};

		public int value;

		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int i) => new LayerMask { value = i };

		/// <summary>-1 for a name that is not a layer.</summary>
		public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(names, name);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
