// Stand-in for the Unity engine's Rect, Bounds, Ray and Plane: no registry serves Unity.
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size => new Vector2(width, height);
		/// <summary>
		/// With a negative width or height the min and max swap here, and Contains uses them; Unity
		/// keeps xMin at x and xMax at x + width, so its Contains then matches no point.
		/// </summary>
		public float xMin => Math.Min(x, x + width);
		public float xMax => Math.Max(x, x + width);
		public float yMin => Math.Min(y, y + height);
		public float yMax => Math.Max(y, y + height);

		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;

		public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
	}

	/// <summary>Axis-aligned box.</summary>
	[Serializable]
	public partial struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size => extents * 2f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;

		public bool Intersects(Bounds o) =>
			min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;

		public Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);

		public override string ToString() => $"Center: {center}, Extents: {extents}";
	}

	public partial struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public partial struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }

		/// <summary>False when the ray is parallel or the plane is behind it; enter is the distance along the ray.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float dn = Vector3.Dot(ray.direction, normal);
			if (Math.Abs(dn) < 1e-6f)
			{
				enter = 0f;
				return false;
			}
			enter = -(Vector3.Dot(ray.origin, normal) + distance) / dn;
			return enter > 0f;
		}
	}
}
