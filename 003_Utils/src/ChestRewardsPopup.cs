/*
 * Fills a pre-assigned list of ChestCell components from KittyChestsManager.FoundChests, one cell
 * per chest in the same order. Configure performs the same refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChestRewardsPopup : MonoBehaviour
{
    [SerializeField]
    private ChestCell cellPrefab = null;
    [SerializeField]
    private Transform contentParent = null;

    [SerializeField]
    private List<ChestCell> cells = null;

    public void Configure()
    {
        UpdateCells();
    }

    /// <summary>
    /// Cell i receives chest i, so cells must hold at least as many entries as FoundChests. Any
    /// extra cells are left as they were.
    /// </summary>
    public void UpdateCells()
    {
        var index = 0;
        foreach (var item in Singleton<KittyChestsManager>.Instance.FoundChests)
        {
            cells[index].Configure(item);
            index++;
        }
    }
}
