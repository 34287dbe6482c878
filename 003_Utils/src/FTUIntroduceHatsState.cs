/// <summary>
/// Each Execute leaves for FTUWaitingState once the hats FTU is done. Until then, it starts the
/// IntroduceHats story group and its H1 introduction moment, but only after Lucky Spin and Mystery
/// Island are complete and ContinueCurrentGroup(true) returns false. It retries on every Execute
/// until that condition holds.
/// </summary>
public class FTUIntroduceHatsState : State
{
    public FTUIntroduceHatsState()
    {

    }

    void TryIntroducingHats()
    {
        if (StoryMomentManager.Instance.HasCompletedLuckySpin &&
            StoryMomentManager.Instance.HasCompletedMysteryIsland &&
            !StoryMomentManager.Instance.ContinueCurrentGroup(true))
        {
            StoryMomentManager.Instance.TriggerGroup(StoryMomentManager.MomentGroupTriggers.IntroduceHats, true);
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.H1_Introduction, true);
        }
    }

    public override void Execute()
    {
        if (StoryMomentManager.Instance.HasCompletedHatsFtu)
        {
            Exit();
            return;
        }
        TryIntroducingHats();
    }

    public override void Exit()
    {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
}
