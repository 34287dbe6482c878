// Stand-in for the Unity engine's Canvas, CanvasGroup and RectTransformUtility (no drawing; plain maths): no registry serves Unity.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public partial class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
	}

	public partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public static partial class RectTransformUtility
	{
		/// <summary>Meets the screen point's ray (straight along z when cam is null) with the rect's plane, in the rect's local space.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 100000f), Vector3.forward);
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			if (!plane.Raycast(ray, out float enter))
				return false;
			localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p) && rect.rect.Contains(p);
		}
	}
}
