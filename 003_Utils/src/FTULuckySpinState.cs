/*
 * Triggers nothing itself; it only waits until Lucky Spin is completed, then returns to
 * FTUWaitingState.
 */
using UnityEngine;

public class FTULuckySpinState : State
{
    public FTULuckySpinState()
    {

    }

    public override void Execute()
    {
        if (StoryMomentManager.Instance.HasCompletedLuckySpin)
        {
            Exit();
            return;
        }
    }

    public override void Exit()
    {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
}
