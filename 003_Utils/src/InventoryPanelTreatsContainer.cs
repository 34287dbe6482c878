/*
 * Builds the inventory's treat cells, one for each entry in TreatsManager.Instance.Treats, and
 * wires each cell's tap to give a treat or open the treats shop. GetCells instantiates the cell
 * prefab under the given parent and skips any entry whose cell component or player treat is
 * missing. It then stores the result in the inherited cells list. CategorySelected shows the
 * watch-ad button and hides the paginated scroll content. When treats are being given to all cats
 * from a room camera, it also fills the kitty count text.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Treats Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/TreatsContainer")]
public class InventoryPanelTreatsContainer : InventoryShopPanelCategoryContainer
{
    /// <summary>
    /// Filled by CategorySelected with the cats in the room over the room's total. For example, 3
    /// cats present, TotalNumberOfCats 4 and AdditionalNumberOfCats 1 gives "3 / 5".
    /// </summary>
    string CountFormat => "{0} / {1}";

    public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
    {
		// A new list replaces the previous one on every call, so the container keeps only the
		// cells from the latest build.
		cells = new List<InventoryShopPanelCell>();

        // The loop index is also the position in the Treats list, which the first-time lock and
        // Configure rely on. Skipped entries leave gaps, so there can be fewer cells than treats.
        for (int i = 0; i < TreatsManager.Instance.Treats.Count; i++)
		{
			GameObject cellGO =  GameObject.Instantiate(cellPrefab, cellParent);
			if(cellGO == null)
			{
				continue;
			}
			InventoryShopPanelCell cell = cellGO.GetComponent<InventoryShopPanelCell>();
			if(cell == null)
			{
				continue;
			}

            // The player's owned stock is looked up by treat id; with no stock record the entry
            // gets no cell at all.
            Treat treat = PlayerTreats.Instance.GetTreat(TreatsManager.Instance.Treats[i].TreatId);
			if(treat == null)
			{
				continue;
			}

            TreatItem item = TreatsManager.Instance.Treats[i];
			if(item == null)
			{
				continue;
			}

            //First time user experience. Disable the second and third treats
            if(!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
            {
                // Until the first-time flow is done, only indices 1 and 2 are locked. Index 0
                // stays usable, and the give-treat tutorial taps it through GetCellAtIndex(0). The
                // locked state is also passed to Configure as its last argument.
                if(i == 1 || i == 2){
                    cell.Interactable = false;
                }
            }
            else
            {
                cell.Interactable = true;
            }

			((InventoryTreatsCell) cell).Configure(TreatsManager.Instance.Treats[i], delegate
			{
				if(treat != null)
				{
					// With stock above zero, the treat goes either to every cat or through
					// GiveTreat, and the inventory panel is hidden. With zero stock the tap opens
					// the treats shop instead.
					if(treat.amount > 0)
					{
						if(TreatsManager.Instance.GivingAllTreats)
						{
							// The flag is cleared before GiveTreatsAll, so give-to-all applies to
							// this one tap only.
							TreatsManager.Instance.GivingAllTreats = false;
							TreatsManager.Instance.GiveTreatsAll(treat, item);
						}
						else
						{
							TreatsManager.Instance.GiveTreat(item);
						}
						Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Hide();
					}
					else
					{
						Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopTreatsPanel));
					}
				}
				else
				{
					Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopTreatsPanel));                               
				}
			}, !cell.Interactable);

			cells.Add(cell);
		}
        return cells;
    }

    public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform cellParent)
    {
        // Treats have no subcategories; callers get null, not an empty list.
        return null;
    }

    public override void CategorySelected()
    {
        InventoryPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
        if (panel == null)
        {
            return;
        }
        panel.UpdateWatchButton();
        panel.WatchAdButton.gameObject.SetActive(true);
        panel.ScrollViewPagination.Content.gameObject.SetActive(false);

        RoomManager room = HouseController.Instance.CurrentRoom;
        if (room == null)
        {
            return;
        }

        // The count shows only when the text field exists, the camera is in room view and
        // give-to-all mode is on.
        if (panel.KittieCountText != null && MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room && TreatsManager.Instance.GivingAllTreats)
        {
            panel.KittieCount.gameObject.SetActive(true);
            panel.KittieCountText.text = string.Format(CountFormat, room.RoomKitties.KittiesInRoom.Count, room.RoomKitties.TotalNumberOfCats + room.AdditionalNumberOfCats);
        }
    }

    public override void MainButtonPressed() { }
    public override void SecondaryButtonPressed() { }
    public override void SubCategorySelected(int tabIndex) { }
    public override string GetMainButtonTitle()
	{
        return string.Empty;
	}

	public override string GetSecondaryButtonTitle()
	{
        return string.Empty;
	}

	public override void SubCategoryFillComplete() { }
}
