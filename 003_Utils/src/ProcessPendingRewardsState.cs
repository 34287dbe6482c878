/*
 * Applies saved pending rewards one at a time from the head of the house's pending list, then
 * moves to IAPSpecialsState once the list is missing or empty. Execute handles a head item only
 * when the list count differs from the count it saw last time. An item that fails to apply is
 * removed and the list is saved; a successful one is left in place for other code to remove. Each
 * reward type is applied through its own typed getter on PendingItem.
 */
using UnityEngine;

public class ProcessPendingRewardsState : State
{
    /// <summary>
    /// Last list count processed, and -1 before the first Execute so that any non-empty count
    /// differs. Example: with 3 items, the first Execute sets this to 3 and applies the head. Later
    /// Executes return at once while the count stays 3, and the next head is handled when the count
    /// drops to 2.
    /// </summary>
    private int itemsToProcess;

    public ProcessPendingRewardsState()
    {

    }

    /// <summary>
    /// A null manager, a null list and an empty list all count as nothing to do.
    /// </summary>
    bool NoPendingItemsAvailable
    {
        get
        {
            return this.house.PendingManager == null || 
                this.house.PendingManager.PendingItems == null || this.house.PendingManager.PendingItems.Count == 0;
        }
    }

    public override void Enter()
    {
        if (NoPendingItemsAvailable)
        {
            // Exit switches the state machine here, yet the reset below still runs on this
            // instance.
            Exit();
        }
        itemsToProcess = -1;
    }

    public override void Execute()
    {
        if (NoPendingItemsAvailable)
        {
            Exit();
            return;
        }

        // Stops the same head item from being applied again on each frame while the count is
        // unchanged.
        if (itemsToProcess == this.house.PendingManager.PendingItems.Count)
        {
            return;
        }

        itemsToProcess = this.house.PendingManager.PendingItems.Count;

        // A head item that is null or yields no reward is dropped, so the count changes and the
        // next item is processed.
        PendingItem pendingItem = this.house.PendingManager.PendingItems[0];
        if (pendingItem == null || !ProcessReward(pendingItem))
        {
            // Saving after each removal keeps the stored pending items in step with the list.
            this.house.PendingManager.PendingItems.RemoveAt(0);
            this.house.PendingManager.SavePendingItems();
        }
    }

    /// <summary>
    /// Coins, Gems and XP share one handler. Unknown types return false, and Execute drops the
    /// item.
    /// </summary>
    private bool ProcessReward(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        switch (pendingItem.rewardType)
        {
            case PlayerReward.Reward.Coins:
            case PlayerReward.Reward.Gems:
            case PlayerReward.Reward.XP:

                return ProcessCurrency(pendingItem);
            case PlayerReward.Reward.Hardware:

                return ProcessHardware(pendingItem);
            case PlayerReward.Reward.Cat:

                return ProcessKittyReward(pendingItem);
            case PlayerReward.Reward.Furniture:

                return ProcessFurnitureReward(pendingItem);
            case PlayerReward.Reward.Hat:

                return ProcessHatReward(pendingItem);
            case PlayerReward.Reward.Treat:
                return ProcessTreatReward(pendingItem);
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Coins, gems and XP each have their own getter; a null result returns false, so Execute drops
    /// the item.
    /// </summary>
    bool ProcessCurrency(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        switch (pendingItem.rewardType)
        {
            case PlayerReward.Reward.Coins:

                CoinReward coinReward = pendingItem.GetCoinReward();
                if (coinReward == null)
                    return false;
                coinReward.ApplyReward();
                return true;

            case PlayerReward.Reward.Gems:

                GemReward gemReward = pendingItem.GetGemReward();
                if (gemReward == null)
                    return false;
                gemReward.ApplyReward();
                return true;
            case PlayerReward.Reward.XP:
                XPReward xpReward = pendingItem.GetXPReward();
                if (xpReward == null)
                    return false;
                xpReward.ApplyReward();
                return true;
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// Like the other typed handlers, a null getter result means there is no reward, and the item
    /// is dropped.
    /// </summary>
    bool ProcessHardware(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        HardwareReward cpuData = pendingItem.GetHardwareReward();
        if (cpuData == null)
            return false;
        cpuData.ApplyReward();
        return true;
    }

    bool ProcessKittyReward(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        CatReward catReward = pendingItem.GetCatReward();
        if (catReward == null)
            return false;
        catReward.ApplyReward();
        return true;
    }

    bool ProcessFurnitureReward(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        FurnitureReward furnitureReward = pendingItem.GetFurnitureReward();
        if (furnitureReward == null)
            return false;
        furnitureReward.ApplyReward();
        return true;
    }

    bool ProcessHatReward(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        HatReward hatReward = pendingItem.GetHatReward();
        if (hatReward == null)
            return false;
        hatReward.ApplyReward();
        return true;
    }

    bool ProcessTreatReward(PendingItem pendingItem)
    {
        if (pendingItem == null)
            return false;

        TreatReward treatReward = pendingItem.GetTreatReward();
        if (treatReward == null)
            return false;
        treatReward.ApplyReward();
        return true;
    }

    public override void Exit()
    {
        house.StateMachine.ChangeState(new IAPSpecialsState());
    }
}
