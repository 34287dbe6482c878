/*
 * Sets up a friend's house scene and places cats in its rooms. On Start it loads the friend's
 * cats, then treats each room key in the friend's furniture data as renovated: it clears that
 * room's debris and adds the room to the renovated list. AddCat links a cat to a room, then drops
 * it near the room's centre on that room's part of the navigation mesh. Instance refers to the
 * live controller from Awake until OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;

public class FriendHouseController : MonoBehaviour
{
    public static FriendHouseController Instance { get; private set; }

    [SerializeField] private List<RoomManager> roomsRenovated;
    [SerializeField] private GameObject roof;
    [SerializeField] private ItemPlacement itemPlacement;
    [SerializeField] private Transform roomTransform;

    /// <summary>
    /// Maps a room number to its renovated flag. Start adds one true entry per room key in the
    /// friend's furniture data.
    /// </summary>
    private Dictionary<string, bool> renovatedRoomsDict = new Dictionary<string, bool>();

    public List<RoomManager> RoomsRenovated { get { return roomsRenovated; } }
    public GameObject Roof { get { return roof; } }
    public ItemPlacement ItemPlacement { get { return itemPlacement; } }

    private void Awake()
    {
        Instance = this;

        renovatedRoomsDict = new Dictionary<string, bool>();
    }

    void Start()
    {
        PlayerKitties.Instance.LoadFriendCats(FriendHouseData.FriendCatCollection);

        foreach (string roomNumber in FriendHouseData.FriendFurniture.Keys)
        {
            // Dictionary.Add throws if the same room number is added twice, and GetRoom returns
            // null for an unknown number, so every key must name a distinct child room under
            // roomTransform.
            renovatedRoomsDict.Add(roomNumber, true);
            RoomManager room = GetRoom(roomNumber);
            room.RoomUnlock.RemoveDebris();
            roomsRenovated.Add(room);
        }

        // Puts game time back to normal speed so that movement and animation run in this scene.
        Time.timeScale = 1;
    }

    void Update()
    {

    }

    public void AddCat(GameObject cat, RoomManager node, CustomKittyAttributes attributes = null)
    {
        // The cat object must carry a KittyController. When attributes is null, the cat keeps the
        // attributes it already has.
        KittyController kCon = cat.GetComponent<KittyController>();

        if (attributes != null)
        {
            kCon.Attributes = attributes;
        }

        kCon.Room = node;
        node.RoomKitties.EnterRoom(kCon);

        // Starts the cat at the centre of the room's bounds. SetParent with true keeps that world
        // position after the cat becomes a child of the room.
        cat.transform.position = node.GetBounds(false).center;
        cat.transform.SetParent(node.transform, true);

        // Restricts the agent to the navmesh areas that belong to this room, so it cannot walk
        // into other rooms.
        kCon.NavMeshAgent.areaMask = node.NavMeshMask;

        // make sure cats are spawned on navmesh (prevents stuck cats while disabling to enable its navmeshagent)
        kCon.NavMeshAgent.enabled = false;
        // Uses the integer overload of Random.Range, so each offset is -2, -1, 0 or 1. For
        // example, a centre of (5,0,5) may become (3,0,6).
        Vector3 catPos = cat.transform.position + new Vector3(UnityEngine.Random.Range(-2, 2), 0, UnityEngine.Random.Range(-2, 2));
        NavMeshHit hit;
        // Finds the nearest point within 1 unit on the room's allowed areas. If no point is found,
        // the cat keeps the offset position without snapping.
        if (NavMesh.SamplePosition(catPos, out hit, 1f, kCon.NavMeshAgent.areaMask))
        {
            catPos = hit.position;
        }

        cat.transform.position = catPos;
        // Re-enables the agent only after the cat has moved, so the agent starts from the snapped
        // point.
        kCon.NavMeshAgent.enabled = true;

    }

    public RoomManager GetRoom(string key)
    {
        // Scans all RoomManager children on every call and returns null when no room number
        // matches.
        return roomTransform.GetComponentsInChildren<RoomManager>().FirstOrDefault(x => x.RoomNumber.Equals(key));
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
