/*
 * Spawns a toy interaction prefab at a room's spawn point and passes it the kitty to configure.
 * When the interaction reports completion, it loads the Home scene. Instance is assigned in Awake,
 * so the last manager to wake wins. Lookups scan inspector-set collections: an unmatched type
 * falls back to the first entry, and an unknown room gives null.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

/// <summary>
/// This class is responsible for managing toy interactions
/// </summary>
public class ToyInteractionManager : MonoBehaviour
{
    public enum ToyInteractionTypes
    {
        Cucumber = 0,
        Ferrari,
        FluffyOnAStick,
        JackInABox,
        LaserPointer,
        Roomba,
        SkateBoard
    }
    
    /// <summary>
    /// Serializable so that prefab and type pairs can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    struct ToyInteractionItem
    {
        public GameObject toyInteractionPrefab;
        public ToyInteractionManager.ToyInteractionTypes type;
    }

    public static ToyInteractionManager Instance;
    
    [SerializeField] private List<ToyRoom> toyRooms;
    [SerializeField] private ToyInteractionItem[] toyInteractions;

    private void Awake()
    {
        // ToyInteraction and the tester reach the manager through this static field.
        Instance = this;
    }
    
    /// <summary>
    /// Instantiate a toy interaction and configure it to the kitty
    /// </summary>
    /// <param name="type">Type of interaction</param>
    public void StartToyInteraction(ToyInteractionTypes type, string roomId, CustomKittyAttributes kittyAttributes)
    {
        var toyItem = GetToyInteractionItem(type);
        var toyRoom = GetRoom(roomId);
        // An unknown roomId makes toyRoom null, and reading its spawn point then throws.
        var toyInteractionGo = Instantiate(toyItem.toyInteractionPrefab, toyRoom.InteractionSpawnPoint.position, Quaternion.identity);
        var toyInteraction = toyInteractionGo.GetComponent<ToyInteraction>();
        // The prefab must carry a ToyInteraction component; Configure places the camera and sets
        // up the kitty.
        toyInteraction.Configure(kittyAttributes);
    }

    public void CompleteToyInteraction()
    {
        // Completing any interaction leaves the toy scene by loading Home.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Utils.Scenes.Home);
    }
    
    private ToyInteractionItem GetToyInteractionItem(ToyInteractionTypes type)
    {
        foreach (var item in toyInteractions)
        {
            if (item.type == type)
            {
                return item;
            }
        }
        // A type with no entry spawns whatever prefab is listed first; an empty array throws here.
        return toyInteractions[0];
    }

    private ToyRoom GetRoom(string roomId)
    {
        foreach (var item in toyRooms)
        {
            if (item.RoomId == roomId)
            {
                return item;
            }
        }
        // Null for an unknown id; StartToyInteraction does not check it.
        return null;
    }
}
