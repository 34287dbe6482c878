/*
 * Keeps the list of kitty controllers currently inside one room and answers membership queries by
 * cat ID. RoomManager calls SetRoom from its Awake and later, in its Start, passes in its saved
 * count of extra cats. SetAdditionalCats writes back through that room, so it must run after both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

public class RoomKitties : MonoBehaviour
{
    private RoomManager room;

    [SerializeField]
    private int totalNumberOfCats;
    [SerializeField]
    private int additionalNumberOfCats;
    [SerializeField]
    private List<KittyController> kittiesInRoom = new List<KittyController>();

    public RoomKitties Instance { get; private set; }
    public int TotalNumberOfCats => totalNumberOfCats;
    public int AdditionalNumberOfCats { 
        get => additionalNumberOfCats;
        set => additionalNumberOfCats = value; 
    }
    public List<KittyController> KittiesInRoom => kittiesInRoom;

    private void Awake()
    {
        if(Instance != null)
            return;
        Instance = this;
    }

    public void SetRoom(RoomManager room)
    {
        this.room = room;
    }

    /// <summary>
    /// Adding a kitty that is already listed only logs, so each controller appears at most once;
    /// LeaveRoom likewise ignores kitties that are not listed.
    /// </summary>
    public void EnterRoom(KittyController kitty)
    {
        if(kittiesInRoom.Contains(kitty))
        {
            MKLog.Log("Already in room");
            return;
        }
        MKLog.Log("[RoomKitties] EnterRoom(): " + kitty.name);
        kittiesInRoom.Add(kitty);
    }

    public void LeaveRoom(KittyController kitty)
    {
        if(!kittiesInRoom.Contains(kitty))
        {
            MKLog.Log("Not in room");
            return;
        }
        MKLog.Log("[RoomKitties] LeaveRoom(): " + kitty.name);
        kittiesInRoom.Remove(kitty);
    }

    public bool ContainsCat(string catID)
    {
        if (string.IsNullOrEmpty(catID)) return false;
        // Null or empty IDs return false before the scan; otherwise a match on the catId of any
        // listed kitty is enough.
        return kittiesInRoom.FirstOrDefault(x => x.Attributes.catId == catID) != null;
    }

    public void SetAdditionalCats(int count)
    {
        additionalNumberOfCats = count;
        room.AdditionalNumberOfCats.Value = additionalNumberOfCats;
    }
}
