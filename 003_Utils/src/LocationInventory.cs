/// <summary>
/// String-keyed inventory whose constructor publishes the newest instance as Instance.
/// </summary>
public class LocationInventory : Inventory<string>
{
	public static LocationInventory Instance { get; private set; }

	public LocationInventory()
	{
		Instance = this;
	}
}
