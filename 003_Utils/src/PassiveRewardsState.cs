/*
 * Enter records whether passive rewards can be presented. The first Execute with that flag set
 * checks the collection date, unless lockdown blocks it, and then clears the flag. Later Executes
 * move to DailyRewardsState once the house is no longer collecting.
 */
using UnityEngine;

public class PassiveRewardsState : State
{
    public PassiveRewardsState()
    {

    }

    public override void Enter()
    {
        house.ShowPassiveRewards = PassiveRewardsManager.Instance != null && PassiveRewardsManager.Instance.CanPresentPassiveRewards();
    }

    public override void Execute()
    {
        if (house.ShowPassiveRewards)
        {
            if (!LockdownManager.Instance.LockPassiveRewards)
            {
                PassiveRewardsManager.Instance.CheckPassiveRewardsCollectionDate();
            }

            house.ShowPassiveRewards = false;
        }
        else
        {
            // Waiting here keeps the state chain from advancing during a collection.
            if(!house.IsCollectingPassiveRewards)
            {
                if(house.StateMachine.IsState(typeof(PassiveRewardsState)))
                {
                    Exit();
                }
            }
        }
    }

    public override void Exit()
    {
        house.StateMachine.ChangeState(new DailyRewardsState());
    }
}
