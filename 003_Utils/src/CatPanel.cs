/*
 * Builds an activity feed for kitties in the house that have a last used item, one cell each, with
 * text naming the kitty and the item. Selecting a cell opens the map at an exploring kitty's
 * location, or else moves the camera to the kitty in its room, and then hides the panel. Cells are
 * rebuilt on each show and destroyed on hide, and the count label shows how many cells were made.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CatPanel : Panel
{
    [SerializeField]
    private ActivityCell activityCellPrefab;

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Transform scrollContentParent;

    [SerializeField]
    private TextMeshProUGUI count;

    private List<ActivityCell> cells;

    protected override void OnShow()
    {
        base.OnShow();
        FillItems();

        scrollRect.verticalNormalizedPosition = 1f;
    }

    protected override void OnHide()
    {
        ClearItems();

        base.OnHide();
    }

    private void ClearItems()
    {
        foreach (var child in scrollContentParent)
        {
            Destroy(((Transform)child).gameObject);
        }
        cells.Clear();
    }

    private void FillItems()
    {
        if (cells == null)
            cells = new List<ActivityCell>();

        ActivityCell cell;

        var shopItems = ItemManager.Instance.ShopItems;
        ShopItem shopItem;
        string itemName;
        System.DateTime activityDate;
        foreach (var kitty in PlayerKitties.Instance.CatCollectionInHouse)
        {
            if (string.IsNullOrEmpty(kitty.lastUsedItemId))
            {
                continue;
            }

            cell = Instantiate(activityCellPrefab, scrollContentParent);
            if (cell != null)
            {
                // An item id that matches no shop item leaves the item name empty instead of
                // failing.
                shopItem = shopItems.FirstOrDefault(x => x.ItemId == kitty.lastUsedItemId);
                itemName = shopItem != null ? shopItem.ItemName : string.Empty;
                // MinValue means no date was stored, so the current time is shown instead.
                activityDate = kitty.lastUsedDate != System.DateTime.MinValue ? kitty.lastUsedDate : System.DateTime.Now;
                cell.Configure(kitty, string.Format(Translation.Get("Panels/CatPanel/ActivityCell/Info"), kitty.Name, itemName), activityDate, (cat) =>
                {
                    if (cat.exploring)
                    {
                        var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                        if (mapPanel != null)
                        {
                            mapPanel.ShowWithLocation(cat.locationObject);
                        }
                    }
                    else
                    {
                        var kittyGo = HouseController.Instance.FindCatInRooms(cat.catId);
                        // Started on the camera rather than this panel, so the coroutine does not
                        // depend on this panel staying active after Hide.
                        MasterCamera.Instance.StartCoroutine(SetCamNode(kittyGo));
                    }

                    Hide();
                });
                cells.Add(cell);
            }
        }

        count.text = string.Format("{0}", cells.Count);
    }

    private IEnumerator SetCamNode(GameObject newKitty)
    {
        // Waits until the end of the frame before entering kitty cam on the controller found under
        // the kitty's object.
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false);
    }
}
