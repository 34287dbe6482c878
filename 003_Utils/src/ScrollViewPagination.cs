/*
 * Tracks paging through a collection in pages of CellsPerPage items. The owner sets
 * CollectionCount and the start, end and page values. The previous and next handlers shift that
 * window by one page and refresh the label and buttons. They then call RefreshCellsDelegate so the
 * owner can rebuild the cells.
 */
using TMPro;
using UnityEngine;

public class ScrollViewPagination : MonoBehaviour
{
    // Number of cells created per page initially
    [SerializeField]
    int cellsPerPage = 0;

    // Current Page
    [SerializeField]
    TextMeshProUGUI currentPage = null;

    // previous page button
    [SerializeField]
    KittyButton previousButton = null;

    // next page button
    [SerializeField]
    KittyButton nextButton = null;

    // content of scrollview
    [SerializeField]
    Transform content = null;

    public const string PageFormat = "{0} / {1}";

    public delegate void RefreshDelegate();
    public RefreshDelegate RefreshCellsDelegate;

    public int CellsPerPage
    {
        get { return cellsPerPage; }
    }

    public TextMeshProUGUI CurrentPage
    {
        get { return currentPage; }
    }

    public Transform Content
    {
        get
        {
            return content;
        }
    }

    public int PanelCatStart
    {
        get; set;
    }

    public int PanelCatCount
    {
        get; set;
    }

    public int PanelCurrentPage
    {
        get; set;
    }

    public int CollectionCount
    {
        get; set;
    }

    private int TotalPageCount
    {
        get
        {
            // Ceiling division, which needs CellsPerPage above zero: 25 items at 10 per page give
            // 2 + 1 = 3 pages.
            return (CollectionCount / CellsPerPage) + ((CollectionCount % CellsPerPage) > 0 ? 1 : 0);
        }
    }

    /// <summary>
    /// Gets the page progress.
    /// </summary>
    /// <returns>The page progress.</returns>
    public string GetPageProgress()
    {
        var totalPageCount = TotalPageCount;
        // An empty collection still shows one page in total.
        if (totalPageCount == 0) totalPageCount = 1;
        return string.Format(PageFormat, PanelCurrentPage, totalPageCount);
    }

    /// <summary>
    /// Updates the page progress.
    /// </summary>
    public void UpdatePageProgress()
    {
        if (currentPage != null)
        {
            currentPage.text = GetPageProgress();
        }
        // Unlike the label, both buttons must be assigned.
        previousButton.Interactable = PanelCurrentPage > 1;
        nextButton.Interactable = PanelCurrentPage < TotalPageCount;
    }

    /// <summary>
    /// Raises the previous page event.
    /// </summary>
    public void OnPreviousPage()
    {
        // This guard checks the start index, not the page number.
        if(PanelCatStart <= 0)
        {
            return;
        }
        PanelCatCount -= CellsPerPage;
        PanelCatStart -= CellsPerPage;
        PanelCurrentPage -= 1;
        UpdatePageProgress();

        // The refresh runs after the counters change, so the owner sees the new window.
        if (RefreshCellsDelegate != null)
        {
            RefreshCellsDelegate.Invoke();
        }
    }

    /// <summary>
    /// Raises the next page event.
    /// </summary>
    public void OnNextPage()
    {
        if(PanelCatCount >= CollectionCount)
        {
            return;
        }
        // PanelCatCount acts as the end of the window. With 25 items and 10 per page, start 0 and
        // end 10 move to 10 and 20, then to 20 and 30. After that the guard stops, since 30 >= 25.
        PanelCatCount += CellsPerPage;
        PanelCatStart += CellsPerPage;
        PanelCurrentPage += 1;
        UpdatePageProgress();

        if (RefreshCellsDelegate != null)
        {
            RefreshCellsDelegate.Invoke();
        }
    }
}
