/*
 * Runs a scripted tutorial room with four preset kitties and an animated hand that shows the
 * player each step. ConfigureTutorialRoom locks the player into the room, hides the HUD, loads the
 * tutorial furniture and spawns the kitties one frame later. Each public step method sets the
 * current step, and after a short wait RunHandForState shows the matching drag or tap hand on
 * Jude. Interrupt removes the hand and shows it again after 3 seconds. The step methods use the
 * kitty controllers, so they need AddCats to have finished, and CleanUp tears the room down.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

public class TutorialRoom : MonoBehaviour
{
    [SerializeField]
    RoomManager tutorialRoomManager = null;
    [SerializeField]
    RoomFurniture tutorialRoomFurniture = null;
    [SerializeField]
    TutorialFurnitureItem[] tutorialRoomFurnitureItems = null;

    [Header("Spawn points")]
    [SerializeField]
    Transform[] spawnPoints = null;

    [Header("Kitties")]
    [SerializeField]
    GameObject judePrefab;

    [SerializeField]
    GameObject bootsPrefab;

    [SerializeField]
    GameObject custardPrefab;

    [SerializeField]
    GameObject tacoPrefab;

    [Header("Controllers")]
    KittyControllerTutorial jude = null;

    public KittyControllerTutorial Jude => jude;

    KittyControllerTutorial boots = null;

    public KittyControllerTutorial Boots => boots;

    KittyControllerTutorial custard = null;

    public KittyControllerTutorial Custard => custard;

    KittyControllerTutorial taco = null;

    public KittyControllerTutorial Taco => taco;

    TutorialHand tutorialHand;
    bool active = false;
    Coroutine delayCoroutine = null;
    [SerializeField] Vector3 tapToExitKittyOffset;

    /// <summary>
    /// The current tutorial step, which picks the hand that RunHandForState plays.
    /// </summary>
    enum TutorialRoomState { Drag, EnterKitty, GiveTreat, ExitKitty, Done };
    TutorialRoomState currentState = TutorialRoomState.Done;

    public void ConfigureTutorialRoom()
    {
        // Guards against configuring twice. CleanUp also does nothing until this flag is set.
        if (active) return;

        HaltRealGame();
        active = true;

        foreach (var tutorialRoomFurnitureItem in tutorialRoomFurnitureItems)
        {
            tutorialRoomFurniture.LoadedItems.Add(tutorialRoomFurnitureItem.furnitureItem);
        }

        // Kitties are spawned by a coroutine, so Jude and the others stay null until the next end
        // of frame.
        StartCoroutine(AddCats());

        MasterCamera.Instance.EnterRoomCam(tutorialRoomManager, true);
    }

    IEnumerator AddCats()
    {
        yield return new WaitForEndOfFrame();

        var heroGO = Instantiate(judePrefab);
        jude = heroGO.GetComponent<KittyControllerTutorial>();

        jude.Room = tutorialRoomManager;
        tutorialRoomManager.RoomKitties.EnterRoom(jude);
        jude.transform.position = tutorialRoomManager.GetBounds(false).center;
        jude.transform.SetParent(tutorialRoomManager.transform, true);
        jude.NavMeshAgent.areaMask = tutorialRoomManager.NavMeshMask;
        // The agent is off while the transform is moved. It is turned back on after the kitty
        // snaps to the mesh within 1 unit of the room centre.
        jude.NavMeshAgent.enabled = false;

        Vector3 destination = jude.transform.position; ;
        UnityEngine.AI.NavMeshHit hit;

        if (UnityEngine.AI.NavMesh.SamplePosition(destination, out hit, 1f, jude.NavMeshAgent.areaMask))
            destination = hit.position;

        jude.transform.position = destination;

        jude.NavMeshAgent.enabled = true;

        heroGO = Instantiate(bootsPrefab);
        boots = heroGO.GetComponent<KittyControllerTutorial>();
        AddHeroCat(ref boots);

        heroGO = Instantiate(custardPrefab);
        custard = heroGO.GetComponent<KittyControllerTutorial>();

        AddHeroCat(ref custard);

        heroGO = Instantiate(tacoPrefab);
        taco = heroGO.GetComponent<KittyControllerTutorial>();

        AddHeroCat(ref taco);
    }

    /// <summary>
    /// Same placement as Jude, but at a random spot supplied by HouseController. A prefab without
    /// the tutorial controller gives null and is skipped.
    /// </summary>
    void AddHeroCat(ref KittyControllerTutorial hero)
    {
        if (hero == null) return;

        hero.Room = tutorialRoomManager;
        tutorialRoomManager.RoomKitties.EnterRoom(hero);
        hero.transform.SetParent(tutorialRoomManager.transform, true);
        hero.NavMeshAgent.areaMask = tutorialRoomManager.NavMeshMask;
        hero.NavMeshAgent.enabled = false;

        hero.transform.position = HouseController.Instance.GetRandomPositionInRoomForCat(tutorialRoomManager, hero, 3f);

        hero.NavMeshAgent.enabled = true;
    }

    public void HaltRealGame()
    {
        MasterCamera.Instance.LockPlayerInRoom = true;
        // HUD buttons are hidden at the end of the frame, after this frame's room setup.
        StartCoroutine(HaltIE());
    }

    IEnumerator HaltIE()
    {
        yield return new WaitForEndOfFrame();
        PanelManager.Instance.GetPanel<HUDPanel>().HideButtons(true);
    }

    public void DragFromJudeToFurniture()
    {
        currentState = TutorialRoomState.Drag;
        StartCoroutine(DragFromJudeToFurnitureIE());
    }

    IEnumerator DragFromJudeToFurnitureIE()
    {
        // Taps are locked during the drag step, and the hand appears half a second later.
        MasterCamera.Instance.LockTap();
        yield return new WaitForSeconds(0.5f);
        RunHandForState();
    }

    public void TapOnJude()
    {
        currentState = TutorialRoomState.EnterKitty;
        StartCoroutine(TapOnJudeIE());
    }

    IEnumerator TapOnJudeIE()
    {
        MasterCamera.Instance.LockGestures(false);
        // Dragging is turned off for all four kitties and the other three lose their colliders, so
        // only Jude can take the tap.
        jude.GetComponent<DragKitty>().enabled = false;
        taco.GetComponent<DragKitty>().enabled = false;
        boots.GetComponent<DragKitty>().enabled = false;
        custard.GetComponent<DragKitty>().enabled = false;

        // Disable heros
        taco.GetComponentInChildren<Collider>().enabled = false;
        boots.GetComponentInChildren<Collider>().enabled = false;
        custard.GetComponentInChildren<Collider>().enabled = false;
        yield return new WaitForSeconds(1f);
        RunHandForState();
    }

    public void GiveJudeTreat()
    {
        currentState = TutorialRoomState.GiveTreat;
        StartCoroutine(GiveJudeTreatIE());
    }

    IEnumerator GiveJudeTreatIE()
    {
        MasterCamera.Instance.LockGestures(false);
        jude.GetComponent<DragKitty>().enabled = false;
        yield return new WaitForSeconds(1f);
        RunHandForState();
    }

    public void TapOnBackground()
    {
        currentState = TutorialRoomState.ExitKitty;
        StartCoroutine(TapOnBackgroundIE());
    }

    IEnumerator TapOnBackgroundIE()
    {
        yield return new WaitForSeconds(1f);
        RunHandForState();
    }

    public void CancelDelayedHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, false);
            tutorialHand = null;
        }

        if (delayCoroutine != null)
        {
            StopCoroutine(delayCoroutine);
            delayCoroutine = null;
        }
    }

    public void CleanUp()
    {
        if (!active) return;

        MasterCamera.Instance.ResetDefaultCamNodePosition();
        // Pending cat spawns, step waits and hand repeats are stopped before the room is
        // destroyed.
        StopAllCoroutines();
        MasterCamera.Instance.ReturnToPan(true);
        Destroy(jude);
        Destroy(gameObject);
        CancelDelayedHand();
    }

    public void Interrupt()
    {
        CancelDelayedHand();
        // This also stops any step coroutine still waiting, so only the 3 second repeat remains.
        StopAllCoroutines();
        delayCoroutine = StartCoroutine(DelayRepeatHand(3f));
    }

    IEnumerator DelayRepeatHand(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        RunHandForState();
    }

    void RunHandForState()
    {
        // Any hand already shown, or any pending repeat, is removed first, so at most one hand
        // plays.
        CancelDelayedHand();
        if (currentState == TutorialRoomState.Drag)
        {
            // The drag hand runs from Jude to the drag target of the first tutorial furniture
            // item.
            tutorialHand = PawManager.Instance.PlayDragHandInWorld(jude.KittyFollowTarget, tutorialRoomFurnitureItems[0].dragToPosition, 0f, 1f);
        }
        else if (currentState == TutorialRoomState.EnterKitty)
        {
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(jude.KittyFollowTarget, 0f, 1f);
        }
        else if (currentState == TutorialRoomState.GiveTreat)
        {
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(jude.KittyFollowTarget, 0f, 1f);
        }
        else if (currentState == TutorialRoomState.ExitKitty)
        {
            // The exit hand is shifted from Jude by tapToExitKittyOffset.
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(jude.KittyFollowTarget, tapToExitKittyOffset, 0f, 0.5f);
        }
        
        // The hand repeats with a 5 second delay between loops.
        tutorialHand.LoopDelay = 5f;
    }
}
