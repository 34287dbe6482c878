// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems): no registry serves Unity.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnDestroy() { }
	}

	public partial class EventSystem : UIBehaviour
	{
		public int pixelDragThreshold { get; set; } = 10;

		/// <summary>The first event system enabled, while it stays enabled.</summary>
		public static EventSystem current { get; set; }

		private void OnEnable()
		{
			if (current == null)
				current = this;
		}

		/// <summary>
		/// Disabling the current system leaves current null even while another system is still
		/// enabled; Unity then gives the next enabled event system.
		/// </summary>
		private void OnDisable()
		{
			if (current == this)
				current = null;
		}

		/// <summary>Adds the active raycast targets whose rectangle holds the pointer, seen through their canvas's camera.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			// Results keep FindObjectsOfType order and set only gameObject, unlike Unity, which
			// sorts them by depth and sorting order and fills fields such as distance.
			foreach (Graphic g in FindObjectsOfType<Graphic>())
			{
				Canvas canvas = g.GetComponentInParent<Canvas>();
				Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
				if (canvas != null && g.isActiveAndEnabled && g.raycastTarget && g.rectTransform != null
					&& RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam) && g.Raycast(eventData.position, cam))
					raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
			}
		}
	}

	public partial struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public partial class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public partial class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
	}

	public static partial class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, e) => h.OnPointerDown((PointerEventData)e);
		public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, e) => h.OnPointerUp((PointerEventData)e);
		public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
		public static EventFunction<IBeginDragHandler> beginDragHandler => (h, e) => h.OnBeginDrag((PointerEventData)e);
		public static EventFunction<IDragHandler> dragHandler => (h, e) => h.OnDrag((PointerEventData)e);
		public static EventFunction<IEndDragHandler> endDragHandler => (h, e) => h.OnEndDrag((PointerEventData)e);

		/// <summary>Calls the handlers on the first object, from root up its parents, that has an active one; returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				bool handled = false;
				foreach (Component c in t.GetComponents<Component>())
				{
					if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
					{
						// A throwing handler ends the loop and the exception reaches the caller;
						// Unity catches and logs it and still calls the remaining handlers.
						callbackFunction(handler, eventData);
						handled = true;
					}
				}
				if (handled)
					return t.gameObject;
			}
			return null;
		}
	}
}
