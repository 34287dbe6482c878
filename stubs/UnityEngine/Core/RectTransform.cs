// Stand-in for the Unity engine's RectTransform: no registry serves Unity.
namespace UnityEngine
{
	/// <summary>
	/// A Transform with a rectangle: its size is sizeDelta plus the anchors' share of the parent's rect, and
	/// anchoredPosition is the pivot's offset from the anchors' reference point (localPosition holds it).
	/// </summary>
	public sealed partial class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Rect rect
		{
			get
			{
				var p = parent is RectTransform r ? r.rect.size : Vector2.zero;
				float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * p.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * p.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		private Vector2 AnchorPoint
		{
			get
			{
				if (!(parent is RectTransform p))
					return Vector2.zero;
				var r = p.rect;
				return new Vector2(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
					r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorPoint;
			set
			{
				var a = AnchorPoint;
				localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z);
			}
		}

		public Vector2 offsetMin
		{
			get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
			set
			{
				var d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
			set
			{
				var d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
			}
		}

		/// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		internal override void CopyFrom(Transform source)
		{
			base.CopyFrom(source);
			if (source is RectTransform r)
			{
				anchorMin = r.anchorMin;
				anchorMax = r.anchorMax;
				pivot = r.pivot;
				sizeDelta = r.sizeDelta;
			}
		}
	}
}
