/*
 * Drives a room-picking panel. One of the Configure methods sets the mode flags (plain, furniture
 * placement, treat, collection or shop) and then calls Show. OnShow hides the HUD drawer, button
 * panels and quest UI, and hands the panel to RoomSelectionManager, whose renderers show the rooms
 * that can be picked. The chosen room arrives through SelectedRoom. OnConfirm, OnCancel or
 * OnCollection fires the matching callback and hides the panel. OnHide then restores the HUD,
 * using the mode flags and whether the selection was cancelled.
 */
using UnityEngine;
using DG.Tweening;
using TorvaRa;

using static Utils.SoundLibraries;

public class RoomSelectorPanel : Panel
{
	public delegate void OnConfirmDelegate(RoomManager room);
	public delegate void OnCancelDelegate();
    public delegate void OnCollectionDelegate();

    /// <summary>
    /// Callbacks fire at most once per selection. OnConfirm always clears confirmDelegate, and
    /// OnCancel and OnCollection clear their own callback after invoking it, so callers must set
    /// them again before each showing.
    /// </summary>
    public OnConfirmDelegate confirmDelegate;
	public OnCancelDelegate cancelDelegate;
    public OnCollectionDelegate collectionDelegate;

    /// <summary>
    /// Set from outside while the panel is selecting, and reset to null by every Configure method.
    /// If it is still null, OnConfirm hides the panel without calling any callback.
    /// </summary>
    private RoomManager selectedRoom;
    public RoomManager SelectedRoom
    {
        get { return selectedRoom; }
        set { selectedRoom = value; }
    }

    private bool isSelecting;
    public bool IsSelecting
    {
        get { return isSelecting; }
    }

    /// <summary>
    /// Becomes true once a cancel or collection callback has fired, and is cleared again in OnHide.
    /// </summary>
    private bool confirmButtonInput;
    public bool ConfirmButtonInput
    {
        get { return confirmButtonInput; }
    }

    [SerializeField]
    private KittyButton closeButton;
    public KittyButton CloseButton
    {
        get { return closeButton; }
    }
    [SerializeField]
    private KittyButton collectionButton;
    [SerializeField]
    private KittyButton shopButton;

    /// <summary>
    /// Chooses the OnConfirm branch and what EnableRenderersForRenovated is asked to show. It also
    /// decides, together with cancelled, whether OnHide brings the HUD back.
    /// </summary>
    private bool selectingForFurniturePlacement;
    private CustomKittyAttributes kitty;

    public CustomKittyAttributes SelectedKitty
    {
        get { return kitty; }
    }

    private ShopItem item;
    /// <summary>
    /// Makes the plain-room branch of OnConfirm act once per showing, whether it invokes
    /// confirmDelegate or HandleFullRoom. OnHide clears it.
    /// </summary>
    private bool messageOnce = false;
    private bool selectingForTreat;
    /// <summary>
    /// Set by cancel and collection, and cleared only by a furniture-placement confirm that had a
    /// callback.
    /// </summary>
    private bool cancelled;

    private bool restoreQuestCellsOnClose = true;
    public bool RestoreQuestCellsOnClose { get => restoreQuestCellsOnClose; set => restoreQuestCellsOnClose = value; }

    /// <summary>
    /// Replaces both callbacks. Omitting the cancel callback clears any earlier one.
    /// </summary>
    public void SetConfirmDelegate(OnConfirmDelegate confirmDelegate, OnCancelDelegate cancelDelegate = null)
	{
		this.confirmDelegate = confirmDelegate;
		this.cancelDelegate = cancelDelegate;
	}

    public void SetCollectionDelegate(OnCollectionDelegate collectionDelegate)
    {
        this.collectionDelegate = collectionDelegate;
    }

    /// <summary>
    /// The close button is locked unless dailyRewardFTU is true. Because Show runs OnShow
    /// afterwards, the button is unlocked again anyway once all tutorial groups are completed.
    /// </summary>
    public void Configure(bool placingItem = false, bool dailyRewardFTU = false)
    {
        selectedRoom = null;
        selectingForFurniturePlacement = placingItem;
        LockClose(!dailyRewardFTU);
        Show();
    }

    public void ConfigureForTreats()
    {
        selectedRoom = null;
        selectingForFurniturePlacement = false;
        selectingForTreat = true;
        Show();
    }

    /// <summary>
    /// The collection button appears in every case but is only clickable after the tutorials are
    /// done.
    /// </summary>
    public void ConfigureWithCollection(CustomKittyAttributes kitty)
    {
        this.kitty = kitty;
        selectedRoom = null;
        collectionButton.gameObject.SetActive(true);
        collectionButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
        selectingForFurniturePlacement = false;

        SetupCameraPosition();

        Show();
    }

    /// <summary>
    /// The shop flow counts as furniture placement, so OnConfirm takes the placement branch.
    /// </summary>
    public void ConfigureWithShop(ShopItem item)
    {
        this.item = item;
        selectedRoom = null;
        shopButton.gameObject.SetActive(true);
        shopButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
        selectingForFurniturePlacement = true;

        SetupCameraPosition();

        Show();
    }

    public void SetKittyAttributes(CustomKittyAttributes kitty)
    {
        this.kitty = kitty;
    }

    /// <summary>
    /// Uses the forced single room's camera node when the ID is set and resolves to a room. An
    /// empty ID or an unknown room falls back to the fixed point (2, 0, -8).
    /// </summary>
    void SetupCameraPosition()
    {
        RoomManager room = null;
        if (!string.IsNullOrEmpty(RoomSelectionManager.Instance.ForceSingleRoomID))
            room = HouseController.Instance.GetRoom(RoomSelectionManager.Instance.ForceSingleRoomID);
        if (room == null)
        {
            MasterCamera.Instance.SetPassiveCamPosition(new Vector3(2, 0, -8));
        }
        else
        {
            MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
        }
    }

    /// <summary>
    /// isSelecting is set only after the manager has this panel and its renderers are on.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        PanelManager.Instance.GetPanel<HUDPanel>().SlidingDrawer.gameObject.SetActive(false);
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            closeButton.Interactable = true;
        }
        PanelManager.Instance.GetPanel<HUDPanel>().ToggleButtonPanels(false);
		PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(false, false);
        RoomSelectionManager.Instance.SetPanel(this);
        RoomSelectionManager.Instance.EnableRenderersForRenovated(selectingForFurniturePlacement, true, selectingForTreat);
        isSelecting = true;
    }

    /// <summary>
    /// Every showing's transient state is reset here, so the next Configure starts clean. This does
    /// not apply to cancelled or the callbacks.
    /// </summary>
    protected override void OnHide()
    {
        isSelecting = false;
        RoomSelectionManager.Instance.DisableRenderers(true);
        collectionButton.gameObject.SetActive(false);
        shopButton.gameObject.SetActive(false);
        messageOnce = false;
        PanelManager.Instance.GetPanel<HUDPanel>().ToggleButtonPanels(true);
        if (RestoreQuestCellsOnClose)
        {
            // For example, a confirmed furniture placement (cancelled false) keeps the quest UI
            // and drawer hidden. A cancel, or any non-placement mode, restores them.
            if (!selectingForFurniturePlacement || (selectingForFurniturePlacement && cancelled))
            {
                PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(true, true);
            }
        }
        selectingForTreat = false;
        confirmButtonInput = false;
        if (!selectingForFurniturePlacement || (selectingForFurniturePlacement && cancelled))
        {
            PanelManager.Instance.GetPanel<HUDPanel>().SlidingDrawer.gameObject.SetActive(true);
        }
        base.OnHide();
    }

    /// <summary>
    /// cancelled is set even when there is no cancel callback, so OnHide still restores the HUD.
    /// </summary>
    public void OnCancel()
    {
        if (cancelDelegate != null)
        {
            cancelDelegate.Invoke();
            cancelDelegate = null;
            confirmButtonInput = true;
        }
        cancelled = true;
        Hide();
    }

    public void OnCollection()
    {
        if (collectionDelegate != null)
        {
            collectionDelegate.Invoke();
            collectionDelegate = null;
            confirmButtonInput = true;
        }
        // Furniture edit mode is reset whether or not a collection callback was set.
        ItemPlacement.Instance.ResetFurnitureEditMode();
        cancelled = true;
        Hide();
    }

    /// <summary>
    /// Callbacks receive the room before the panel hides, and confirmDelegate is cleared in every
    /// mode.
    /// </summary>
    public void OnConfirm()
    {
        if (selectedRoom == null)
        {
            Hide();
            return;
        }

        MKAudioManager.Play("select room", Sounds);
        if (selectingForFurniturePlacement)
        {
            if (confirmDelegate != null)
            {
                confirmDelegate.Invoke(selectedRoom);
                cancelled = false;
            }
        }
        else if (selectingForTreat)
        {
            if (confirmDelegate != null)
            {
                confirmDelegate.Invoke(selectedRoom);
                messageOnce = true;
            }
        }
        else
        {
            // A room that is not full goes to the callback. A full room goes to HandleFullRoom
            // instead, which ends in a cancel.
            if (confirmDelegate != null && !selectedRoom.IsFullRoom && !messageOnce)
            {
                confirmDelegate.Invoke(selectedRoom);
                messageOnce = true;
            }
            else if (selectedRoom.IsFullRoom && !messageOnce)
            {
                HandleFullRoom();
            }

            MasterCamera.Instance.CatAndFurnitureVisibility(CameraNode.CameraNodeTypes.Pan);
        }
        confirmDelegate = null;

        Hide();
    }

    /// <summary>
    /// Compares the room's extra cats with the house-wide allowance. When the allowance is reached,
    /// it shows the cat-limit message. Either way it finishes through OnCancel, so the cancel
    /// callback runs instead of the confirm callback.
    /// </summary>
    void HandleFullRoom()
    {
        int extraPerRoom = PlayerDataManager.Instance.House.AdditionalCatsAllowedPerRoom;
        if (selectedRoom.AdditionalNumberOfCats < extraPerRoom)
        {
        }
        else
        {
			var panel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
			panel.SetMessageDelegate(() => { 
            });
		}
        // Set before OnCancel, whose hide runs OnHide, which resets it for the next selection.
        messageOnce = true;
        OnCancel();
    }

    public void LockClose(bool lockClose = true)
    {
        closeButton.Interactable = !lockClose;
    }

    /// <summary>
    /// Back works as cancel only while the close button is clickable, so LockClose also blocks the
    /// back action.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton.Interactable)
        {
            OnCancel();
        }
    }
}
