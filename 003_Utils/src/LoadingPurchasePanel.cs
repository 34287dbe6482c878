/// <summary>
/// Panel that overrides the back-press handler with an empty body, so back presses do nothing here.
/// </summary>
public class LoadingPurchasePanel : Panel
{
	public override void OnBackPressed()
	{
	}
}
