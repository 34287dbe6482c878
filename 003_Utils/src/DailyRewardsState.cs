/// <summary>
/// Enter asks the house to present daily rewards, then shows DailyRewardsPanel when the house flags
/// it and no action is processing. With the flag off, it hands over to SpecialOfferState. With the
/// flag on, nothing here leaves the state.
/// </summary>
public class DailyRewardsState : State
{
    public DailyRewardsState()
    {

    }

    public override void Enter()
    {
        house.PresentDailyRewards();

        if (house.ShowDailyRewardsPanel)
        {
            if (!house.IsProcessingAction) // do not show during reward sequences
            {
                Singleton<PanelManager>.Instance.ShowPanel(typeof(DailyRewardsPanel));
            }
        }

        if (house.ShowDailyRewardsPanel == false)
        {
            if (house.StateMachine.IsState(typeof(DailyRewardsState)))
            {
                Exit();
            }
        }
    }

    public override void Exit()
    {
        house.StateMachine.ChangeState(new SpecialOfferState());
    }
}
