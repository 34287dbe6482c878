/// <summary>
/// Final FTU state; with no overrides, Enter, Execute and Exit do nothing.
/// </summary>
public class FTUCompletedState : State
{
    #region State
    public FTUCompletedState()
    {

    }
    #endregion
}
