/*
 * Drives the floating button bar shown while furniture is being placed. It renders on the UI
 * camera and follows a world object each frame. It forwards rotate, swap-room, return-to-storage,
 * cancel and confirm presses to the placement guide, ItemPlacement, the camera and the HUD panel.
 * The bar stays hidden from Awake until Update first runs with followObject set. Update also
 * watches the PanelManager's active panel, so the canvas drops to a lower sorting order while the
 * settings, currency or store panel is open. Helper labels are hidden after a delay each time the
 * component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FurniturePlacementCanvas : MonoBehaviour
{
    [SerializeField] private Canvas canvas;

    [Header("Buttons")]
    [SerializeField] private KittyButton finaliseButton;
    [SerializeField] private KittyButton rotateButton;
    [SerializeField] private KittyButton swapRoomButton;
    [SerializeField] private KittyButton returnButton;

    [Header("Placement")]
    [SerializeField] private Vector3 offset;
    [SerializeField] private RectTransform buttonParent;
    [SerializeField] private RectTransform canvasRect;
    [SerializeField] private ItemPlacementGuide itemPlacementGuide;
    [SerializeField] private Transform costContainer;

    [HideInInspector] public Transform followObject;
    private Camera mainCamera;

    [Header("Text")]
    [SerializeField] private TextMeshProUGUI swapRoomText;
    [SerializeField] private TextMeshProUGUI returnText;
    [SerializeField] private TextMeshProUGUI rotateText;
    [SerializeField] private TextMeshProUGUI furnitureCost;

    private bool settingsPanelActive = false;
    private bool shopCurrencyPanelActive = false;
    private bool shopPanelActive = false;

    /// <summary>
    /// Set by DisableSwapRoom and cleared by a call to EnableSwapRoom with FTU false; while it is
    /// set, EnableSwapRoom(true) leaves the swap button disabled.
    /// </summary>
    private bool FTULockdown;

    private void Awake()
    {
        mainCamera = MasterCamera.Instance.MainCam;

        // The canvas is drawn by the scene object named UICamera, and its sorting order and plane
        // distance decide how it layers against other UI on that camera.
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        // Once the tutorial is finished the canvas sits at order 2, a tenth of the way from the
        // near to the far clip plane; during the tutorial it sits at order 1 at 80%. With near 0.3
        // and far 1000 that is about 100.3 versus 800.1.
        if(StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            canvas.sortingOrder = 2;
            canvas.planeDistance = Mathf.Lerp(canvas.worldCamera.nearClipPlane, canvas.worldCamera.farClipPlane, 0.1f);
        }
        else
        {
            canvas.sortingOrder = 1;
            canvas.planeDistance = Mathf.Lerp(canvas.worldCamera.nearClipPlane, canvas.worldCamera.farClipPlane, 0.8f);
        }
        
        // Hidden until Update runs with a followObject, so it first appears already positioned
        // over that object.
        canvasRect.gameObject.SetActive(false);
    }

    private FurnitureItem GetFurnitureItem()
    {
        return itemPlacementGuide.GetComponentInParent<FurnitureItem>();
    }

    private void OnEnable()
    {
        // The coroutine waits with WaitForSecondsRealtime, which counts unscaled time, so the
        // labels hide on schedule even when the time scale changes.
        StartCoroutine(ShowHelperText(PlayerDataManager.Instance.Furniture.DescriptionDuration));
    
        FurnitureItem item = GetFurnitureItem();

        if (item != null)
        {
            // The n0 format groups thousands and drops decimals, so a cost of 12500 shows as
            // 12,500 under an English culture, after the TextMeshPro coin sprite.
            furnitureCost.text = string.Format("<sprite name=\"Coin\">{0}", item.Data.ItemCost.CostAmount.ToString("n0"));

        }
    }
    
    IEnumerator ShowHelperText(float time)
    {
        yield return new WaitForSecondsRealtime(time);
        
        swapRoomText.gameObject.SetActive(false);
        returnText.gameObject.SetActive(false);
        rotateText.gameObject.SetActive(false);
    }

    public void ChangeCanvasSortingOrder()
    {
        // Any of the three panels being open drops the canvas to order 1; with none open it
        // returns to 2.
        if(settingsPanelActive || shopCurrencyPanelActive || shopPanelActive)
        {
            canvas.sortingOrder = 1;
        }
        else
        {
            canvas.sortingOrder = 2;
        }
    }

    public void ShowCostContainer(bool show = true)
    {
        costContainer.gameObject.SetActive(show);
    }

    public void ShowMoveToStorage(bool show = true)
    {
        returnButton.gameObject.SetActive(show);
    }

    public void RotatePressed()
    {
        itemPlacementGuide.Rotate(false);
    }

    /// <summary>
    /// Locks the swap-room button whatever FTU is passed; the lock lasts until EnableSwapRoom is
    /// called with FTU false.
    /// </summary>
    public void DisableSwapRoom(bool FTU = false)
    {
        FTULockdown = true;
        swapRoomButton.Interactable = false;
    }

    public void SwapRoomPressed()
    {
        if (itemPlacementGuide == null)
        {
            return;
        }

        ItemPlacement.Instance.SwapFurnituresRoom(itemPlacementGuide);
    }
    
    public void ReturnToInventoryPressed()
    {
        if (itemPlacementGuide == null)
        {
            return;
        }

        ItemPlacement.Instance.RemoveItem(itemPlacementGuide);

        // When the removed guide was the last one, placement is finalised and the camera returns
        // to the room view; otherwise FinaliseItems runs with a different flag set and the camera
        // stays put.
        if (ItemPlacement.Instance.PlacementGuides.Count == 0)
        {
            ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
            MasterCamera.Instance.ReturnToRoom(false);
        }
        else
        {
            ItemPlacement.Instance.FinaliseItems(false, false, true, false, true);
        }
    }

    public void CancelFurniturePressed()
    {
        ItemPlacement.Instance.CancelPurchase();
    }

    /// <summary>
    /// True while the player owns more copies than are placed, e.g. 3 owned and 2 placed, meaning
    /// an owned copy is still unplaced.
    /// </summary>
    private bool IsFreeItem(ShopFurnitureItem item)
    {
        return ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item);
    }

    private void ProcessFurnitureItem(ShopFurnitureItem item)
    {

        // A single-quantity item, or any item during the tutorial, ends placement and returns to
        // the room; otherwise the current placement is finalised and placement of the same item
        // starts again.
        if (item.Quantity == 1 || !StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
            MasterCamera.Instance.ReturnToRoom(false);
        }
        else
        {
            ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
            ItemPlacement.Instance.PlaceFurnitureItem(item, false);
        }
    }

    /// <summary>
    /// An item with copies left in stock may go on to place the next copy; any other ends the edit as Done does.
    /// </summary>
    public void ConfirmFurniturePressed()
    {
        ShopFurnitureItem item = GetFurnitureItem().Data;
        if (IsFreeItem(item))
        {
            ProcessFurnitureItem(item);
        }
        else
        {
            // With no unplaced copy left, confirmation is handed to the HUD panel's own
            // ConfirmFurniturePressed.
            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ConfirmFurniturePressed();
        }
    }

    public void EnableFinalise()
    {
        if(finaliseButton != null)
        {
            finaliseButton.Interactable = true;
        }
    }

    /// <summary>
    /// An FTU call cannot lift a lock set by DisableSwapRoom; a call with FTU false always enables
    /// the button and clears the lock.
    /// </summary>
    public void EnableSwapRoom(bool FTU = false)
    {
        if (FTULockdown && FTU)
        {
            return;
        }

        FTULockdown = false;
        swapRoomButton.Interactable = true;
    }

    public void DisableFinalise()
    {
        if (finaliseButton != null)
        {
            finaliseButton.Interactable = false;
        }
    }

    /// <summary>
    /// force true disables both the swap-room and return buttons; false enables both again.
    /// </summary>
    public void DisableSwapRoomAndRemoveItem(bool force = true)
    {
        swapRoomButton.Interactable = !force;
        returnButton.Interactable = !force;
    }
    

    private void Update()
    {
        if (followObject == null)
        {
            return;
        }

        // The offset is added after GetScreenCoordsFromObject has clamped, and that clamp already
        // widens its margins by the offset.
        buttonParent.anchoredPosition = GetScreenCoordsFromObject(followObject, true) + offset;

        // Opening and closing of the settings, currency and store panels are detected here.
        if (Singleton<PanelManager>.Instance.GetActivePanel() == Singleton<PanelManager>.Instance.GetPanel<SettingsPanel>() && !settingsPanelActive)
        {
            // Each flag flips once per open or close, so ChangeCanvasSortingOrder runs only on
            // changes; the else-if chain handles one change per frame, so going straight from one
            // panel to another takes two frames to settle.
            settingsPanelActive = true;
            ChangeCanvasSortingOrder();
        }
        else if (Singleton<PanelManager>.Instance.GetActivePanel() == Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>() && !shopCurrencyPanelActive)
        {
            shopCurrencyPanelActive = true;
            ChangeCanvasSortingOrder();
        }
        else if (Singleton<PanelManager>.Instance.GetActivePanel() == Singleton<PanelManager>.Instance.GetPanel<StorePanel>() && !shopPanelActive)
        {
            shopPanelActive = true;
            ChangeCanvasSortingOrder();
        }
        else if (Singleton<PanelManager>.Instance.GetActivePanel() != Singleton<PanelManager>.Instance.GetPanel<SettingsPanel>() && settingsPanelActive)
        {
            settingsPanelActive = false;
            ChangeCanvasSortingOrder();
        }
        else if (Singleton<PanelManager>.Instance.GetActivePanel() != Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>() && shopCurrencyPanelActive)
        {
            shopCurrencyPanelActive = false;
            ChangeCanvasSortingOrder();
        }
        else if (Singleton<PanelManager>.Instance.GetActivePanel() != Singleton<PanelManager>.Instance.GetPanel<StorePanel>() && shopPanelActive)
        {
            shopPanelActive = false;
            ChangeCanvasSortingOrder();
        }
        
        // Shows the bar on the first frame it has a followObject, after its position has been set
        // above.
        if (!canvasRect.gameObject.activeSelf)
        {
            canvasRect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Maps the world position to canvas coordinates centred on the middle: viewport (0.5, 0.5)
    /// becomes (0, 0), and on a 1080 by 1920 canvas viewport (1, 0) becomes (540, -960).
    /// </summary>
    public Vector3 GetScreenCoordsFromObject(Transform worldObj, bool clamped)
    {
        GameObject tracked = worldObj.gameObject;

        Vector2 viewPos = mainCamera.WorldToViewportPoint(tracked.transform.position);

        // clamped only limits the viewport point to 0..1; the canvas-edge clamp below is applied
        // either way.
        if (clamped)
        {
            viewPos = new Vector2(Mathf.Clamp01(viewPos.x), Mathf.Clamp01(viewPos.y));
        }

        Vector2 screenPos = new Vector2(((viewPos.x * canvasRect.sizeDelta.x) - canvasRect.sizeDelta.x * 0.5f),
                                       ((viewPos.y * canvasRect.sizeDelta.y) - canvasRect.sizeDelta.y * 0.5f));

        // Keeps the button group, plus offset, inside the canvas: with a 1080-wide canvas, a
        // 200-wide group and an offset.x of 20, x is held between -420 and 420.
        float minX = (-canvasRect.sizeDelta.x / 2) + ((buttonParent.sizeDelta.x / 2) + offset.x);
        float maxX = (canvasRect.sizeDelta.x / 2) - ((buttonParent.sizeDelta.x / 2) + offset.x);
        screenPos.x = Mathf.Clamp(screenPos.x, minX, maxX);
        
        float minY = (-canvasRect.sizeDelta.y / 2) + ((buttonParent.sizeDelta.y / 2) + offset.y);
        float maxY = (canvasRect.sizeDelta.y / 2) - ((buttonParent.sizeDelta.y / 2) + offset.y);
        screenPos.y = Mathf.Clamp(screenPos.y, minY, maxY);
        
        // The Vector2 converts to the Vector3 return type with z set to 0.
        return screenPos;
    }
    
}
