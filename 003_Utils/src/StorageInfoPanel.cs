/*
 * Panel listing the contents of one storage kind (hardware, lures or treats) in a scroll view.
 * ShowWithType records the kind before calling Show, so OnShow's title lookup and FillItems both
 * read the new kind. Calling Show directly reuses the last kind, which starts as Hardware, the
 * enum's first value. Cells are created on show and destroyed on hide. They are also kept in a
 * list so Refresh can update each cell in place without rebuilding.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StorageInfoPanel : Panel
{
    public enum StorageType
    {
        Hardware,
        Lures,
        Treats,
    }

    StorageType type;
    [SerializeField]
    TextMeshProUGUI storageTitleBack;
    [SerializeField]
    TextMeshProUGUI storageTitle;
    [SerializeField]
    Transform scrollContent;
    [SerializeField]
    StorageCell storageCellPrefab;

    List<StorageCell> cells;

    protected override void OnShow()
    {
        base.OnShow();

        // The same title goes into both the front and the back text.
        string title = PanelTitle;

        storageTitle.text = title;
		storageTitleBack.text = title;

        FillItems();
    }

    protected override void OnHide()
    {
        ClearItems();

        base.OnHide();
    }

    public void ShowWithType(StorageType type)
    {
        // Must be set before Show, since OnShow reads it.
        this.type = type;
        Show();
    }

    string PanelTitle
    {
        get
        {
            // The enum name fills the key's placeholder, for example Treats.
            return Translation.Get("Panels/StorageInfoPanel/{0}/Title", type.ToString());
        }
    }

    void ClearItems()
    {
        foreach (Transform child in scrollContent)
        {
            Destroy(child.gameObject);
        }

        // FillItems creates the list before it is first shown.
        cells.Clear();
    }

    /// <summary>
    /// With sort off, the manager's full list is returned as is. Otherwise only Normal and Special
    /// hardware are returned, with Normal first.
    /// </summary>
    List<MaterialItem> GetHardwareList(bool sort = true)
    {
        if (sort == false)
        {
            return HardwareManager.Instance.AllHardware;
        }

        var list =  HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Normal).Concat(HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Special)).ToList();

        return list;
    }

    void FillItems()
    {
        if (cells == null)
        {
            cells = new List<StorageCell>();
        }

        StorageCell cell;

        if (type == StorageType.Hardware)
        {
            foreach (MaterialItem material in GetHardwareList())
            {
                // Null materials get no cell.
                if (material == null)
                {
                    continue;
                }

                var cellPrefab = Instantiate(storageCellPrefab, scrollContent);
                if (cellPrefab != null)
                {
                    cellPrefab.Configure(material, null);

                    cells.Add(cellPrefab);
                }
            }
        }
        else if (type == StorageType.Lures)
        {
            // Lures come from a fixed set of three names, each turned into a sprite path such as
            // "Lures/Lure_Tuna" and shown with count 0 and empty texts.
            string[] lures = new string[] { "Mackerel", "Salmon", "Tuna" };

            foreach (var lure in lures)
            {
                cell = Instantiate(storageCellPrefab, scrollContent);
                if (cell != null)
                {
                    cell.Configure(ManagedSprite.GetParameterWrapper("Lures/Lure_" + lure), 0, string.Empty, string.Empty, null);

                    cells.Add(cell);
                }
            }
        }
        else if (type == StorageType.Treats)
        {
            // One cell per treat, in the manager's order.
            foreach (var treat in TreatsManager.Instance.Treats)
            {
                cell = Instantiate(storageCellPrefab, scrollContent);
                if (cell != null)
                {
                    cell.Configure(treat,null);

                    cells.Add(cell);
                }
            }
        }
    }

    /// <summary>
    /// Calls Refresh on each existing cell; the cells themselves are not rebuilt.
    /// </summary>
    public void Refresh()
    {
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].Refresh();
        }
    }
}
