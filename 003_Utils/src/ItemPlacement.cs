/*
 * Runs the furniture session for the current room. Buying a shop item starts Placing mode, and a
 * timed touch-hold on a piece of furniture starts Editing mode; both hide the normal HUD and give
 * every item in the room a placement guide as a child object. Update plays tutorial tap hands,
 * times the hold, and drags the selected item by raycasting the finger onto the guide layer and a
 * ground plane, with grid snapping. Each change re-runs a validation pass one frame later, which
 * sets the confirm, buy, shop and swap-room controls. FinaliseItems ends or pauses a session: it
 * commits or discards the new item, saves the room, clears or deselects guides and restores the
 * HUD. After half a second it fires completion callbacks and leaves FurniturePlacementState. The
 * methods share currentEditMode, placementGuides, currentlySelectedFurniture and
 * newItemBeingPlacedPlacementGuide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;
using System;
using UnityEngine.UI;

public class ItemPlacement : MonoBehaviour
{
    #region Delegates

    /// <summary>
    /// Raised by FinaliseItems with the item that was just committed, and only while switchRooms is
    /// false.
    /// </summary>
    public delegate void ItemPlacementDelegate(FurnitureItem item);
    public event ItemPlacementDelegate onItemPlaced;

    /// <summary>
    /// Raised at the end of EditAllFurnitureItems, after the guides are built and any initial
    /// selection has been made.
    /// </summary>
    public delegate void EditModeEnteredDelegate();
    public event EditModeEnteredDelegate onEditModeEntered;

    /// <summary>
    /// Raised by CheckPlacement only when snapping and clamping leave the dragged item at a
    /// different position than before.
    /// </summary>
    public delegate void FurnitureMovedDelegate();
    public event FurnitureMovedDelegate onFurnitureMoved;

    public delegate void OnCompleteDelegate();
    /// <summary>
    /// One-shot callback: FinaliseItemIE invokes it and then clears it. SetCompletionDelegate
    /// assigns it.
    /// </summary>
    private OnCompleteDelegate onCompleteCallback;

    /// <summary>
    /// Invoked on every completed finalise. Unlike onCompleteCallback, it is never cleared here, so
    /// it persists across sessions.
    /// </summary>
    public OnCompleteDelegate onFurnitureEditComplete;

    public delegate void OnDonePressedDelegate();

    /// <summary>
    /// One-shot: DonePressed clears it after invoking, so subscribers must register again for each
    /// press.
    /// </summary>
    public OnDonePressedDelegate onDonePressed;

    #endregion Delegates

    #region Enums

    /// <summary>
    /// None means no session is running. PlaceFurnitureItem sets Placing and EditAllFurnitureItems
    /// sets Editing. FinaliseItems sets SwappingRooms when called with swapRooms.
    /// </summary>
    public enum EditModes { None, Placing, Editing, SwappingRooms }

    /// <summary>
    /// EditTouchStarted sets Waiting. Update moves Waiting to Holding and Holding to Null.
    /// DelayCleanupEditPopup also resets the state to Null.
    /// </summary>
    public enum EditHoldStates { Null, Waiting, Holding }

    #endregion Enums

    #region Variables

    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static ItemPlacement Instance { get; private set; }

    [SerializeField] private FurnitureItem testPropPrefab;

    [SerializeField] private GameObject placementGuidePrefab;

    [SerializeField] private GameObject editPopupPrefab;

    [SerializeField] private Canvas moveCanvas;

    /// <summary>
    /// Holds the LockCatVisits value captured in PlaceFurnitureItem. FinaliseItems writes it back
    /// when the session is not just returning an item to inventory.
    /// </summary>
    private bool lockVisitStatusBeforeEdit;

    private bool lockXPStatusBeforeEditFurniture;

    private ItemPlacementGuide currentlySelectedFurniture;

    public ItemPlacementGuide CurrentlySelectedFurniture
    {
        get { return currentlySelectedFurniture; }
    }

    /// <summary>
    /// World offset from the guide's InteractionPoint to where the finger first hit the guide.
    /// DragGridPosition subtracts it so the item does not jump under the finger.
    /// </summary>
    private Vector3 dragFingerOffset;

    private List<ItemPlacementGuide> placementGuides;

    public List<ItemPlacementGuide> PlacementGuides
    {
        get { return placementGuides; }
    }

    /// <summary>
    /// Starts at MinValue so the first tap hand shows at once. Confirm and buy prompts share this
    /// timer, which allows at most one hand every 3 seconds.
    /// </summary>
    private DateTime lastHandShowTime = DateTime.MinValue;

    /// <summary>
    /// Guide of the item being bought in Placing mode. RemoveItem sets it to null once that item is
    /// discarded.
    /// </summary>
    private ItemPlacementGuide newItemBeingPlacedPlacementGuide;

    private EditModes currentEditMode;

    public EditModes CurrentEditMode
    {
        get { return currentEditMode; }
    }

    private bool showHandOnDone;

    public bool ShowHandOnDone
    {
        get { return showHandOnDone; }
        set {
            showHandOnDone = value;
            MKLog.Log("SETTING SHOW HAND ON DONE TO: " + value, "green");
        }
    }

    private bool showHandOnBuy;

    public bool ShowHandOnBuy
    {
        get { return showHandOnBuy; }
        set {
            showHandOnBuy = value;
            MKLog.Log("SETTING SHOW HAND ON BUY TO: " + value, "green");
        }
    }

    /// <summary>
    /// Update starts or continues a drag only while this is true. CreatePlacementGuide and
    /// EditTouchReleased set it.
    /// </summary>
    private bool editIsReady;

    #region Editing Furniture Variables

    /// <summary>
    /// True from a successful CheckForDragBegin until no touches remain.
    /// </summary>
    private bool dragging;

    private bool switchRooms;

    private EditHoldStates editHoldState;

    public EditHoldStates EditHoldState
    {
        get { return editHoldState; }
    }

    /// <summary>
    /// Seconds of single-finger touch since EditTouchStarted, counted across both the Waiting and
    /// Holding phases.
    /// </summary>
    private float editHoldTime;

    /// <summary>
    /// The full hold is 0.15 s waiting plus 0.4 s filling, 0.55 s in total. For example,
    /// editHoldTime 0.35 gives an adjusted time of 0.2 and a fill of 0.5.
    /// </summary>
    private const float editHoldTimeRequirement = 0.4f;

    private const float editHoldWaitTime = 0.15f;

    private FurnitureItem editHeldItem;

    private FurnitureEditPopup editPopup;

    private Vector3 editTouchStartPos;

    #endregion Editing Furniture Variables

    #region Furniture UI Lockdown

    /// <summary>
    /// Passed as hideSwapRoomAndRemoveItem when the new item's guide is created. PlaceFurnitureItem
    /// clears it once all tutorial groups are completed.
    /// </summary>
    private bool forceBuyNextShow;

    public bool ForceBuyNextShow
    {
        get { return forceBuyNextShow; }
        set { forceBuyNextShow = value; }
    }

    /// <summary>
    /// When set, the cancel and shop buttons are disabled and guides get swap-room and remove
    /// disabled.
    /// </summary>
    private bool lockFurnitureRemoval;

    public bool LockFurnitureRemoval
    {
        get { return lockFurnitureRemoval; }
        set { lockFurnitureRemoval = value; }
    }

    /// <summary>
    /// When set, the confirm button stays non-interactable even if every guide is valid.
    /// </summary>
    private bool lockFurnitureDone;

    public bool LockFurnitureDone
    {
        get { return lockFurnitureDone; }
        set { lockFurnitureDone = value; }
    }

    /// <summary>
    /// Disables the shop button. FinaliseItemIE resets it to false.
    /// </summary>
    private bool lockFurnitureAdd;

    public bool LockFurnitureAdd
    {
        get { return lockFurnitureAdd; }
        set { lockFurnitureAdd = value; }
    }

    /// <summary>
    /// When set and tutorials are incomplete, no kitty is sent to walk to a newly placed item.
    /// </summary>
    private bool lockInteractionOnPlacement;

    public bool LockInteractionOnPlacement
    {
        get { return lockInteractionOnPlacement; }
        set { lockInteractionOnPlacement = value; }
    }

    /// <summary>
    /// Blocks EditTouchStarted, so a hold can never open edit mode.
    /// </summary>
    public bool LockFurnitureEditing {
        get; set;
    }

    /// <summary>
    /// These buttons are fetched from the HUD panel in Start. Update, SetupButtons and the
    /// validation pass use them, so the HUD panel has to exist when Start runs.
    /// </summary>
    private KittyButton cancelButton;

    private KittyButton confirmButton;

    private KittyButton buyButton;

    private KittyButton shopButton;

    private KittyButton cancelInitButton;

    #endregion Furniture UI Lockdown

    #region Tutorial

    /// <summary>
    /// At most one tutorial hand is tracked, and KillHand removes it before a new one is shown.
    /// </summary>
    private TutorialHand tutorialHand;

    #endregion Tutorial

    /// <summary>
    /// Played through MKAudioManager each time a drag moves the item to a new position.
    /// </summary>
    private string moveFurnitureClipName = "shifting furniture";

    #endregion Variables

    #region Set Up

    /// <summary>
    /// Creates the guide list before any other object's Start can start a session.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        placementGuides = new List<ItemPlacementGuide>();
    }

    private void Start()
    {
        HUDPanel panel = PanelManager.Instance.GetPanel<HUDPanel>();
        if (panel != null)
        {
            cancelButton = panel.FurnitureCancelButton;
            confirmButton = panel.FurnitureConfirmButton;
            buyButton = panel.FurniturePurchasePopup.BuyButton;
            shopButton = panel.FurnitureShopButton;
            cancelInitButton = panel.FurnitureCancelledButton;
        }
    }

    #endregion Set Up

    #region Tutorial

    /// <summary>
    /// The Unity bool conversion is false for destroyed objects too, so a hand that was already
    /// destroyed is skipped.
    /// </summary>
    private void KillHand() {
        if (tutorialHand) {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    #endregion Tutorial

    /// <summary>
    /// Clears the delegate after invoking it, so a handler that subscribes again from inside the
    /// call is dropped as well.
    /// </summary>
    public void DonePressed() {
        if (onDonePressed != null) {
            onDonePressed();
        }
        onDonePressed = null;
    }

    #region Update

    /// <summary>
    /// Runs four phases each frame: tutorial hand prompts, hold timing, drag handling, and
    /// re-arming allowDragBegin.
    /// </summary>
    private void Update()
    {
        if (currentEditMode != EditModes.None) {
            if (confirmButton.Interactable && showHandOnDone) {
                // When both buttons qualify, the confirm branch resets the shared timer first, so
                // the buy branch waits another 3 seconds.
                if ((System.DateTime.Now - lastHandShowTime).TotalSeconds > 3f) {
                    lastHandShowTime = System.DateTime.Now;
                    KillHand();
                    tutorialHand = PawManager.Instance.PlayTapHandOnUI(confirmButton.transform as RectTransform, 0.3f, 1f);
                    // The hand plays once and is not looped. The throttle decides when the next
                    // one appears.
                    tutorialHand.Looping = false;
                }
            }

            if (buyButton.Interactable && showHandOnBuy) {
                if ((System.DateTime.Now - lastHandShowTime).TotalSeconds > 3f) {
                    lastHandShowTime = System.DateTime.Now;
                    KillHand();
                    tutorialHand = PawManager.Instance.PlayTapHandOnUI(buyButton.transform as RectTransform, 0.3f, 1f);
                    tutorialHand.Looping = false;
                }
            }
        }

        // Time advances only with the room camera active and exactly one touch. With any other
        // touch count the state simply stays Waiting.
        if (editHoldState == EditHoldStates.Waiting) {
            if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room) {
                if (InputHelper.touches.Length == 1) {
                    editHoldTime += Time.deltaTime;
                    if (editHoldTime >= editHoldWaitTime) {
                        editHoldState = EditHoldStates.Holding;
                        EditTouchEnteredHoldingState();
                    }
                }
            }
        }
        else if (editHoldState == EditHoldStates.Holding) {
            if (InputHelper.touches.Length == 1) {
                editHoldTime += Time.deltaTime;

                // Subtracts the waiting phase so the popup fill starts at 0 when Holding begins.
                float adjustedTime = editHoldTime - editHoldWaitTime;
                editPopup.SetFill(adjustedTime / editHoldTimeRequirement);

                if (adjustedTime >= editHoldTimeRequirement) {
                    // Setting Null first stops this branch from firing EditTouchComplete again on
                    // later frames.
                    editHoldState = EditHoldStates.Null;
                    EditTouchComplete();
                }
            }
        }

        if (currentEditMode != EditModes.None) {
            if (InputHelper.touches.Length > 0) {
                if (editIsReady) {
                    if (dragging) {
                        // Finger position in pixels relative to the screen centre.
                        Vector3 touchCentre = InputHelper.touches[0].position - new Vector2(Screen.width, Screen.height) * 0.5f;

                        // Because of the OR, the smaller threshold decides. At 1920x1080 any touch
                        // more than 270 px from the centre scrolls the camera, and the speed is
                        // proportional to that distance.
                        if (touchCentre.magnitude > Screen.width * 0.25f || touchCentre.magnitude > Screen.height * 0.25f) {
                            Vector3 direction = MasterCamera.Instance.MainCam.transform.rotation * new Vector3(touchCentre.x, 0, touchCentre.y);
                            MasterCamera.Instance.MoveRoomPlacementCam(direction * Time.deltaTime);
                        }

                        // The camera scrolls first, then the item follows the finger for this
                        // frame.
                        CheckPlacement(InputHelper.touches[0].position);
                    }
                    else {
                        // New drags are blocked over UI and until allowDragBegin has been
                        // re-armed.
                        if (allowDragBegin && !InputHelper.IsPointerOverUIObject()) {
                            CheckForDragBegin(InputHelper.touches[0].position);
                        }
                    }
                }
            }
            else {
                // Lifting every finger ends the drag.
                dragging = false;
            }
        }

        // EditTouchStarted clears the flag, so the touch that opened edit mode cannot start a drag
        // until it is lifted.
        if (InputHelper.touches.Length == 0) {
            allowDragBegin = true;
        }
    }

    bool allowDragBegin = true;

    #endregion Update

    #region Furniture Editing

    /// <summary>
    /// complete ends the session. swapRooms hides the grid and leaves SwappingRooms mode.
    /// returnCurrentItemToInventory keeps the session and reselects a random guide, and fromPopup
    /// limits that choice to guides of the same item. With the default ignoreSavingNewItem true,
    /// the new item is not committed and is removed on complete.
    /// </summary>
    public void FinaliseItems(bool complete = true,
        bool swapRooms = false,
        bool returnCurrentItemToInventory = false,
        bool fromPopup = false,
        bool ignoreSavingNewItem = true)
    {
        MKLog.Log("FINALISING ITEMS. COMPLETE: " + complete, null);

        // The grid stays visible when only returning an item to inventory.
        if (complete || swapRooms) {
            ShowPlacementGrid(false);
        }

        PanelManager.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer(true);

        if (complete) {
            PanelManager.Instance.GetPanel<HUDPanel>().ShowFurniturePurchasePopup(false, null, false);
        }

        if (complete) {
            shopButton.gameObject.SetActive(false);
        }

        if (currentEditMode == EditModes.Placing) {
            if (newItemBeingPlacedPlacementGuide != null) {
                // Commits the new item: it is added to the room, marked placed, reported, and made
                // opaque again.
                if (!ignoreSavingNewItem) {
                    HouseController.Instance.CurrentRoom.RoomFurniture.AddItemToRoom(newItemBeingPlacedPlacementGuide.Item);
                    ItemManager.Instance.SetItemPlaced(newItemBeingPlacedPlacementGuide.Item.Data, true);

                    if (onItemPlaced != null) {
                        if (!switchRooms) {
                            onItemPlaced(newItemBeingPlacedPlacementGuide.Item);
                        }
                    }

                    newItemBeingPlacedPlacementGuide.Item.SetTransparent(false);

                    if (HouseController.Instance.CurrentRoom != null) {
                        // Sends the first eligible kitty to the new item and breaks, so at most
                        // one kitty moves. Null and visiting kitties are skipped; eligible means
                        // idle, wandering, or walking to a prop in a way that can be cancelled.
                        if (!lockInteractionOnPlacement || StoryMomentManager.Instance.AllTutorialGroupsCompleted()) {
                            foreach (KittyController kitty in HouseController.Instance.CurrentRoom.RoomKitties.KittiesInRoom) {
                                // A null kitty is skipped; the remaining kitties are still
                                // considered.
                                if (kitty == null) {
                                    continue;
                                }

                                if (kitty.Attributes.isVisiting) {
                                    continue;
                                }

                                if (kitty.CurrentAction == KittyController.CurrentActions.Idle
                                    || kitty.CurrentAction == KittyController.CurrentActions.WalkingToRandom
                                    || (kitty.CurrentAction == KittyController.CurrentActions.WalkingToProp && kitty.CanKittyPropWalkBeCancelled(0.2f))) {
                                    kitty.MoveToSetProp(newItemBeingPlacedPlacementGuide.Item);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (complete) {
                    // An uncommitted new item is discarded only when the session completes.
                    RemoveItem(newItemBeingPlacedPlacementGuide);
                }
            }
        }

        // Runs on every path, so CurrentRoom must be set here.
        HouseController.Instance.CurrentRoom.RoomFurniture.SaveItemsForRoom();

        if (returnCurrentItemToInventory) {
            // Guides survive when returning to inventory; every other path destroys them and
            // empties the list.
            DeselectAllGuides();
        }
        else {
            CleanUpGuides();
        }

        if (complete) {
            StartCoroutine(FinaliseItemIE());
        }

        if (returnCurrentItemToInventory) {
            if (placementGuides.Count > 0) {
                // RandomPlacementGuide throws when no guide matches the selected item's id,
                // because it then indexes an empty list.
                ItemPlacementGuide guide = fromPopup ?
                    RandomPlacementGuide(currentlySelectedFurniture.Item.Data) : placementGuides.RandomItem();

                currentlySelectedFurniture = guide;
                currentlySelectedFurniture.SelectItem();
            }
        }
        else {
            // Restores the normal HUD, the saved cat-visit lock and the quest UI, then leaves edit
            // mode or enters SwappingRooms.
            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowButtons();
            LockdownManager.Instance.LockCatVisits = lockVisitStatusBeforeEdit;

            PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(true, true);

            currentEditMode = swapRooms ? EditModes.SwappingRooms : EditModes.None;
        }
    }

    /// <summary>
    /// Collects the non-null guides whose item id matches. Random.Range with int arguments excludes
    /// the maximum, so each match is equally likely.
    /// </summary>
    private ItemPlacementGuide RandomPlacementGuide(ShopItem item) {
        List<ItemPlacementGuide> guides = new List<ItemPlacementGuide>();

        foreach (ItemPlacementGuide guide in placementGuides) {
            if (guide != null) {
                if (guide.Item.Data.ItemId == item.ItemId) {
                    guides.Add(guide);
                }
            }
        }

        return guides[UnityEngine.Random.Range(0, guides.Count)];
    }

    /// <summary>
    /// After a 0.5 s delay: unpauses gestures, unlocks adding, triggers the placed moment unless
    /// cancelled, runs the one-shot callback and then the persistent one, exits
    /// FurniturePlacementState if it is current, and removes the tutorial hand.
    /// </summary>
    private IEnumerator FinaliseItemIE(bool cancelled = false) {
        yield return new WaitForSeconds(0.5f);

        if (MasterCamera.Instance != null) {
            MasterCamera.Instance.PauseGestures = false;
        }

        lockFurnitureAdd = false;

        if (!cancelled) {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.FurniturePlaced);
        }

        if (onCompleteCallback != null) {
            onCompleteCallback();
            onCompleteCallback = null;
        }

        if (onFurnitureEditComplete != null) {
            onFurnitureEditComplete();
        }

        if (HouseController.Instance.StateMachine.IsState(typeof(FurniturePlacementState))) {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }

        KillHand();
    }

    #endregion Furniture Editing

    #region Furniture Placement Buttons

    /// <summary>
    /// The new item was never recorded as placed, so only the reference to its guide is dropped.
    /// Any other item is unmarked and removed from the room. In both cases the object is destroyed
    /// at the end of the frame and the cost is recalculated while the purchase popup is open.
    /// </summary>
    public void RemoveItem(ItemPlacementGuide itemGuide)
    {
        if (itemGuide == null) {
            return;
        }

        FurnitureItem item = itemGuide.Item;

        placementGuides.Remove(itemGuide);
        itemGuide.CleanUpSelf();

        if (currentEditMode == EditModes.Placing && itemGuide == newItemBeingPlacedPlacementGuide) {
            newItemBeingPlacedPlacementGuide = null;
        }
        else {
            ItemManager.Instance.SetItemPlaced(item.Data, false);

            HouseController.Instance.CurrentRoom.RoomFurniture.RemoveItemFromRoom(item);
        }

        StartCoroutine(DestroyAtEndOfFrame(item));

        item = null;

        if (PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.gameObject.activeInHierarchy) {
            PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.CalculateFurnitureCost();
        }
    }

    /// <summary>
    /// Moves the item 500 units along negative x right away, so it vanishes from view. The object
    /// itself lives until the end of the frame.
    /// </summary>
    private IEnumerator DestroyAtEndOfFrame(FurnitureItem itemToDestroy) {
        if (itemToDestroy != null) {
            itemToDestroy.transform.position = Vector3.left * 500f;

            yield return new WaitForEndOfFrame();

            Destroy(itemToDestroy.gameObject);
        }
    }

    public void CancelPurchase()
    {
        if (currentEditMode == EditModes.Placing) {
            if (newItemBeingPlacedPlacementGuide != null) {
                // An invalid new-item guide is hidden before removal. RemoveItem also returns
                // early on null.
                if (!newItemBeingPlacedPlacementGuide.IsValid) {
                    newItemBeingPlacedPlacementGuide.gameObject.SetActive(false);
                }
            }

            RemoveItem(newItemBeingPlacedPlacementGuide);
        }

        PanelManager.Instance.GetPanel<HUDPanel>().ShowFurniturePurchasePopup(false, null, false);
    }

    #endregion Furniture Placement Buttons

    /// <summary>
    /// While ExplorationFurniturePanel is active, a null argument cannot clear an existing
    /// callback. Otherwise any value, including null, replaces it.
    /// </summary>
    public void SetCompletionDelegate(OnCompleteDelegate onComplete) {
        if (PanelManager.Instance.IsPanelActive<ExplorationFurniturePanel>()) {
            if (onComplete != null) {
                onCompleteCallback = onComplete;
            }
        }
        else if (!PanelManager.Instance.IsPanelActive<ExplorationFurniturePanel>()) {
            onCompleteCallback = onComplete;
        }
    }
    public void PlaceFurnitureItem(ShopFurnitureItem furnitureData, bool purchaseMode = false)
    {
        // Ignored without a room, during an active Placing or Editing session, or with the
        // exploration camera.
        if (HouseController.Instance.CurrentRoom == null) {
            return;
        }

        if (currentEditMode == EditModes.Placing || currentEditMode == EditModes.Editing) {
            return;
        }

        if (MasterCamera.Instance != null && MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Exploration) {
            return;
        }

        currentEditMode = EditModes.Placing;
        HouseController.Instance.StateMachine.ChangeState(new FurniturePlacementState());

        HideNonEditModeUI();

        SetupButtons();

        PanelManager.Instance.GetPanel<HUDPanel>().ShowFurniturePurchasePopup(true, furnitureData, purchaseMode);

        // Guides for existing furniture are built before the new item is created, so the new
        // item's guide is added last. The selection below depends on that order.
        GenerateGuidesForExistingFurniture(lockFurnitureRemoval);

        // The new item spawns at the centre of the room bounds, snapped to the grid.
        Vector3 position = HouseController.Instance.CurrentRoom.GetBounds(false).center;

        FurnitureItem newItem = RoomFurnitureLoader.Instance.CreateFurnitureItem(furnitureData,
            HouseController.Instance.CurrentRoom.transform, SnapToGrid(position), Vector3.zero, false, 0);

        // GenerateGuidesForExistingFurniture checks this list to hide move-to-storage on items
        // still awaiting purchase.
        PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.FurnitureItems.Add(newItem);

        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted()) {
            forceBuyNextShow = false;
        }

        newItemBeingPlacedPlacementGuide = CreatePlacementGuide(newItem, true, forceBuyNextShow);

        newItem.SetTransparent(true, true);

        placementGuides.Add(newItemBeingPlacedPlacementGuide);

        newItemBeingPlacedPlacementGuide.FurniturePlacementCanvas.DisableSwapRoom(false);

        currentlySelectedFurniture = placementGuides[placementGuides.Count - 1];

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.FurniturePlacementStarted);

        // Cat visits stay locked for the whole session, and the previous value is saved for
        // FinaliseItems to restore.
        lockVisitStatusBeforeEdit = LockdownManager.Instance.LockCatVisits;
        LockdownManager.Instance.LockCatVisits = true;

        // Runs the first validation, so the buttons reflect the new item's starting position.
        FurnitureChanged();
    }

    #region Furniture and Placement Guide Setup

    private void HideNonEditModeUI()
    {
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().HideButtons();
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowFurnitureButtons();
        PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(false, false);
    }

    /// <summary>
    /// Shop needs both removal and adding unlocked. Cancel needs only removal unlocked.
    /// </summary>
    private void SetupButtons() {
        shopButton.Interactable = !LockFurnitureRemoval && !LockFurnitureAdd;
        cancelButton.Interactable = !LockFurnitureRemoval;
    }

    /// <summary>
    /// Removes an existing guide's item from this room, cancels any pending purchase, puts the
    /// remaining furniture back to its start positions, and finalises into SwappingRooms. It then
    /// hands guide.Item to the room picker.
    /// </summary>
    public void SwapFurnituresRoom(ItemPlacementGuide guide) {
        if (guide == null) {
            return;
        }

        if (guide != newItemBeingPlacedPlacementGuide) {
            RemoveItem(guide);
        }

        CancelPurchase();

        ResetFurniturePositions();

        FinaliseItems(false, true);

        if (MasterCamera.Instance != null) {
            MasterCamera.Instance.PauseGestures = false;
        }

        // Captured so the cancel path can restore the original room.
        RoomManager lastRoom = HouseController.Instance.CurrentRoom;

        HouseController.Instance.SwapFurnitureRoomSelection(guide.Item,
        (room) => { // On confirm
            // On confirm: gestures pause, the chosen room becomes current, the mode resets, and a
            // placement coroutine hosted on MasterCamera places a new copy there.
            if (MasterCamera.Instance != null) {
                MasterCamera.Instance.PauseGestures = true;
            }

            HouseController.Instance.CurrentRoom = room;

            currentEditMode = EditModes.None;

            MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, guide.Item.Data));
        },
        () => { // On cancel
            // On cancel: the original room is restored, any pending purchase is cancelled, and the
            // camera re-enters that room after a frame.
            if (MasterCamera.Instance != null) {
                MasterCamera.Instance.PauseGestures = false;
            }


            currentEditMode = EditModes.None;
            HouseController.Instance.CurrentRoom = lastRoom;

            CancelPurchase();

            StartCoroutine(ReturnToRoom(lastRoom));
        });
    }

    private IEnumerator ReturnToRoom(RoomManager room) {
        if (room == null) {
            yield break;
        }

        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterRoomCam(room, false);
    }

    public void ResetFurnitureEditMode() {
        currentEditMode = EditModes.None;
    }

    /// <summary>
    /// Ignored during any session or with the exploration camera. It builds guides for every loaded
    /// item and, when given initiallySelectedItem, selects that item's guide by reference.
    /// </summary>
    public void EditAllFurnitureItems(RoomManager room, FurnitureItem initiallySelectedItem = null)
    {
        if (currentEditMode != EditModes.None) {
            return;
        }

        if (MasterCamera.Instance != null && MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Exploration) {
            return;
        }

        currentEditMode = EditModes.Editing;
        HouseController.Instance.StateMachine.ChangeState(new FurniturePlacementState());

        HideNonEditModeUI();

        SetupButtons();

        GenerateGuidesForExistingFurniture(lockFurnitureRemoval);

        // If edit mode was initiated by pressing on a pice of furniture, select it upon entry into edit mode
        if (initiallySelectedItem != null) {
            foreach (ItemPlacementGuide guide in placementGuides) {
                if (guide.Item == initiallySelectedItem) {
                    // Shows the guide canvas and clamps the guide bounds to the item before
                    // selecting it, the same clamp a new item gets.
                    currentlySelectedFurniture = guide;
                    guide.ShowCanvas();
                    guide.ClampBounds(guide.Item.transform);

                    guide.SelectItem();
                    break;
                }
            }
        }

        if (onEditModeEntered != null) {
            onEditModeEntered();
        }
    }

    private void ShowPlacementGrid(bool show) {
        RoomManager currentRoom = HouseController.Instance.CurrentRoom;

        if (currentRoom == null) {
            return;
        }

        currentRoom.ShowGrid(show);
    }

    /// <summary>
    /// Parents the guide to the item. Every call also shows the grid, sets editIsReady, hides the
    /// visit timer, pauses gestures and enters the furniture camera, so this happens once per
    /// guide. Returns null for a null item.
    /// </summary>
    private ItemPlacementGuide CreatePlacementGuide(FurnitureItem item,
        bool placingItem,
        bool hideSwapRoomAndRemoveItem = false,
        bool alwaysHideMoveToStorage = false)
    {
        if (item == null) {
            return null;
        }

        ShowPlacementGrid(true);

        GameObject guideObj = Instantiate(placementGuidePrefab, item.gameObject.transform, false);
        ItemPlacementGuide placementGuide = guideObj.GetComponent<ItemPlacementGuide>();
        placementGuide.Configure(item, placingItem, hideSwapRoomAndRemoveItem, alwaysHideMoveToStorage);

        editIsReady = true;

        PanelManager.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer(false);

        if (MasterCamera.Instance != null) {
            MasterCamera.Instance.PauseGestures = true;
        }

        MasterCamera.Instance.EnterFurnitureCam(HouseController.Instance.CurrentRoom, false);

        // Only the new item's guide is clamped on creation.
        if (placingItem) {
            placementGuide.ClampBounds(item.transform);
        }

        if (lockFurnitureRemoval) {
            placementGuide.FurniturePlacementCanvas.DisableSwapRoomAndRemoveItem(true);
        }

        return placementGuide;
    }

    /// <summary>
    /// Items still listed in the purchase popup pass true as alwaysHideMoveToStorage. Every guide
    /// here is created in edit rather than placing mode.
    /// </summary>
    private void GenerateGuidesForExistingFurniture(bool lockSwapRoom = false)
    {
        if (HouseController.Instance.CurrentRoom == null) {
            return;
        }

        foreach (FurnitureItem item in HouseController.Instance.CurrentRoom.RoomFurniture.LoadedItems) {
            bool placingItem = false;
            bool hideRemoveAndSwap = false;

            if (PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.FurnitureItems.Contains(item)) {
                hideRemoveAndSwap = true;
            }

            ItemPlacementGuide placementGuide = CreatePlacementGuide(item, placingItem, false, hideRemoveAndSwap);

            if (placementGuide != null) {
                placementGuides.Add(placementGuide);

                if (lockSwapRoom) {
                    placementGuide.FurniturePlacementCanvas.DisableSwapRoom(lockSwapRoom);
                }
            }
        }
    }

    /// <summary>
    /// Destroys the guides but not the items, then empties the list.
    /// </summary>
    public void CleanUpGuides()
    {
        foreach (ItemPlacementGuide guide in placementGuides) {
            if (guide != null) {
                guide.CleanUpSelf();
            }
        }

        placementGuides.Clear();
    }

    public void DeselectAllGuides() {
        foreach (ItemPlacementGuide guide in placementGuides) {
            if (guide == null) {
                continue;
            }

            guide.DeselectItem();
        }
    }

    #endregion Furniture and Placement Guide Setup

    #region Editing Mode

    /// <summary>
    /// A hold starts only outside a session and with the room camera. It disables drag starts and
    /// arms the Waiting timer for this item.
    /// </summary>
    public void EditTouchStarted(FurnitureItem item) {
        if (LockFurnitureEditing) {
            return;
        }

        if (currentEditMode != EditModes.None) {
            return;
        }

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) {
            return;
        }

        allowDragBegin = false;

        // Reset Hold stuffs
        editHoldTime = 0f;
        editHoldState = EditHoldStates.Waiting;
        editHeldItem = item;
    }

    /// <summary>
    /// Spawns the fill popup 1 unit above the centre of the held item's buffer bounds.
    /// </summary>
    private void EditTouchEnteredHoldingState() {
        if (editPopupPrefab == null) {
            return;
        }

        GameObject popupObj = Instantiate(editPopupPrefab);
        if (popupObj != null) {
            editPopup = popupObj.GetComponent<FurnitureEditPopup>();
            if (editPopup != null) {
                editPopup.SetPos(editHeldItem.FurnitureBuffer.bounds.center + new Vector3(0f, 1, 0f));
            }
        }
    }

    /// <summary>
    /// Release, exit and move all cancel a pending hold through the delayed cleanup. Release also
    /// sets editIsReady.
    /// </summary>
    public void EditTouchReleased() {
        CleanupEditPopup();
        editIsReady = true;
    }

    public void EditTouchExited() {
        CleanupEditPopup();
    }

    public void EditTouchMoved() {
        CleanupEditPopup();
    }

    public void EditTouchComplete() {
        // Enters edit mode with the held item selected. Cleanup runs afterwards, so editHeldItem
        // is still set during that call.
        EditAllFurnitureItems(HouseController.Instance.CurrentRoom, editHeldItem);
        CleanupEditPopup();
    }

    void CleanupEditPopup() {
        StartCoroutine(DelayCleanupEditPopup());
    }

    /// <summary>
    /// Deferred to the end of the frame. It resets the hold state and held item, then destroys any
    /// popup.
    /// </summary>
    private IEnumerator DelayCleanupEditPopup() {
        yield return new WaitForEndOfFrame();

        editHoldState = EditHoldStates.Null;
        editHeldItem = null;

        if (editPopup != null) {
            Destroy(editPopup.gameObject);
            editPopup = null;
        }
    }

    private void CheckPlacement(Vector3 position)
    {
        if (HouseController.Instance.CurrentRoom == null) {
            return;
        }

        // Projects the finger onto a horizontal plane at the room's ground height. A ray parallel
        // to the plane fails the raycast and leaves the item in place.
        Ray camRay = Camera.main.ScreenPointToRay(position);

        Plane placementPlane = new Plane(Vector3.up, Vector3.up * HouseController.Instance.CurrentRoom.GroundHeight(true));

        float distance = 0f;

        if (placementPlane.Raycast(camRay, out distance)) {
            Vector3 prevPosition = camRay.origin + camRay.direction * distance;
            Vector3 prevItemPos = currentlySelectedFurniture.Item.transform.position;

            currentlySelectedFurniture.Item.transform.position = DragGridPosition(prevPosition);
            currentlySelectedFurniture.ClampBounds(currentlySelectedFurniture.Item.transform);

            // Compared after snapping and clamping, so finger motion inside one grid cell plays no
            // sound and raises no event.
            bool didMove = prevItemPos != currentlySelectedFurniture.Item.transform.position;

            if (didMove) {
                // Kitties using the item are cleared when it moves.
                currentlySelectedFurniture.Item.PurgeInteractingKitties();
                MKAudioManager.Play(moveFurnitureClipName, "Sounds");

                if (onFurnitureMoved != null) {
                    onFurnitureMoved();
                }
            }
        }
    }

    /// <summary>
    /// Casts up to 60 units against the placement-guide layer only. If the selected guide is among
    /// the hits, it keeps the drag. Otherwise it deselects and takes hits[0]; RaycastAll does not
    /// sort its results, so that guide is not necessarily the nearest.
    /// </summary>
    private void CheckForDragBegin(Vector3 position)
    {
        Ray camRay = Camera.main.ScreenPointToRay(position);

        RaycastHit[] hits;
        hits = Physics.RaycastAll(camRay, 60f, LayerMask.GetMask(Utils.LayerMasks.PlacementGuide));
        if (hits.Length == 0) {
            return;
        }

        // If currently selected furniture is able to be dragged, continue with it
        if (currentlySelectedFurniture != null) {
            foreach (RaycastHit hit in hits) {
                if (hit.transform.GetComponent<ItemPlacementGuide>() == currentlySelectedFurniture) {
                    currentlySelectedFurniture = hit.transform.GetComponent<ItemPlacementGuide>();

                    dragFingerOffset = hit.point - hit.transform.GetComponent<ItemPlacementGuide>().InteractionPoint.position;
                    currentlySelectedFurniture.SelectItem();

                    dragging = true;

                    return;
                }
            }
        }

        // Else If furniture is clicked, grab the first one hit & switch furniture
        if (currentlySelectedFurniture != null) {
            currentlySelectedFurniture.DeselectItem();
        }
        currentlySelectedFurniture = hits[0].transform.GetComponent<ItemPlacementGuide>();

        dragFingerOffset = hits[0].point - hits[0].transform.GetComponent<ItemPlacementGuide>().InteractionPoint.position;
        currentlySelectedFurniture.SelectItem();

        dragging = true;
    }

    /// <summary>
    /// Snaps the finger point minus the grab offset, then shifts by the item's horizontal offset to
    /// its InteractionPoint. Example: offset (0.4,0,0.2), plane point (5.6,0,4.3), snap (5,y,4),
    /// InteractionPoint 0.5 in +x of the item gives the item (4.5,y,4).
    /// </summary>
    private Vector3 DragGridPosition(Vector3 position)
    {
        Vector3 interactionDifferential =
            currentlySelectedFurniture.InteractionPoint.position - currentlySelectedFurniture.Item.transform.position;

        Vector3 newPosWithFingerOffset = SnapToGrid(position - dragFingerOffset);
        return newPosWithFingerOffset - new Vector3(interactionDifferential.x, 0, interactionDifferential.z);
    }

    /// <summary>
    /// RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. The y value is
    /// replaced with GroundHeight(false).
    /// </summary>
    private Vector3 SnapToGrid(Vector3 position) {
        return new Vector3(
            Mathf.RoundToInt(position.x),
            HouseController.Instance.CurrentRoom.GroundHeight(false),
            Mathf.RoundToInt(position.z));
    }

    #endregion Editing Mode

    #region Validation

    /// <summary>
    /// Restores each guide's recorded start position and rotation.
    /// </summary>
    public void ResetFurniturePositions() {
        foreach (ItemPlacementGuide guide in placementGuides) {
            if (guide != null) {
                guide.Item.transform.position = guide.FurnitureStartPosition;
                guide.Item.transform.eulerAngles = guide.FurnitureStartRotation;
            }
        }
    }

    public void FurnitureChanged() {
        StartCoroutine(DelayFurnitureChangedCheck());
    }

    /// <summary>
    /// Invalid guides in edit mode block confirm, buy, shop and swap-room. Invalid guides in other
    /// modes block only buy. The pass waits until the end of the frame.
    /// </summary>
    IEnumerator DelayFurnitureChangedCheck() {
        yield return new WaitForEndOfFrame();

        bool saveRoomValid = true;
        bool buyValid = true;

        foreach (ItemPlacementGuide guide in placementGuides) {
            if (guide != null) {
                if (!guide.IsValid) {
                    if (guide.ItemPlacementMode == ItemPlacementGuide.PlacementMode.Edit) {
                        saveRoomValid = false;
                    }
                    else {
                        buyValid = false;
                    }
                }
            }
        }

        // lockFurnitureDone overrides validity for confirm.
        confirmButton.Interactable = saveRoomValid && !lockFurnitureDone;

        PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(buyValid && saveRoomValid);

        shopButton.Interactable = !LockFurnitureRemoval && saveRoomValid && !LockFurnitureAdd;

        ChangeAllFurniturePlacementCanvasSwapButtons(!saveRoomValid, lockFurnitureRemoval);
    }

    /// <summary>
    /// Unlike the validation pass, this does not skip null guides. An empty list returns true.
    /// </summary>
    public bool AllValidPositionsCheck() {
        foreach (ItemPlacementGuide guide in placementGuides) {
            if (!guide.IsValid) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// When disable is true, every guide gets DisableSwapRoom(false). Otherwise the
    /// lockFurnitureRemoval flag is passed to EnableSwapRoom.
    /// </summary>
    private void ChangeAllFurniturePlacementCanvasSwapButtons(bool disable, bool lockFurnitureRemoval) {
        foreach (ItemPlacementGuide guide in placementGuides) {
            if (disable) {
                guide.FurniturePlacementCanvas.DisableSwapRoom(false);
            }
            else {
                guide.FurniturePlacementCanvas.EnableSwapRoom(lockFurnitureRemoval);
            }
        }
    }

    #endregion Validation
}
