/*
 * Hub of the FTU machine. After at least 0.1 s of unscaled time with the house idle, it picks the
 * first unfinished feature in a fixed order: Kitty Adventures when enabled, then Mystery Island,
 * Lucky Spin and hats. When all are done, it moves to FTUCompletedState.
 */
using UnityEngine;

public class FTUWaitingState : State
{
    const float waitingTime = 0.1f;
    float time;

    public FTUWaitingState()
    {

    }

    public override void Enter()
    {
        time = 0.0f;
    }

    public override void Execute()
    {
        if (time >= waitingTime && !this.house.IsProcessing(true))
        {
            Exit();
            time = 0;
        }
        else
        {
            // Unscaled time keeps counting when timeScale is zero. The timer also keeps running
            // while the house is busy, so the exit follows as soon as the house is idle.
            time += Time.unscaledDeltaTime;
        }
    }

    public override void Exit()
    {
        if (!StoryMomentManager.Instance.HasCompletedKittyAdventures && 
            !KittyAdventuresManager.IsKittyAdventuresDisabled)
        {
            house.FtuStateMachine.ChangeState(new FTUKittyAdventuresState());
        }
        else if(!StoryMomentManager.Instance.HasCompletedMysteryIsland)
        {
            house.FtuStateMachine.ChangeState(new FTUMysteryIslandState());
        }
        else if(!StoryMomentManager.Instance.HasCompletedLuckySpin)
        {
            house.FtuStateMachine.ChangeState(new FTULuckySpinState());
        }
        else if(!StoryMomentManager.Instance.HasCompletedHatsFtu)
        {
            house.FtuStateMachine.ChangeState(new FTUIntroduceHatsState());
        }
        else
        {
            house.FtuStateMachine.ChangeState(new FTUCompletedState());
        }
    }
}
