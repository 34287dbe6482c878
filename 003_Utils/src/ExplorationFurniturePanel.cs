/*
 * Runs the placement of a shop furniture item from a panel. In pan camera view with a room
 * selector available, the player first picks a room, and placement then runs in a coroutine after
 * the camera enters that room. Otherwise placement starts at once. Placement completion is wired
 * to Hide, whose OnHide unlocks furniture adding, runs the caller's callback and exits a daily
 * rewards state.
 */
using System.Collections;
using UnityEngine;

public class ExplorationFurniturePanel : Panel
{
    ShopFurnitureItem item;
    System.Action onComplete;

    public ExplorationFurniturePanel()
    {

    }

    public void Show(ShopFurnitureItem furnitureItem, System.Action onCompleteCallback)
    {
        Show();
        onComplete = onCompleteCallback;
        item = furnitureItem;
        // The room selector route returns early, so direct placement below runs only outside pan
        // view or when no room selector panel exists.
        if(MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            var roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            if(roomSelectorPanel != null)
            {
                roomSelectorPanel.Configure(true, false);
                roomSelectorPanel.ConfigureWithShop(item);
                roomSelectorPanel.RestoreQuestCellsOnClose = false;
                roomSelectorPanel.SetCollectionDelegate(Hide);
                roomSelectorPanel.SetConfirmDelegate(room =>
                {
                    ItemPlacement.Instance.SetCompletionDelegate(Hide);
                    // Started on MasterCamera, so the coroutine runs on that behaviour rather than
                    // on this panel.
                    MasterCamera.Instance.StartCoroutine(PlaceFurnitureItem(room));
                },
                Hide);    
                return;              
            }
        }
        // Exact type check, so subclasses are not placed here.
        if(item.GetType() == typeof(ShopFurnitureItem))
        {
            ItemPlacement.Instance.SetCompletionDelegate(Hide);
            ItemPlacement.Instance.PlaceFurnitureItem(item, false);
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
        var roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if(roomSelectorPanel != null)
        {
            roomSelectorPanel.RestoreQuestCellsOnClose = true;
        }
        // Also cleared in the coroutine's completion delegate, so a hide from any route releases
        // the lock.
        ItemPlacement.Instance.LockFurnitureAdd = false;
        if(onComplete != null)
        {
            onComplete.Invoke();
        }
        if(HouseController.Instance.StateMachine.IsState(typeof(DailyRewardsState)) == true)
        {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
    }

    IEnumerator PlaceFurnitureItem(RoomManager room)
    {
        // The paired end-of-frame waits put the lock, the camera entry and the placement call in
        // separate frames.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ItemPlacement.Instance.LockFurnitureAdd = true;
        MasterCamera.Instance.EnterRoomCam(room, false);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Replaces the Hide delegate set in the confirm handler, so completion here also hides the
        // map panel.
        ItemPlacement.Instance.SetCompletionDelegate(() => {
            Singleton<PanelManager>.Instance.HidePanel(typeof(MapPanel));
            Hide();
            ItemPlacement.Instance.LockFurnitureAdd = false;
        });
        ItemPlacement.Instance.PlaceFurnitureItem(item, false);
    }

    /// <summary>
    /// Empty override, so the base back handling does not run while this panel is shown.
    /// </summary>
    public override void OnBackPressed()
    {
        
    }
}
