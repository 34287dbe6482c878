/*
 * Tracks the furniture objects in one room and stores their layout as a JSON array in player
 * prefs, keyed by the prefix plus the room's GameObject name. SetUpRoom must run first, because
 * the other methods use the room it stores or the list it creates; it builds items from saved
 * prefs in the player's house, or from shared data in a friend's house. Each save writes the whole
 * list, and a separate in-memory snapshot of the layout can re-create missing items and persist
 * the result.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

public class RoomFurniture : MonoBehaviour
{
    RoomManager room;
    List<FurnitureItem> loadedItems;

    private const string PrefsKeyPrefix = "Furniture_In_Room_";

    [Header("Valid furniture layout")]
    [SerializeField] private List<FurnitureAttributes> lastValidRoomLayout;

    public List<FurnitureItem> LoadedItems
    {
        get
        {
            return loadedItems;
        }
    }

    public List<FurnitureAttributes> LastValidRoomLayout
    {
        get
        {
            return lastValidRoomLayout;
        }
    }

    /// <summary>
    /// In neither house mode, or for a friend room with no entry, loadedItems is not created here.
    /// </summary>
    public void SetUpRoom(RoomManager room)
    {
        this.room = room;

        if (HouseController.Instance != null)
        {
            LoadItemsForRoom();
        }
        else if (FriendHouseController.Instance != null)
        {
            if (FriendHouseData.FriendFurniture.ContainsKey(room.RoomNumber))
            {
                LoadItemsForFriendsRoom(FriendHouseData.FriendFurniture[room.RoomNumber]);
            }
        }
    }

    public List<FurnitureAttributes> GetFurnitureAttributes
    {
        get
        {
            string json = MKPlayerPrefs.GetString(PrefsKeyPrefix + room.name, string.Empty);
            return new List<FurnitureAttributes>(JsonHelper.FromJson<FurnitureAttributes>(json));
        }
    }

    /// <summary>
    /// With no saved key the list is left empty and no snapshot is taken. Each entry maps its x to
    /// X and its y to Z at floor height, with rotation as yaw.
    /// </summary>
    public void LoadItemsForRoom()
    {
        loadedItems = new List<FurnitureItem>();
        string key = PrefsKeyPrefix + room.name;
        if (!MKPlayerPrefs.HasKey(key))
        {
            return;		// none set
        }

        string json = MKPlayerPrefs.GetString(key, string.Empty);
        List<FurnitureAttributes> attributes = new List<FurnitureAttributes>(JsonHelper.FromJson<FurnitureAttributes>(json));
        foreach (FurnitureAttributes att in attributes)
        {
            ShopFurnitureItem data = RoomFurnitureLoader.Instance.GetFurnitureDataItemForId(att.itemId);
            loadedItems.Add(RoomFurnitureLoader.Instance.CreateFurnitureItem(data, room.transform, new Vector3(att.x, 0f, att.y), new Vector3(0f, (float)att.rotation, 0f), true));
        }

        Debug.LogFormat("LOADING ROOM: {0}", json);

        // The snapshot is taken only here, so later edits can be rolled back to the layout as
        // loaded.
        SaveLastValidRoomLayout();
    }

    /// <summary>
    /// Friend rooms are built without saving or a snapshot, so the player's own prefs stay
    /// untouched.
    /// </summary>
    public void LoadItemsForFriendsRoom(List<FurnitureAttributes> friendFurniture)
    {
        loadedItems = new List<FurnitureItem>();
        foreach (FurnitureAttributes att in friendFurniture)
        {
            ShopFurnitureItem data = RoomFurnitureLoader.Instance.GetFurnitureDataItemForId(att.itemId);
            loadedItems.Add(RoomFurnitureLoader.Instance.CreateFurnitureItem(data, room.transform, new Vector3(att.x, 0f, att.y), new Vector3(0f, (float)att.rotation, 0f), true));
        }
    }

    /// <summary>
    /// Walks backward because RemoveItemFromRoom takes each entry out of loadedItems; the
    /// GameObject is captured first so it can still be destroyed. Unless dontSave is true, every
    /// removal rewrites the saved layout, which ends up saved as empty.
    /// </summary>
    public void ClearRoom(bool dontSave = false)
    {
        for (int x = loadedItems.Count - 1; x >= 0; x--)
        {
            GameObject obj = loadedItems[x].gameObject;
            RemoveItemFromRoom(loadedItems[x], dontSave);
            Destroy(obj);
        }

        loadedItems.Clear();
    }

    public void SaveLastValidRoomLayout()
    {
        if (lastValidRoomLayout == null)
        {
            lastValidRoomLayout = new List<FurnitureAttributes>();
        }
        else
        {
            ClearLastValidRoomLayout();
        }

        foreach (FurnitureItem item in loadedItems)
        {
            if (item != null)
            {
                lastValidRoomLayout.Add(CreateAttributes(item));
            }
        }
    }

    public void ClearLastValidRoomLayout()
    {
        if (lastValidRoomLayout == null)
        {
            return;
        }

        lastValidRoomLayout.Clear();
    }

    /// <summary>
    /// Adds snapshot items that have no match by id and rounded position; items not in the snapshot
    /// are kept. The merged list is then saved.
    /// </summary>
    public void RestoreLastValidRoomLayout()
    {
        if (lastValidRoomLayout == null || lastValidRoomLayout.Count == 0)
        {
            return;
        }

        // Attempt to restore each saved item that don't currently exist in the room.
        foreach (FurnitureAttributes attribute in lastValidRoomLayout)
        {
            FurnitureItem existingFurniture = loadedItems.FirstOrDefault(x => x.Data.ItemId == attribute.itemId && Mathf.RoundToInt(x.transform.localPosition.x) == attribute.x &&
                                                                                  Mathf.RoundToInt(x.transform.localPosition.z) == attribute.y);
            if (existingFurniture == null)
            {
                ShopFurnitureItem data = RoomFurnitureLoader.Instance.GetFurnitureDataItemForId(attribute.itemId);
                loadedItems.Add(RoomFurnitureLoader.Instance.CreateFurnitureItem(data, room.transform, new Vector3(attribute.x, 0f, attribute.y), new Vector3(0f, (float)attribute.rotation, 0f), true));
            }
        }

        SaveItemsForRoom();
    }

    /// <summary>
    /// Rounds local X and Z and world yaw to whole numbers; e.g. local position (2.4, 0, -1.6) with
    /// yaw 89.7 becomes x 2, y -2, rotation 90. Returns null for a missing item.
    /// </summary>
    FurnitureAttributes CreateAttributes(FurnitureItem furnitureItem)
    {
        if (furnitureItem == null)
        {
            return null;
        }

        FurnitureAttributes attribute = new FurnitureAttributes()
        {
            itemId = furnitureItem.Data.ItemId,
            x = Mathf.RoundToInt(furnitureItem.transform.localPosition.x),
            y = Mathf.RoundToInt(furnitureItem.transform.localPosition.z),
            rotation = Mathf.RoundToInt(furnitureItem.transform.eulerAngles.y)
        };
        return attribute;
    }

    #region For Hose and Friend's Room
    public void SaveItemsForRoom()
    {
        List<FurnitureAttributes> attributes = new List<FurnitureAttributes>();
        foreach (FurnitureItem item in loadedItems)
        {
            attributes.Add(CreateAttributes(item));
        }

        string json = JsonHelper.ToJson(attributes.ToArray());
        Debug.LogFormat("SAVING ROOM: {0}", json);
        MKPlayerPrefs.SetString(PrefsKeyPrefix + room.name, json);

        MKPlayerPrefs.Save();
    }
    #endregion

    public void AddItemToRoom(FurnitureItem item)
    {
        if (item != null)
        {
            loadedItems.Add(item);
        }
    }

    /// <summary>
    /// Releases kitties using the item and drops it from the list; the caller destroys the object.
    /// Saves unless dontSave is set.
    /// </summary>
    public void RemoveItemFromRoom(FurnitureItem item, bool dontSave = false)
    {
        if (item == null)
        {
            return;
        }

        MKLog.Log("REMOVE ITEM FROM ROOM:" + item.Data.ItemName, "yellow");

        item.PurgeInteractingKitties();

        loadedItems.Remove(item);

        if (!dontSave)
        {
            SaveItemsForRoom();
        }
    }
}
