/*
 * Shows collected keepsakes, scrapbook entries and photos as paged cells, one tab per
 * CollectableType value. SubCategorySelected sets the type and resets the shared
 * ScrollViewPagination to page one with the item count; GetCells then builds cells only for
 * indexes inside the pagination window. Clicking a photo opens PhotoViewerPanel on the full photo
 * list; clicking an unlocked collectable opens CollectableInfoPanel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Keepsake Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/KeepsakeContainer")]
public class InventoryPanelKeepsakesContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Declaration order is the tab order: tab index 0 is Keepsake, 1 Scrapbook, 2 Photo.
    /// </summary>
    enum CollectableType
    {
        Keepsake,
        Scrapbook,
        Photo
    }

    CollectableType collectableType;

    /// <summary>
    /// Returns collected IDs for keepsakes and scrapbook entries, or the thumbnail list for photos.
    /// </summary>
    List<string> GetIdentifiers(CollectableType collectableType)
    {
        switch(collectableType)
        {
            case CollectableType.Keepsake:
            {
                return KeepsakesManager.Instance.GetCollectedIDs();
            }
            case CollectableType.Scrapbook:
            {
                return ScrapbookController.Instance.GetCollectedIDs();
            }
            case CollectableType.Photo:
            {
                return PhotoUtils.Instance.GetThumbnails().ToList();
            }
        }

        return null;
    }

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        cells = new List<InventoryShopPanelCell>();

        List<string> identifiers = GetIdentifiers(collectableType);
        if (identifiers == null)
        {
            return new List<InventoryShopPanelCell>();
        }

        // Photos are counted from a fresh GetThumbnails call rather than the list above.
        int count = identifiers.Count;
        if(collectableType == CollectableType.Photo)
        {
            count = PhotoUtils.Instance.GetThumbnails().Length;
        }

        ScrollViewPagination panel = PanelManager.Instance.GetPanel<InventoryPanel>().ScrollViewPagination;

        // The window runs from PanelCatStart up to but not including the smaller of PanelCatCount
        // and the item count; for example start 0, PanelCatCount 9 and 4 photos give cells 0 to 3.
        int start = panel.PanelCatStart;
        int end = Mathf.Min(panel.PanelCatCount, count);

        Debug.LogErrorFormat("Start: {0}, end: {1}", start, end);

        for (int i = 0; i < count; i++)
        {
            if(i < start || i >= end)
            {
                continue;
            }

            GameObject cellGO = Instantiate(cellPrefab, cellParent);
            if (cellGO == null)
            {
                continue;
            }

            // The prefab's cell must be an InventoryKeepsakeCell or the item is skipped.
            InventoryKeepsakeCell keepsakeCell = cellGO.GetComponent<InventoryShopPanelCell>() as InventoryKeepsakeCell;
            if (keepsakeCell == null)
            {
                continue;
            }

            cells.Add(keepsakeCell);

            switch (collectableType)
            {
                case CollectableType.Photo:
                {
                    // The callback gets a photo position, resolves its stored path, and opens the
                    // viewer only when a path exists.
                    keepsakeCell.ConfigurePhoto(i, delegate (int photoPos)
                    {
                        PhotoViewerPanel photoViewerPanel = PanelManager.Instance.GetPanel<PhotoViewerPanel>();
                        if(photoViewerPanel != null)
                        {
                            string photo = PhotoUtils.Instance.StoredPath(photoPos, PhotoUtils.PhotoType.Photo);
                            if (!string.IsNullOrEmpty(photo))
                            {
                                photoViewerPanel.Configure(photo, PhotoUtils.Instance.GetPhotos(), photoPos);
                            }
                        }
                    });
                    break;
                }
                default:
                {
                    // Keepsake and Scrapbook look up the item by the ID at the same index.
                    CollectableItem item = null;

                    switch (collectableType)
                    {
                        case CollectableType.Keepsake:
                        {
                                item = KeepsakesManager.Instance.GetCollectableWithID(identifiers[i]);
                            break;
                        }
                        case CollectableType.Scrapbook:
                        {
                            item = ScrapbookController.Instance.GetCollectableWithID(identifiers[i]);
                            break;
                        }
                    }

                    keepsakeCell.Configure(item, delegate (CollectableItem collectable)
                    {
                        // Locked collectables ignore clicks.
                        if (collectable.Unlocked)
                        {
                            CollectableInfoPanel info = PanelManager.Instance.GetPanel<CollectableInfoPanel>();
                            if (info != null)
                            {
                                info.Configure(collectable);
                            }
                        }
                    });

                    break;
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// Unlike the other tabs, the pagination strip is shown here because the cells are paged.
    /// </summary>
    public override void CategorySelected()
    {
        InventoryPanel inventoryPanel = PanelManager.Instance.GetPanel<InventoryPanel>();
        if (inventoryPanel == null)
        {
            return;
        }

        inventoryPanel.WatchAdButton.gameObject.SetActive(false);
        inventoryPanel.KittieCount.gameObject.SetActive(false);
        inventoryPanel.ScrollViewPagination.Content.gameObject.SetActive(true);
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        List<InventoryShopPanelSubCategoryButton> buttons = new List<InventoryShopPanelSubCategoryButton>();

        GameObject buttonPrefab = PanelManager.Instance.GetPanel<InventoryPanel>().SubCategoryButtonPrefab;

        if (buttonPrefab == null)
        {
            return buttons;
        }

        // One button per CollectableType value, named by prefixing its enum name, for example
        // "CollectableKeepsake".
        for (int i = 0; i < System.Enum.GetValues(typeof(CollectableType)).Length; i++)
        {
            GameObject buttonGO = Instantiate(buttonPrefab, cellParent);
            if (buttonGO == null)
            {
                continue;
            }

            InventoryShopPanelSubCategoryButton button = buttonGO.GetComponent<InventoryShopPanelSubCategoryButton>();
            if (button == null)
            {
                continue;
            }

            buttons.Add(button);
            button.Configure(string.Format("Collectable{0}", System.Enum.GetName(typeof(CollectableType), (CollectableType)i)), "InventoryCollectables/Icon_");
        }

        return buttons;
    }

    public override void MainButtonPressed()
    {
    }

    public override void SecondaryButtonPressed()
    {
    }

    /// <summary>
    /// Must run before GetCells: it picks the type and resets the pagination window and page count
    /// that GetCells reads.
    /// </summary>
    public override void SubCategorySelected(int tabIndex)
    {
        collectableType = ((CollectableType)tabIndex);

        ScrollViewPagination svpPanel = PanelManager.Instance.GetPanel<InventoryPanel>().ScrollViewPagination;
        // Back to the first page: start at item 0 with one page's worth of cells.
        svpPanel.PanelCatStart = 0;
        svpPanel.PanelCatCount = svpPanel.CellsPerPage;
        svpPanel.PanelCurrentPage = 1;

        List<string> identifiers = GetIdentifiers(collectableType);

        int count = identifiers.Count;
        if (collectableType == CollectableType.Photo)
        {
            count = PhotoUtils.Instance.GetThumbnails().Length;
        }

        Debug.LogErrorFormat("Count: {0}", count);

        // Gives the pager the total so it can work out the number of pages.
        svpPanel.CollectionCount = count;
        svpPanel.UpdatePageProgress();
    }

    public override string GetMainButtonTitle()
    {
        return string.Empty;
    }

    public override string GetSecondaryButtonTitle()
    {
        return string.Empty;
    }

    public override void SubCategoryFillComplete()
    {
    }
}
