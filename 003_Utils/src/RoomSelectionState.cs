/// <summary>
/// State whose Exit moves the house state machine to a new GameState.
/// </summary>
public class RoomSelectionState : State
{
	public override void Exit()
	{
		house.StateMachine.ChangeState(new GameState());
	}
}
