/// <summary>
/// Something chosen by SpecialEventSelector.FindMatch for the current special event.
/// </summary>
public interface SpecialEventSelectableInterface
{
	SpecialEventSelector SpecialEventSelector { get; }
}
