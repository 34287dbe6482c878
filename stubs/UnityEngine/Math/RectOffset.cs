// Stand-in for the Unity engine's RectOffset: no registry serves Unity.
using System;

namespace UnityEngine
{
	/// <summary>Padding on the four sides of a rectangle, in pixels.</summary>
	[Serializable]
	public partial class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;
		public int horizontal => left + right;
		public int vertical => top + bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}
