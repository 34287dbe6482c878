/*
 * Lists the player's owned kitties that are placed in the house or out exploring, building one
 * cell per kitty from a prefab each time the panel is shown and destroying them all on hide. The
 * count label shows placed kitties over the whole collection, so it can differ from the number of
 * cells listed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CatListPanel : Panel
{
    [SerializeField]
    private CatListCell catListCellPrefab;

    [SerializeField]
    private Transform catListScrollParent;

    [SerializeField]
    private TextMeshProUGUI count;

    private List<CatListCell> cells;

    protected override void OnShow()
    {
        base.OnShow();
        FillItems();
        // The ScrollRect sits two levels above the content parent; setting the position to 1 after
        // filling puts the list back at the top.
        var scroll = catListScrollParent.parent.parent.GetComponent<ScrollRect>();
        scroll.verticalNormalizedPosition = 1f;
    }

    protected override void OnHide()
    {
        ClearItems();

        base.OnHide();
    }

    private void ClearItems()
    {
        foreach (var child in catListScrollParent)
        {
            // Every child under the parent is destroyed, not only those tracked in cells, so
            // leftover objects are removed too.
            Destroy(((Transform)child).gameObject);
        }
        cells.Clear();
    }

    private void FillItems()
    {
        if (cells == null)
            cells = new List<CatListCell>();

        ClearItems();

        CatListCell cell;
        foreach (var cat in PlayerKitties.Instance.CatCollection)
        {
            if (!PlayerKitties.Instance.IsOwned(cat))
            {
                // The player doesn't own this kitty
                continue;
            }
            else if(!PlayerKitties.Instance.IsPlaced(cat) && !PlayerKitties.Instance.IsExploring(cat))
            {
                // The player has this kitty but not ready for display(not placed in house or not exploring)
                continue;
            }

            cell = Instantiate(catListCellPrefab, catListScrollParent);
            if (cell != null)
            {
                cell.Configure(cat);
                cell.SetFindDelegate(() =>
                {
                    Hide();
                });
                cells.Add(cell);
            }
        }

        count.text = PlacedCount();
    }

    private string PlacedCount()
    {
        int placed = 0;
        foreach (var cat in PlayerKitties.Instance.CatCollection)
        {
            if (cat.placed)
            {
                placed++;
            }
        }
        // For example, 3 placed kitties in a collection of 10 give "3/10".
        return string.Format("{0}/{1}", placed, PlayerKitties.Instance.CatCollection.Count);
    }
}
