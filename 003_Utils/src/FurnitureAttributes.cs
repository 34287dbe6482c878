/*
 * Serializable placement record for one furniture item, filled by JsonUtility matching field
 * names.
 */
using UnityEngine;

[System.Serializable]
public class FurnitureAttributes
{
    public string itemId;
    public int x;
    public int y;
    public int rotation;
}
