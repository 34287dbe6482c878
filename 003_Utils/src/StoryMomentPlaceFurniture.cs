/*
 * Walks the player through buying and placing a forced shop item. PrepareMoment forces the next
 * purchase and hooks ItemPlaced as the purchase popup's single-item placement callback. Unless the
 * placement camera is already active, it also enters the room camera, unlocks and highlights the
 * shop button, removes any copy of the item already in the room and starts the coroutine that goes
 * from the shop to placement. Placing the item moves the hint hand from buy to done and shows
 * dialogue, and TriggerComplete resets all of these placement flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// First story moment to place furniture.  Will open shop, select object, and load up placement mode.
/// </summary>
[CreateAssetMenuAttribute(menuName = "KittyKeeper/StoryMoments/MomentPlaceFurniture", fileName = "New Moment Dialogue.asset")]
public class StoryMomentPlaceFurniture : StoryMoment
{
    [SerializeField] ShopItem forceSelectedShopItem = null;
    [SerializeField] DialogueComponent[] placedDialogue = null;

    [SerializeField]
    string roomId;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        //Don't do anything if its already prepared
        if (prepared) return;

        base.PrepareMoment();

        ItemPlacement.Instance.ForceBuyNextShow = true;

        // The buy hand appears after five real-time seconds, so a changed time scale doesn't delay
        // it.
        StoryMomentManager.Instance.StartCoroutine(DelayStartHandIE());

        HUDPanel hud = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
        hud.FurniturePurchasePopup.placeSingleItemDelegate = ItemPlaced;

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement)
        {
            RoomManager room = HouseController.Instance.GetRoom(roomId);
            if (room != null)
                MasterCamera.Instance.EnterRoomCam(room, true);

            hud.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Shop });
            hud.HighLightShop(true);

            //Remove the item they are going to buy from the room
            var fi = room != null ? room.GetFurnitureWithId(forceSelectedShopItem.ItemId) : null;
            if (fi != null)
            {
                ItemManager.Instance.SetItemPlaced(fi.Data, false);
                room.RoomFurniture.RemoveItemFromRoom(fi);
                GameObject.Destroy(fi.gameObject);
            }

            // opens shop, selects item, shows purchase.
            MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, forceSelectedShopItem as ShopFurnitureItem));
        }
    }

    IEnumerator DelayStartHandIE()
    {
        yield return new WaitForSecondsRealtime(5.0f);

        ItemPlacement.Instance.ShowHandOnBuy = true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    void ItemPlaced()
    {
        // Unlocks the done button and moves the hint hand from the buy button to the done button.
        ItemPlacement.Instance.LockFurnitureDone = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = true;

        SetReminderTick(true);

        DialoguePanel dialoguePanel = (DialoguePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(DialoguePanel));
        dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, placedDialogue, ShowReminderToPressDone);
    }

    void ShowReminderToPressDone()
    {
        // When DoneReminderText is null or empty, nothing is set and the previous reminder stays.
        if (!string.IsNullOrEmpty(DoneReminderText))
            SetReminderText(DoneReminderText);
    }

    protected override void TriggerComplete()
    {
        SetReminderTick(true);

        HUDPanel hud = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
        hud.HighLightShop(false);

        ItemPlacement.Instance.ForceBuyNextShow = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;

        base.TriggerComplete();
    }
}
