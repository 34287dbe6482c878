/*
 * Carries a toy interaction request across a scene change. PrepareToyInteraction stores the
 * interaction type, room and kitty, then loads the toy scene. When that scene loads, the stored
 * values start the interaction. When the home scene loads with a kitty still stored, the camera
 * returns to that cat.
 */
using System.Collections;
using System.Collections.Generic;
using Stores;
using UnityEngine;


public class ToyInteractionLauncher : MonoBehaviour
{
    public static ToyInteractionLauncher Instance;

    private ToyInteractionManager.ToyInteractionTypes nextInteractionType;
    private string nextRoomId;
    private CustomKittyAttributes nextKitty;

    private void Awake()
    {
        if(Instance != null)
        {
            // A second copy destroys itself, so only the first instance persists and stays
            // subscribed to sceneLoaded.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(transform.gameObject);
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if(scene.name == Utils.Scenes.ToyHome)
        {
            ToyInteractionManager.Instance.StartToyInteraction(nextInteractionType, nextRoomId, nextKitty);
        }
        
        if(scene.name == Utils.Scenes.Home && nextKitty != null)
        {
            MasterCamera.Instance.StartCoroutine(ReturnToKittyCam());
        }
    }

    private IEnumerator ReturnToKittyCam()
    {
        // The cat lookup waits for the end of the current frame before it runs.
        yield return new WaitForEndOfFrame();

        GameObject kitty = HouseController.Instance.FindCatInRooms(nextKitty.catId);
        // Clearing the kitty stops later home loads from entering kitty cam again until a new
        // interaction is prepared.
        nextKitty = null;
        MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>(), false);
    }

    public void PrepareToyInteraction(ToyInteractionManager.ToyInteractionTypes type, string roomId, CustomKittyAttributes kittyAttributes)
    {
        nextInteractionType = type;
        nextRoomId = roomId;
        nextKitty = kittyAttributes;

        // The fields must be set before this load, because OnSceneLoaded reads them once the scene
        // arrives.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Utils.Scenes.ToyHome);
    }
}
