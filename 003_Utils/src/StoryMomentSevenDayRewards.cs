/*
 * Non-UI moment that sets up the seven-day reward. Preparing resets the daily reward day to 0. It
 * also removes and destroys any furniture already in the living room with rewardItem's id,
 * clearing its placed state. It then registers ItemPlaced as the purchase popup's single-item
 * callback, limits room selection to R01, and shows the daily rewards panel forced to add
 * furniture to the house.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/SevenDayReward")]
public class StoryMomentSevenDayRewards : StoryMoment
{
    [SerializeField]
    private ShopItem rewardItem;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(firstMomentAfterRestart);

        RoomManager livingRoom = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        DataController.Instance.DailyRewardCurrentDay.Value = 0;
        ItemPlacement.Instance.ShowHandOnBuy = true;

        FurnitureItem targetFurniture = livingRoom.GetFurnitureWithId(rewardItem.ItemId);
        if (targetFurniture != null)
        {
            ItemManager.Instance.SetItemPlaced(targetFurniture.Data, false);
            livingRoom.RoomFurniture.RemoveItemFromRoom(targetFurniture, false);
            UnityEngine.Object.Destroy(targetFurniture.gameObject);
        }
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.FurniturePurchasePopup.placeSingleItemDelegate = ItemPlaced;

        RoomSelectionManager.Instance.ForceSingleRoomID = "R01";
        DailyRewardsPanel drp = PanelManager.Instance.GetPanel<DailyRewardsPanel>();
        drp.ForceAddToHouseForFurniture();
        drp.Show();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();

        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = false;
    }

    /// <summary>
    /// Runs when the reward is placed: it unlocks the furniture Done action and moves the tutorial
    /// hand from the buy step to the Done step; TriggerMoment later clears both hand flags.
    /// </summary>
    private void ItemPlaced()
    {
        ItemPlacement.Instance.LockFurnitureDone = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        ItemPlacement.Instance.ShowHandOnDone = true;
    }
}
