// Stand-in for the Unity engine's UI controls and layout components (values kept, no layout done): no registry serves Unity.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public partial class Selectable : UIBehaviour
	{
	}

	public partial class Slider : Selectable
	{
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		private float m_Value;

		public float value
		{
			// Stored as set and clamped only when read; Unity's Slider clamps on set and raises
			// onValueChanged, which this stub does not.
			get { return Mathf.Clamp(m_Value, minValue, maxValue); }
			set { m_Value = value; }
		}
	}

	public partial class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public Vector2 velocity { get; set; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}

	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
	}

	public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public partial class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public enum Axis { Horizontal, Vertical }

		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;
		public Axis startAxis { get; set; }
	}

	public partial class LayoutElement : UIBehaviour
	{
		public float preferredHeight { get; set; } = -1f;
	}
}
