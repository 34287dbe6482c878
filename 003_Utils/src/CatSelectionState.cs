using UnityEngine;
using TorvaRa;

///<summary>
///The state in which the player selects a cat. Returns to the game state on exit.
///</summary>
public class CatSelectionState : State
{
    public override void Exit()
    {
        // Leaving cat selection always returns to the game state.
        house.StateMachine.ChangeState(new GameState());
    }
}
