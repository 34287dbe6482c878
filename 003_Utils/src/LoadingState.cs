/// <summary>
/// State with no behaviour of its own beyond the base State class.
/// </summary>
public class LoadingState : State
{

}
