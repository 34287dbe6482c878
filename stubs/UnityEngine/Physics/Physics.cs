// Stand-in for the Unity engine's physics queries: rays against box and sphere colliders in world space, no simulation: no registry serves Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public abstract partial class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public abstract Bounds bounds { get; }

		public abstract Vector3 ClosestPoint(Vector3 position);

		/// <summary>Distance along the ray to the shape, or null when missed.</summary>
		protected abstract float? Intersect(Ray ray);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float? d = Intersect(ray);
			if (d == null || d.Value > maxDistance)
				return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(d.Value), distance = d.Value, collider = this };
			return true;
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = transform.TransformPoint(center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)));
					min = Vector3.Min(min, corner);
					max = Vector3.Max(max, corner);
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Bounds box = new Bounds(center, size);
			return transform.TransformPoint(box.ClosestPoint(transform.InverseTransformPoint(position)));
		}

		/// <summary>Slab test in the box's own space.</summary>
		protected override float? Intersect(Ray ray)
		{
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float[] O = { o.x, o.y, o.z }, D = { d.x, d.y, d.z }, L = { lo.x, lo.y, lo.z }, H = { hi.x, hi.y, hi.z };
			// Because enter starts at 0, a ray whose origin is inside the box hits at distance 0,
			// whereas Unity's Physics.Raycast does not detect a collider that contains the ray's
			// origin.
			float enter = 0f, exit = float.MaxValue;
			for (int a = 0; a < 3; a++)
			{
				if (Math.Abs(D[a]) < 1e-9f)
				{
					if (O[a] < L[a] || O[a] > H[a])
						return null;
					continue;
				}
				float t1 = (L[a] - O[a]) / D[a], t2 = (H[a] - O[a]) / D[a];
				enter = Math.Max(enter, Math.Min(t1, t2));
				exit = Math.Min(exit, Math.Max(t1, t2));
			}
			if (enter > exit)
				return null;
			return Vector3.Distance(ray.origin, transform.TransformPoint(o + d * enter));
		}
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		private Vector3 WorldCenter => transform.TransformPoint(center);

		private float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 v = position - WorldCenter;
			return v.magnitude <= WorldRadius ? position : WorldCenter + v.normalized * WorldRadius;
		}

		protected override float? Intersect(Ray ray)
		{
			Vector3 oc = ray.origin - WorldCenter;
			float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - WorldRadius * WorldRadius, disc = b * b - c;
			if (disc < 0f)
				return null;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f)
				t = -b + (float)Math.Sqrt(disc);
			// A ray starting inside the sphere (c <= 0) hits at distance 0 here, while Unity's
			// Physics.Raycast skips colliders that contain the origin.
			return t < 0f ? null : c <= 0f ? 0f : t;
		}
	}

	/// <summary>No 2D shape is kept: the bounds are the object's position.</summary>
	public partial class Collider2D : Behaviour
	{
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public static partial class Physics
	{
		/// <summary>The nearest hit among enabled colliders on active objects in the layer mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			if (hits.Length == 0)
				return false;
			hitInfo = hits[0];
			return true;
		}

		/// <summary>All hits, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && c.Raycast(ray, out RaycastHit hit, maxDistance))
					hits.Add(hit);
			// The hits are sorted nearest first, whereas Unity documents no order for the results
			// of RaycastAll.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
