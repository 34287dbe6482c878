/*
 * Leaving furniture placement always switches the house's state machine back to GameState.
 */
using UnityEngine;

public class FurniturePlacementState : State {

    public FurniturePlacementState() {}

    public override void Exit()
    {
        house.StateMachine.ChangeState(new GameState());
    }

}
