using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorvaRa
{
	/// <summary>
	/// Touches, with the held left mouse button standing in for one finger where there is no touch screen,
	/// and whether the pointer is over UI.
	/// </summary>
	public static class InputHelper
	{
		public static Touch[] touches
		{
			get
			{
				if (Input.touchCount == 0)
					return Input.GetMouseButton(0) ? new[] { new Touch { position = Input.mousePosition } } : new Touch[0];
				Touch[] result = new Touch[Input.touchCount];
				for (int i = 0; i < result.Length; i++)
					result[i] = Input.GetTouch(i);
				return result;
			}
		}

		public static bool IsPointerOverUIObject()
		{
			return UIObjectsUnderPointer().Count > 0;
		}

		public static bool IsPointerOverSlidingDrawer()
		{
			return UIObjectsUnderPointer().Exists(r => r.gameObject.GetComponentInParent<SlidingDrawer>() != null);
		}

		private static List<RaycastResult> UIObjectsUnderPointer()
		{
			List<RaycastResult> results = new List<RaycastResult>();
			if (EventSystem.current != null)
			{
				Touch[] current = touches;
				PointerEventData pointer = new PointerEventData(EventSystem.current);
				pointer.position = current.Length > 0 ? current[0].position : (Vector2)Input.mousePosition;
				EventSystem.current.RaycastAll(pointer, results);
			}
			return results;
		}
	}
}
