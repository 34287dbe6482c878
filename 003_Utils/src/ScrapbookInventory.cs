/*
 * String inventory for scrapbook items; every construction makes the new object the static
 * instance, and removal saves only when the item was present.
 */
using System.Collections.Generic;

public class ScrapbookInventory : Inventory<string>
{
    #region Construction (necessary evil for singleton)
    public ScrapbookInventory()
    {
        Instance = this;
    }
    #endregion

    public static ScrapbookInventory Instance { get; private set; }

    public void RemoveItem(string item)
    {
        if (items.Contains(item))
        {
            items.Remove(item);
            SaveItems();
        }
    }
}
