/*
 * Places one kitty into a dedicated room for a newly obtained cat, and removes it again.
 * ConfigureRoom stores the attributes and loads the kitty through KittyGenerator. It then
 * registers the kitty with the room, drops it on the room's navigation mesh and turns on the
 * confetti. ClearRoom undoes the registration, destroys the kitty and hides the confetti.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewCatRoom : MonoBehaviour
{
    [SerializeField]
    RoomManager newCatRoomManager = null;
    [SerializeField]
    List<Transform> spawnPoints = null;
    [SerializeField]
    ParticleSystem confetti = null;

    CustomKittyAttributes kitty;
    KittyController kittyController;

    public void ConfigureRoom(CustomKittyAttributes kitty)
    {
        this.kitty = kitty;
        AddCatToRoom();
    }

    public void ClearRoom()
    {
        RemoveCatFromRoom();
    }

    void AddCatToRoom()
    {
        // Each failure below logs and returns before the kitty is registered, leaving the room and
        // confetti untouched.
        if(kitty == null) return;

        var kittyGO = KittyGenerator.Instance.LoadKitty(kitty, false);

        if(kittyGO == null)
        {
            Debug.LogError("kittyGO == null");
            return;
        }

        kittyController = kittyGO.GetComponent<KittyController>();

        if (kittyController == null)
        {
            Debug.LogError("kittyController == null");
            return;
        }

        kittyController.Room = newCatRoomManager;
        newCatRoomManager.RoomKitties.EnterRoom(kittyController);
        kittyController.transform.position = newCatRoomManager.GetBounds(false).center;
        kittyController.transform.SetParent(newCatRoomManager.transform, true);
        kittyController.NavMeshAgent.areaMask = newCatRoomManager.NavMeshMask;
        // The agent is off while the transform is moved, so the agent does not override the new
        // placement.
        kittyController.NavMeshAgent.enabled = false;

        Vector3 destination = kittyController.transform.position; ;
        UnityEngine.AI.NavMeshHit hit;

        // Snaps to the nearest mesh point within 1 unit of the room centre. If no point is found,
        // the centre is kept.
        if (UnityEngine.AI.NavMesh.SamplePosition(destination, out hit, 1f, kittyController.NavMeshAgent.areaMask))
            destination = hit.position;

        kittyController.transform.position = destination;

        kittyController.NavMeshAgent.enabled = true;

        if(confetti != null)
        {
            confetti.gameObject.SetActive(true);
        }
    }

    void RemoveCatFromRoom()
    {
        if (kittyController == null) return;

        // Leaves through the room stored on the kitty, which ConfigureRoom set to this room.
        kittyController.Room.RoomKitties.LeaveRoom(kittyController);
        Destroy(kittyController.gameObject);

        if (confetti != null)
        {
            confetti.gameObject.SetActive(false);
        }
    }
}
