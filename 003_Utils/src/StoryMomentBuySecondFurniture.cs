/*
 * Tutorial story moment that guides the player into buying and placing forceSelectedShopItem.
 * PrepareMoment moves the camera into the living room and puts ItemPlacement into forced-buy mode
 * with a hand on the buy button. It also locks the store's close and main buttons and hooks
 * ShowDialogue to the store opening and ItemPlaced to the purchase popup. When the store opens,
 * ShowDialogue unhooks itself, locks the store onto the item's subcategory and cell, then plays
 * dialogue; when that ends, the main button is unlocked and pulsed. TriggerMoment plays the
 * closing dialogue, and TriggerComplete restores the store and ItemPlacement flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName="New Moment Buy Second Furniture.asset", menuName="KittyKeeper/StoryMoments/StoryMomentBuySecondFurniture")]
public class StoryMomentBuySecondFurniture : StoryMoment
{
    [SerializeField]
    private ShopItem forceSelectedShopItem;
    [SerializeField]
    private DialogueComponent[] dialogue;
    [SerializeField]
    private DialogueComponent[] completeDialogue;

    /// <summary>
    /// Set to true once the dialogue ends and the buy button is unlocked.
    /// </summary>
    private bool playingTapOnBuy;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // A second call returns here, so the handlers below are not hooked twice.
        if (this.prepared)
        {
            return;
        }
        base.PrepareMoment(false);
        this.TempHideReminder();
        this.playingTapOnBuy = false;
        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        ItemPlacement.Instance.ForceBuyNextShow = true;
        ItemPlacement.Instance.ShowHandOnBuy = true;
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(room, true);
        }
        StorePanel storePanel = (StorePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(StorePanel));
        storePanel.LockClose();
        storePanel.LockMainButton();
        // Delegate.Combine appends to any handlers already on the store. ShowDialogue removes
        // itself, so it fires only on the next show.
        storePanel.onShowDelegate = (InventoryShopBasePanel.OnShowDelegate)Delegate.Combine(storePanel.onShowDelegate, new InventoryShopBasePanel.OnShowDelegate(this.ShowDialogue));
        HUDPanel hudPanel = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.FurniturePurchasePopup.placeSingleItemDelegate = new FurniturePurchasePopup.PlaceSingleItemDelegate(this.ItemPlaced);
        // After a restart, any copy of the item already in the living room is marked unplaced,
        // removed and destroyed. The store is then reopened so the purchase can be redone.
        if (firstMomentAfterRestart)
        {
            FurnitureItem furnitureWithId = room.GetFurnitureWithId(this.forceSelectedShopItem.ItemId);
            if (furnitureWithId != null)
            {
                ItemManager.Instance.SetItemPlaced(furnitureWithId.Data, false);
                room.RoomFurniture.RemoveItemFromRoom(furnitureWithId, false);
                UnityEngine.Object.Destroy(furnitureWithId.gameObject);
            }
            Singleton<PanelManager>.Instance.ShowPanel(typeof(StorePanel), false);
        }
        return;
    }

    private void TempHideReminder()
    {
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(false);
        // The reminder is hidden while the popup object is inactive, and the object is then
        // switched back on within the same call.
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(false);
        new WaitForSeconds(0.5f);
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(true);
    }

    private void ItemPlaced()
    {
        // After placement the reminder ticks and the done button unlocks. The guiding hand moves
        // from buy to done, and the reminder text switches to the done text.
        this.SetReminderTick(true);
        ItemPlacement.Instance.LockFurnitureDone = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = true;
        this.SetReminderText(this.DoneReminderText);
    }

    private void ShowDialogue()
    {
        TorvaRa.MKLog.Log("SHOW THE DIALOGUE", (string)"yellow");
        this.LockDownPanel();
        StorePanel storePanel = (StorePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(StorePanel));
        // Delegate.Remove matches on target and method, so this new delegate removes the one added
        // in PrepareMoment.
        storePanel.onShowDelegate = (InventoryShopBasePanel.OnShowDelegate)Delegate.Remove(storePanel.onShowDelegate, new InventoryShopBasePanel.OnShowDelegate(this.ShowDialogue));
        // The moment is not a MonoBehaviour, so StoryMomentManager hosts the coroutine.
        StoryMomentManager.Instance.StartCoroutine(this.ShowDialogueIE());
    }

    private IEnumerator ShowDialogueIE()
    {
        // Waits half a second of real time after the store appears before the dialogue starts.
        yield return new WaitForSecondsRealtime(0.5f);
        TorvaRa.MKLog.Log("SHOW THE DIALOGUE2 ", (string)"yellow");
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, this.dialogue, new DialoguePanel.DialogueCompleteDelegate(this.DialogueComplete), true);
        yield break;
    }

    private void DialogueComplete()
    {
        StorePanel storePanel = (StorePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(StorePanel));
        storePanel.PulseMainButton();
        storePanel.UnlockMainButton();
        this.playingTapOnBuy = true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        // The closing dialogue runs with its last argument false, unlike the opening one, and
        // finishing it calls TriggerComplete.
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, this.completeDialogue, new DialoguePanel.DialogueCompleteDelegate(this.TriggerComplete), false);
    }

    protected override void TriggerComplete()
    {
        StorePanel storePanel = (StorePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(StorePanel));
        storePanel.SetCloseToNormal();
        // Clears every ItemPlacement flag this moment set, so later purchases behave normally.
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;
        ItemPlacement.Instance.ForceBuyNextShow = false;
        this.SetReminderTick(true);
        base.TriggerComplete();
    }

    private void LockDownPanel()
    {
        StorePanel storePanel = (StorePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(StorePanel));
        storePanel.LockDown(0, true, -99, -99, true, true, false);
        // Converts the item's subcategory enum value to a tab index by subtracting one. The item
        // must be a ShopFurnitureItem, and the current container must be the furniture container,
        // or the casts throw.
        storePanel.ForceSubCategory((int)((ShopFurnitureItem)this.forceSelectedShopItem).SubCategory - 1);
        InventoryShopPanelCell cellForItem = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem(this.forceSelectedShopItem);
        if (cellForItem != null)
        {
            // Makes the locked-down cell interactable and selects it, which fills the preview with
            // the forced item.
            cellForItem.Interactable = true;
            cellForItem.OnCellSelected();
        }
        storePanel.ShowFTUHandOnMainButton();
    }
}
