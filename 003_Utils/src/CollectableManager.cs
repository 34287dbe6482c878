/*
 * Component holding a serialized list of collectable assets. It finds one by id through a linear
 * scan, returning the first match or null, and reports collected ids from a string inventory that
 * each subclass supplies.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TorvaRa;

public abstract class CollectableManager : MonoBehaviour
{
    [SerializeField]
    private List<CollectableItem> items;
    public List<CollectableItem> Items { get { return items;} }
    public abstract Inventory<string> Inventory { get; }
    
    public bool DebugUnlockAll { get; protected set; }
    
    public CollectableItem GetCollectableWithID(string id)
    {
        foreach (CollectableItem item in items)
        {
            if (item.ID == id)
                return item;
        }

        return null;
    }

    public virtual List<string> GetCollectedIDs()
    {
        // While the debug flag is on, every listed item's id is returned in a new list, so the
        // saved inventory is neither read nor changed.
        if (DebugUnlockAll)
        {
            List<string> unlockedKeepsakes = new List<string>();
            foreach (CollectableItem keepsake in Items)
            {
                unlockedKeepsakes.Add(keepsake.ID);
            }
            return unlockedKeepsakes;
        }

        return Inventory.GetItems();
    }
    
    public abstract string GetCollectableType();
}
