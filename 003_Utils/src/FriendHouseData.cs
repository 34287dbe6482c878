/*
 * Static, process-wide holder for a visited friend's cats and furniture. FriendHouseLoader fills
 * it by replacing each collection wholesale through the setters.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FriendHouseData
{
    private static string friendRooms;
    private static List<CustomKittyAttributes> friendCatCollection;
    /// <summary>
    /// Keyed by the "roomId" string from the rooms JSON; each value is that room's placed
    /// furniture.
    /// </summary>
    private static Dictionary<string, List<FurnitureAttributes>> friendFurniture;

    public static List<CustomKittyAttributes> FriendCatCollection
    {
        get
        {
            return friendCatCollection;
        }
        set
        {
            friendCatCollection = value;
        }
    }
    public static Dictionary<string, List<FurnitureAttributes>> FriendFurniture
    {
        get
        {
            return friendFurniture;
        }
        set
        {
            friendFurniture = value;
        }
    }
}
