/*
 * Sizes a grid layout's cells so a fixed number of columns and rows exactly fill a content rect,
 * in the editor as well as at play time. Resize runs on enable and, if requested, again one frame
 * later. It can also be called after changing the counts or the aspect ratio.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CellResizer : MonoBehaviour
{
    [SerializeField]
    private RectTransform contentRect;
    [SerializeField]
    private GridLayoutGroup gridLayoutGroup;
    [SerializeField]
    private int verticalCellCount;
    [SerializeField]
    private int horizontalCellCount;
    [SerializeField]
    private bool nextFrameResize;
    /// <summary>
    /// When above zero, cell height is width times this ratio, and the row count no longer affects
    /// height.
    /// </summary>
    [SerializeField]
    private float forcedAspectRatio;

    #region Properties

    public int VerticalCellCount
    {
        get
        {
            return verticalCellCount;
        }

        set
        {
            verticalCellCount = value;
        }
    }

    public int HorizontalCellCount
    {
        get
        {
            return horizontalCellCount;
        }

        set
        {
            horizontalCellCount = value;
        }
    }

    #endregion

    private void Update()
    {
        
    }

    void OnEnable()
    {
        Resize();
        if (nextFrameResize)
        {
            // A second pass on the next frame picks up the rect size after layout has had a frame
            // to update.
            StartCoroutine(DelayedResize());
        }
    }

    private IEnumerator DelayedResize()
    {
        yield return null;
        Resize();
    }

    #region Public Methods

    /// <summary>
    /// Resize the contents of the grid to fit how many cells there should be
    /// </summary>
    public void Resize()
    {
        // Spacing is truncated to whole units before the gaps are counted; n cells have n-1 gaps.
        var verticalSpacing = (verticalCellCount - 1) * (int)gridLayoutGroup.spacing.y;
        var horizontalSpacing = (horizontalCellCount - 1) * (int)gridLayoutGroup.spacing.x;

        // Example: width 500, padding 10 on each side, spacing 20 and 3 columns gives
        // (500-20-40)/3 ≈ 146.7 per cell.
        var cellWidth = ((contentRect.rect.width - gridLayoutGroup.padding.left - gridLayoutGroup.padding.right) - horizontalSpacing) / horizontalCellCount;
        var cellHeight = ((contentRect.rect.height - gridLayoutGroup.padding.top - gridLayoutGroup.padding.bottom) - verticalSpacing) / verticalCellCount;
        if (forcedAspectRatio > 0)
        {
            // With a ratio of 1.5, the 146.7 width above gives a height of 220.
            cellHeight = cellWidth * forcedAspectRatio;
        }
        gridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
    }

	public void SetForcedAspectRatio(float ratio)
	{
		forcedAspectRatio = ratio;
	}
	#endregion
}
