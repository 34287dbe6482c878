/*
 * String inventory whose constructor publishes the newest instance statically; RemoveItem saves
 * only after something was actually removed.
 */
using TorvaRa;

public class KeepsakeInventory : Inventory<string>
{
    public KeepsakeInventory()
    {
        Instance = this;
    }

    public static KeepsakeInventory Instance { get; private set; }

    public void RemoveItem(string item)
    {
        if (!items.Contains(item))
            return;

        items.Remove(item);
        SaveItems();
    }
}
