/*
 * Base state with empty Enter, Execute and Exit; house is HouseController.Instance, captured when
 * the state is constructed.
 */
using UnityEngine;

public class State : IState
{
    protected HouseController house;

    public State()
    {
        this.house = HouseController.Instance;
    }

    public virtual void Enter()
    {

    }

    public virtual void Execute()
    {

    }

    public virtual void Exit()
    {

    }
}
