/*
 * Serializable record of how many of one identified item are owned and placed.
 */
using UnityEngine;

[System.Serializable]
public class Item
{
    public string identifier;
    public int ownedCount = 0;
    public int placedCount = 0;

    public Item(string identifier, int ownedCount = 0, int placedCount = 0)
    {
        this.identifier = identifier;
        this.ownedCount = ownedCount;
        this.placedCount = placedCount;
    }
}
