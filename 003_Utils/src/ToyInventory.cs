/*
 * String-keyed inventory whose constructor stores the most recently created instance in Instance.
 */
using UnityEngine;

public class ToyInventory : Inventory<string>
{
    public static ToyInventory Instance { get; private set; }

    public ToyInventory ()
    {
        Instance = this;
    }
}
