using UnityEngine;

/// <summary>
/// This is the room that the toy interaction takes place in. It houses a few game objects
/// </summary>
public class ToyRoom : MonoBehaviour
{
    [SerializeField] private string roomId;
    [SerializeField] private Collider groundCollider;
    /// <summary>
    /// ToyInteractionManager finds this room by roomId and instantiates the interaction prefab at
    /// this transform's position.
    /// </summary>
    [SerializeField] private Transform interactionSpawnPoint;

    public string RoomId
    {
        get { return roomId; }
    }

    public Transform InteractionSpawnPoint
    {
        get { return interactionSpawnPoint; }
    }
}
