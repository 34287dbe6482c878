/*
 * Lays out the inventory/shop panel for one of five configurations: it shows or hides the
 * sub-category row and the preview area, shifts the main space vertically, and sets the grid's
 * column count, the cell resizer's counts, padding and spacing. Callers pass the configuration,
 * the cell count and options to SetConfiguration, which stores them and applies them at once.
 * OnEnable applies the stored values again, falling back to AllShowing before any call. After each
 * layout, a coroutine on PanelManager resizes the cells and briefly toggles the category
 * container.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class InventoryShopPanelConfigurator : MonoBehaviour
{
	#region Public global constants that shouldn't change per panel

    /// <summary>
    /// Values are explicit; AllShowing is 0, which is also the default of currentConfig.
    /// </summary>
    public enum PanelConfigurations {
        AllShowing = 0,
        NoSubCategory = 1,
        NoSubCategoryNoPreview = 2,
        SubCategoriesNoPreview = 3,
        CustomCards = 4,
    };

    #endregion
    /// <summary>
    /// Grid sizes: five columns without the preview, four with it, and three rows; CustomCards uses
    /// four by two. These fields are static, so every configurator shares them.
    /// </summary>
    private static int horizontalCellCountNoPreview = 5;
    private static int horizontalCellCountPreview = 4;
    private static int verticalCellCount = 3;

    private static int horizontalCellCountCards = 4;
    private static int verticalCellCountCards = 2;
    
	private PanelConfigurations currentConfig;

	[SerializeField] private GameObject subCategoryParent = null;
	[SerializeField] private GameObject previewParent = null;
    [SerializeField] private GridLayoutGroup contentGridLayout = null;
	[SerializeField] private CellResizer contentGridCellResizer = null;

    /// <summary>
    /// Difference between the category container's height and the main space's height, recomputed
    /// at the start of each SetLayout.
    /// </summary>
    private float heightOffset;

	[SerializeField] private RectTransform categoryContainer = null;
	[SerializeField] private RectTransform mainSpaceContainer = null;

    private Coroutine delayCoroutine;
    private int cellCount;
    private int padding;

    private bool expandCellsToFill;
    private float forceAspectRatio;

    public void SetConfiguration(PanelConfigurations panelConfig, int cellCount, bool expandCellsToFill = false, int padding = 0, float forceAspectRatio = 0f) {
        this.expandCellsToFill = expandCellsToFill;
        this.cellCount = cellCount;
        this.padding = padding;
        this.forceAspectRatio = forceAspectRatio;
        currentConfig = panelConfig;
        SetLayout();
    }

    private void AnchorToCentre() {
        // Raises both the bottom and top edges by half the difference, so the main space keeps its
        // height and moves up; heights of 800 and 700 give an offset of 100 and a 50-unit shift.
        mainSpaceContainer.offsetMin = new Vector2(mainSpaceContainer.offsetMin.x, heightOffset / 2);
        mainSpaceContainer.offsetMax = new Vector2(mainSpaceContainer.offsetMax.x, heightOffset / 2);
    }

    private void AnchorToBottom() {
        // Zero vertical offsets return the main space to its anchored position; this is used by
        // the layouts that show the sub-category row.
        mainSpaceContainer.offsetMin = new Vector2(mainSpaceContainer.offsetMin.x, 0);
        mainSpaceContainer.offsetMax = new Vector2(mainSpaceContainer.offsetMax.x, 0);
    }

    private void OnEnable() {
        SetLayout();
    }

    private void SetLayout() {
        heightOffset = categoryContainer.rect.height - mainSpaceContainer.rect.height;
        if (currentConfig == PanelConfigurations.AllShowing) {
            subCategoryParent.SetActive(true);   
            previewParent.SetActive(true);
            AnchorToBottom();
            contentGridLayout.constraintCount = horizontalCellCountPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountPreview;
        }
        else if (currentConfig == PanelConfigurations.NoSubCategory) {
            subCategoryParent.SetActive(false);
            previewParent.SetActive(true);
            AnchorToCentre();
            contentGridLayout.constraintCount = horizontalCellCountPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountPreview;
        }
        else if (currentConfig == PanelConfigurations.NoSubCategoryNoPreview) {
            subCategoryParent.SetActive(false);
            previewParent.SetActive(false);
            AnchorToCentre();
            contentGridLayout.constraintCount = horizontalCellCountNoPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountNoPreview;
        }
        else if (currentConfig == PanelConfigurations.SubCategoriesNoPreview) {
            subCategoryParent.SetActive(true);
            previewParent.SetActive(false);
            AnchorToBottom();
            contentGridLayout.constraintCount = horizontalCellCountNoPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountNoPreview;
        }
        else if (currentConfig == PanelConfigurations.CustomCards) {
            subCategoryParent.SetActive(false);
            previewParent.SetActive(false);
            AnchorToCentre();
            contentGridLayout.constraintCount = horizontalCellCountCards;
            contentGridCellResizer.VerticalCellCount = verticalCellCountCards;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountCards;
        }

        // Only CustomCards gets padding on all four sides and equal row and column spacing; the
        // other layouts pad left and right only and pack cells with no gaps.
        if (currentConfig == PanelConfigurations.CustomCards) {
            contentGridLayout.padding = new RectOffset(padding, padding, padding, padding);
            contentGridLayout.spacing = new Vector2(padding, padding);
        }
        else {
            contentGridLayout.padding = new RectOffset(padding, padding, 0, 0);
            contentGridLayout.spacing = new Vector2(0f, 0f);
        }

        // Shrinks the grid for short lists: with 2 cells in NoSubCategory, columns drop from 4 to
        // 2 and, since 2 <= 2, the resizer uses a single row.
        if (expandCellsToFill) {
            contentGridLayout.constraintCount = Mathf.Min(contentGridLayout.constraintCount, cellCount);
            contentGridCellResizer.HorizontalCellCount = Mathf.Min(contentGridCellResizer.HorizontalCellCount, cellCount);
            if (cellCount <= contentGridLayout.constraintCount) {
                contentGridCellResizer.VerticalCellCount = 1;
            }
        }

        // Any pending rebuild is stopped first so two toggles never overlap; the coroutine is
        // hosted by PanelManager, not by this component.
        if (delayCoroutine != null) {
            PanelManager.Instance.StopCoroutine(delayCoroutine);
        }
        delayCoroutine = PanelManager.Instance.StartCoroutine(DelayRebuildIE());
    }

    private IEnumerator DelayRebuildIE() {
        contentGridCellResizer.SetForcedAspectRatio(forceAspectRatio);
        contentGridCellResizer.Resize();

        categoryContainer.gameObject.SetActive(false);
        // The realtime wait keeps the 0.1 second gap independent of Time.timeScale; switching the
        // container off and on makes its layout rebuild with the new settings.
        yield return new WaitForSecondsRealtime(0.1f);
        categoryContainer.gameObject.SetActive(true);
    }
}
