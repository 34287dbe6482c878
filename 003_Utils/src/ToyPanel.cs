/*
 * Lists owned toys. On show it creates one cell per inventory id that maps to a toy item, each
 * wired to put its name and image in the preview. It then selects the first cell so the preview
 * starts filled. Hiding destroys all cells.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class ToyPanel : Panel
{
    [SerializeField]
    private ToyCell toyCellPrefab;
    [SerializeField]
    private Transform scrollParent;
    [SerializeField]
    private TextMeshProUGUI previewName;
    [SerializeField]
    private Image previewImage;

    private List<ToyCell> cells;

    protected override void OnShow()
    {
        base.OnShow();

        FillItems();
    }

    protected override void OnHide()
    {
        ClearItems();

        base.OnHide();
    }

    public void ClearItems()
    {
        foreach(Transform t in scrollParent)
            Destroy(t.gameObject);

        cells.Clear();
    }

    public void FillItems()
    {
        if (cells == null)
            cells = new List<ToyCell>();

        var toyIDs = ToyInventory.Instance.GetItems();

        // Ids with no matching toy item get no cell, and with no cells the preview keeps its
        // previous content.
        foreach(var id in toyIDs)
        {
            var toyItem = ToysManager.Instance.GetToyItemFromId(id);

            if (toyItem != null)
            {
                var cell = Instantiate(toyCellPrefab, scrollParent);

                if (cell != null)
                {
                    cell.Configure(toyItem, new ToyCell.SelectionDelegate((ToyItem item) =>
                    {
                        previewName.text = item.Name;
                        previewImage.sprite = item.Image;
                    }));
                }

                cells.Add(cell);
            }
        }

        //Select first.
        if (cells.Count > 0)
            cells[0].OnSelection();
    }
}
