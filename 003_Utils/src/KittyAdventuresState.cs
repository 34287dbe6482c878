/// <summary>
/// For now just supports enter, execute, and exit methods.
/// </summary>
public class KittyAdventuresState : IState
{
    /// <summary>
    /// Called when we enter this state.
    /// </summary>
    public virtual void Enter()
    {
    }

    /// <summary>
    /// Called every frame that we are in this state.
    /// </summary>
    public virtual void Execute()
    {
    }

    /// <summary>
    /// Called when we exit this state.
    /// </summary>
    public virtual void Exit()
    {
    }
}
