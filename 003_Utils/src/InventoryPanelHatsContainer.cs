/*
 * Lists the owned hats; clicking one shows it in the preview with its XP bonus, and the main
 * button either puts it on the selected kitty or gives it, then closes the panels. The inventory
 * panel and its preview cell are fetched once through lazy properties and cached in fields.
 * CategorySelected clears the selection and auto-clicks the first cell left from the last GetCells
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Hardware Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/HatsContainer")]
public class InventoryPanelHatsContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Set by a cell's click callback; MainButtonPressed acts on it.
    /// </summary>
    ShopHatItem selectedHat;
    InventoryPreviewCell previewCell;
    InventoryPanel inventoryPanel;

    /// <summary>
    /// Cached on first use; depends on InventoryPanelRef, and the panel's preview cell must be an
    /// InventoryPreviewCell.
    /// </summary>
    InventoryPreviewCell PreviewCell
    {
        get
        {
            if(previewCell == null)
            {
                previewCell = (InventoryPreviewCell)InventoryPanelRef.PanelPreviewCell;
            }

            return previewCell;
        }
    }

    InventoryPanel InventoryPanelRef
    {
        get
        {
            if(inventoryPanel == null)
            {
                inventoryPanel = PanelManager.Instance.GetPanel<InventoryPanel>();
            }

            return inventoryPanel;
        }
    }

    /// <summary>
    /// Runs when the asset loads, dropping any hat left selected from earlier.
    /// </summary>
    private void OnEnable()
    {
        selectedHat = null;
    }

    /// <summary>
    /// Builds one cell per owned hat, skipping nulls; the prefab's cell must be an
    /// InventoryHatCell.
    /// </summary>
    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
        cells = new List<InventoryShopPanelCell>();

        foreach (ShopHatItem hat in HatManager.Instance.AllOwnedHats())
        {
            if(hat == null)
            {
                continue;
            }

            GameObject cellGO = Instantiate(cellPrefab, cellParent);
            if(cellGO == null)
            {
                continue;
            }

            InventoryShopPanelCell cell = cellGO.GetComponent<InventoryShopPanelCell>();
            if (cell == null)
            {
                continue;
            }

            cells.Add(cell);

            ((InventoryHatCell)cell).Configure(hat, delegate {

                // Deselect all first so only the clicked cell ends up highlighted.
                foreach(InventoryShopPanelCell c in cells)
                {
                    c.Select(false);
                }
               
                selectedHat = hat;

                // Passing SpriteManager.TransparentSprite gives the preview a blank image as
                // fallback.
                InventoryPanelRef.ConfigurePreviewCell(ManagedSprite.GetParameterWrapper(hat, false, SpriteManager.TransparentSprite), hat.ItemName, Translation.Get("Panels/Common/Term/EquipHat"), string.Empty, string.Empty, true);

                PreviewCell.MainButton.Interactable = selectedHat != null;

                PreviewCell.ConfigureMultipliers(hat);

                cell.Select(true);
            });
        }

        return cells;
    }

    /// <summary>
    /// Makes the kitty's room the current room, moves the camera to the CameraNode under the kitty,
    /// and marks it the selected kitty; a null kitty is ignored.
    /// </summary>
    public void EnterKittyCam(KittyController kitty, bool instant = false)
    {
        if (kitty == null)
        {
            return;
        }

        HouseController.Instance.CurrentRoom = HouseController.Instance.FindRoomWithCat(kitty.Attributes.catId);
        MasterCamera.Instance.SetCamNode(kitty.GetComponentInChildren<CameraNode>(), instant);

        PlayerKitties.Instance.SelectedKitty = kitty.Attributes;
    }

    public override void CategorySelected()
    {
        // Hides the ad button, kitty counter and pagination strip.
        InventoryPanelRef.WatchAdButton.gameObject.SetActive(false);
        InventoryPanelRef.KittieCount.gameObject.SetActive(false);
        InventoryPanelRef.ScrollViewPagination.Content.gameObject.SetActive(false);

        selectedHat = null;
        PreviewCell.MainButton.Interactable = selectedHat != null;
        PreviewCell.Clear();

        if (selectedHat == null && cellPrefab != null && cells.Count > 0)
        {
            // Opening the tab with a hat already previewed.
            cells[0].OnCellSelected();
        }
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
    {
        return null;
    }

    /// <summary>
    /// When the panel allows equipping, the hat goes onto the cat and the camera returns to that
    /// kitty; otherwise the hat is given through HatManager. Both paths close the inventory panel.
    /// </summary>
    public override void MainButtonPressed()
    {
        if(InventoryPanelRef.CanEquipHat)
        {
            HatManager.Instance.AssignHatToCat(selectedHat);

            // Refocus on the kitty cam
            // We want to ensure no kitty cams have left the camera,
            // that will block all the tutorial and nav points inside it
            // Safer to refocus on the cat after a hat swap
            if (PlayerKitties.Instance.SelectedKitty != null)
            {
                string catID = PlayerKitties.Instance.SelectedKitty.catId;

                GameObject kittyGO = HouseController.Instance.FindCatInRooms(catID);

                if (kittyGO != null)
                {
                    KittyController loadedKitty = kittyGO.GetComponent<KittyController>();

                    if (loadedKitty != null)
                    {
                        EnterKittyCam(loadedKitty);
                    }
                }
            }

            // The cat collection panel is closed too, so the view lands on the kitty cam.
            PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>().Hide();
            InventoryPanelRef.Hide();
        }
        else
        {
            HatManager.Instance.GiveHat(selectedHat);
            InventoryPanelRef.Hide();
        }
    }

    public override void SecondaryButtonPressed()
    {
    }

    public override void SubCategorySelected(int tabIndex)
    {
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
