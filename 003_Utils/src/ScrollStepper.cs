/*
 * Moves a ScrollRect by whole rows or columns of its content. Each step call first rereads the
 * content's layout, a GridLayoutGroup or else a VerticalLayoutGroup, to count rows and columns. It
 * turns those counts into one normalized step per axis. It then adds the requested number of steps
 * to the clamped normalized scroll position.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollStepper : MonoBehaviour {
	#region fields
	[Tooltip("TODO: Swap this to be auto-detected.")]
	[SerializeField]
	private int visibleColumnCount;
	[Tooltip("TODO: Swap this to be auto-detected.")]
	[SerializeField]
	private int visibleRowCount;
	#endregion fields

	#region references
	private CellResizer cellResizer;
	private ScrollRect scrollRect;
	#endregion references

	#region private fields
	private int rows;
	private int columns;
	private float normalizedRowStep;
	private float normalizedColumnStep;
	#endregion private fields

	#region properties
	/// <summary>
	/// Prefers the vertical cell count of a CellResizer on the scroll content, never less than 1,
	/// and looks it up while none is cached. Without one it falls back to the serialized
	/// visibleRowCount. Columns always use the serialized visibleColumnCount.
	/// </summary>
	private int VisibleRowCount {
		get {
			if (cellResizer == null) {
				cellResizer = scrollRect.content.GetComponent<CellResizer>();
			}

			if (cellResizer != null) {
				return Mathf.Max(1, cellResizer.VerticalCellCount);
			} else {
				return visibleRowCount;
			}
		}
	}

	public float VerticalNormalizedScrollPos {
		get {
			return scrollRect.verticalNormalizedPosition;
		}
		// Clamps to 0..1, the range ScrollRect uses for normalized positions, and logs the old and
		// new values.
		set {
			MKLog.Log(string.Format("NormalizedScroll changed from {0} to {1}", scrollRect.verticalNormalizedPosition, Mathf.Clamp01(value)));

			scrollRect.verticalNormalizedPosition = Mathf.Clamp01(value);
		}
	}

	public float HorizontalNormalizedScrollPos {
		get {
			return scrollRect.horizontalNormalizedPosition;
		}
		set {
			MKLog.Log(string.Format("NormalizedScroll changed from {0} to {1}", scrollRect.horizontalNormalizedPosition, Mathf.Clamp01(value)));

			scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(value);
		}
	}
	#endregion properties

	#region methods
	private void Awake() {
		scrollRect = GetComponent<ScrollRect>();
	}

	/// <summary>
	/// Recounts rows and columns on every step, so children added or removed since the last step
	/// are included. If the content has neither layout group, this component is removed and the
	/// step values stay as they were.
	/// </summary>
	private void RefreshLayoutData() {
		GridLayoutGroup grid = scrollRect.content.GetComponent<GridLayoutGroup>();
		if (grid != null) {
			ProcessGridLayout(grid);
		} else {
			VerticalLayoutGroup vert = scrollRect.content.GetComponent<VerticalLayoutGroup>();
			if (vert != null) {
				ProcessVerticalLayout(vert);
			} else {
				Debug.LogWarning("Unsupported Layout group or missing layout group. Removing ScrollStepper.");

		Destroy(this);
				return;
			}
		}

		// One step is one row's share of the scrollable range: with 4 rows and 2 visible, 1/(4-2)
		// = 0.5, so each row moves half the range.
		normalizedRowStep = 1f / (rows - VisibleRowCount);
		normalizedColumnStep = 1f / (columns - visibleColumnCount);
	}

	private void ProcessGridLayout(GridLayoutGroup layoutGroup) {
		int itemCount = scrollRect.content.transform.childCount;
		switch (layoutGroup.constraint) {
			case GridLayoutGroup.Constraint.FixedColumnCount:
				columns = layoutGroup.constraintCount;
				// A fixed column count fills rows in turn: 10 items in 3 columns gives
				// ceil(10/3.0) = 4 rows. The float cast avoids integer division.
				rows = Mathf.CeilToInt(itemCount / (float) columns);
				break;

			case GridLayoutGroup.Constraint.FixedRowCount:
				rows = layoutGroup.constraintCount;
				columns = Mathf.CeilToInt(itemCount / (float)rows);
				break;

			// Flexible grids derive the fitted count along the start axis from the content size.
			case GridLayoutGroup.Constraint.Flexible:
			default:
				if (layoutGroup.startAxis == GridLayoutGroup.Axis.Horizontal) {
					// n cells need n-1 gaps, so adding one spacing to the unpadded width gives
					// n*(cell+spacing). With width 500, padding 20, spacing 10 and cell 110:
					// (500-20+10+0.001)/120 ≈ 4.08, giving 4 columns. The 0.001 keeps an exact fit
					// from flooring one short, and Max keeps at least one.
					columns = Mathf.Max(1, Mathf.FloorToInt((scrollRect.content.rect.width - layoutGroup.padding.horizontal + layoutGroup.spacing.x + 0.001f) / (layoutGroup.cellSize.x + layoutGroup.spacing.x)));
					rows = Mathf.CeilToInt(itemCount / (float)columns);
				} else {
					rows = Mathf.Max(1, Mathf.FloorToInt((scrollRect.content.rect.height - layoutGroup.padding.vertical + layoutGroup.spacing.y + 0.001f) / (layoutGroup.cellSize.y + layoutGroup.spacing.y)));
					columns = Mathf.CeilToInt(itemCount / (float)rows);
				}
				break;
		}
	}

	private void ProcessVerticalLayout(VerticalLayoutGroup layoutGroup) {
		// A vertical list has one row per child and a single column.
		rows = layoutGroup.transform.childCount;
		columns = 1;
	}

	public void StepVertical(int rows) {
		if (scrollRect.vertical) {
			RefreshLayoutData();
			// Unity's verticalNormalizedPosition is 1 at the top and 0 at the bottom, so a
			// positive count moves toward the top. Nothing happens if the ScrollRect can't scroll
			// vertically.
			VerticalNormalizedScrollPos += rows * normalizedRowStep;
		}
	}

	public void StepHorizontal(int columns) {
		if (scrollRect.horizontal) {
			RefreshLayoutData();
			// horizontalNormalizedPosition runs from 0 at the left to 1 at the right, so a
			// positive count moves right.
			HorizontalNormalizedScrollPos += columns * normalizedColumnStep;
		}
	}
	#endregion methods
}
