/*
 * String-keyed inventory whose constructor stores the most recently created instance in Instance.
 */
using UnityEngine;

public class LuresInventory : Inventory<string>
{
    public static LuresInventory Instance { get; private set; }

    public LuresInventory ()
    {
        Instance = this;
    }
}
