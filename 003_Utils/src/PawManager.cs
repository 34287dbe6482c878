/*
 * Keeps one scene-wide spawner for tutorial tap and drag hands, reached through Instance. UI hands
 * come from one prefab and are parented to the target RectTransform with camera facing off. World
 * hands come from another prefab, stay unparented and turn toward the camera each frame. Each
 * spawned hand is recorded in a UI list or a world list, so the cleanup methods can hide or
 * destroy them in bulk. CleanupHand takes a single hand out of its list before hiding or
 * destroying it. Awake must run before any other call, since it creates both lists.
 */
using UnityEngine;
using System.Collections.Generic;
using TorvaRa;

public class PawManager : MonoBehaviour
{
    #region HANDS ON UI
    [SerializeField, Tooltip("Prefab for the hand that will spawn for the world paws.")]
    private TutorialHand worldHand;
    [SerializeField, Tooltip("Prefab for the hand that will spawn for the ui paws.")]
    private TutorialHand uiHand;

    /// <summary>
    /// Hands that destroy themselves after hiding leave entries that compare equal to null, which
    /// the cleanup loops skip.
    /// </summary>
    private List<TutorialHand> activeHandsUI;
    private List<TutorialHand> activeHandsWorld;

    [SerializeField, Tooltip("When calling the small variation methods, this scale factor will be used on the hand.")]
    private float smallScale = 0.5F;
    [SerializeField, Tooltip("When calling the large variation methods, this scale factor will be used on the hand.")]
    private float largeScale = 6F;
    #endregion

    public static PawManager Instance { get; private set; }

    #region UNITY FUNCTIONS
    private void Awake()
    {
        // A later copy destroys itself so the first stays in Instance; the return keeps it from
        // overwriting Instance or the lists.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        activeHandsUI = new List<TutorialHand>();
        activeHandsWorld = new List<TutorialHand>();
    }
    #endregion

    #region UI HANDS
    public TutorialHand PlayTapHandOnUI(RectTransform target, float delay = 0.3F, float scale = 1F)
    {
        return CreateAndPlayTapHandOnUI(target, Vector3.zero, delay, scale);
    }

    public TutorialHand PlayTapHandOnUI(RectTransform target, Vector3 offset, float delay = 0.3F, float scale = 1F)
    {
        return CreateAndPlayTapHandOnUI(target, offset, delay, scale);
    }

    private TutorialHand CreateAndPlayTapHandOnUI(RectTransform target, Vector3 offset, float delay, float scale)
    {
        // Spawned at the target's pose and as its child, so it moves with that UI element.
        var hand = Instantiate(uiHand, target.position, target.rotation, target);
        activeHandsUI.Add(hand);

        // Activating before PlayTap means Awake has run, and if the target is active the tap
        // coroutine starts at once instead of waiting for OnEnable.
        hand.gameObject.SetActive(true);
        hand.PlayTap(target, offset, delay, scale);
        // UI hands keep their canvas orientation instead of turning toward the camera.
        hand.FaceCamera = false;

        return hand;
    }

    public static void AddOverrideCanvas(GameObject target, int sortingOrder = 0)
    {
        // A Canvas with overrideSorting draws this object by its own sortingOrder rather than its
        // parent canvas's order, so a higher value draws it above other UI.
        target.gameObject.AddComponent<Canvas>();
        var c = target.GetComponent<Canvas>();
        c.overrideSorting = true;
        c.sortingOrder = sortingOrder;
    }
    #endregion

    #region WORLD TAP HANDS

    public TutorialHand PlayTapHandInWorld(Vector3 target, float delay = 0F, float scale = 1F, bool showInfo = false)
    {
        // With no target transform, the Vector3 becomes the anchor's fixed world position rather
        // than an offset.
        return CreateAndPlayTapHandInWorld(null, target, delay, scale, showInfo);
    }

    public TutorialHand PlayTapHandInWorld(Transform target, float delay = 0F, float scale = 1F)
    {
        return CreateAndPlayTapHandInWorld(target, Vector3.zero, delay, scale, false);
    }

    public TutorialHand PlayTapHandInWorld(Transform target, Vector3 offset, float delay = 0F, float scale = 1F)
    {
        return CreateAndPlayTapHandInWorld(target, offset, delay, scale, false);
    }

    private TutorialHand CreateAndPlayTapHandInWorld(Transform target, Vector3 offset, float delay, float scale, bool showInfo = false)
    {
        // Left unparented, so the hand stays in world space and Update moves it with its anchor.
        var hand = Instantiate(worldHand);
        activeHandsWorld.Add(hand);

        // Only this world tap path passes showInfo; the UI and drag paths leave the info text as
        // the prefab has it.
        hand.ShowInfo(showInfo);

        hand.gameObject.SetActive(true);
        hand.PlayTap(target, offset, delay, scale);
        hand.FaceCamera = true;

        return hand;
    }


    public TutorialHand PlayDragHandInWorld(Vector3 from, Vector3 to, float delay = 0F, float scale = 1F)
    {
        var hand = Instantiate(worldHand);
        activeHandsWorld.Add(hand);

        hand.gameObject.SetActive(true);
        // Both ends are fixed world points, so the drag ignores any later movement in the scene.
        hand.PlayDrag(from, to, delay, scale);
        hand.FaceCamera = true;

        return hand;
    }

    public TutorialHand PlayDragHandInWorld(Transform from, Transform to, float delay = 0F, float scale = 1F)
    {
        // Plain transforms become anchors with zero offsets, so the drag runs between their
        // current positions.
        return PlayDragHandInWorld(from, Vector3.zero, to, Vector3.zero, delay, scale);
    }

    public TutorialHand PlayDragHandInWorld(Transform from, Vector3 fromOffset, Transform to, Vector3 toOffset, float delay = 0F, float scale = 1F)
    {
        var hand = Instantiate(worldHand);
        activeHandsWorld.Add(hand);

        hand.gameObject.SetActive(true);
        hand.PlayDrag(from, fromOffset, to, toOffset, delay, scale);
        hand.FaceCamera = true;

        return hand;
    }
    #endregion

    #region CLEANUP
    /// <summary>
    /// With instant set, hands are destroyed at once; otherwise each hand shrinks and then destroys
    /// itself.
    /// </summary>
    public void CleanupAllHands(bool instant = false)
    {
        CleanupWorldHands(instant);
        CleanupUIHands(instant);
    }

    public void CleanupWorldHands(bool instant)
    {
        // Hands stay in the list after cleanup; destroyed ones test as null on later passes and
        // are skipped.
        for(int i = 0; i < activeHandsWorld.Count; i++)
        {
            var hand = activeHandsWorld[i];
            if (hand == null)
            {
                continue;
            }
            else if (instant)
            {
                Destroy(hand.gameObject);
            }
            else
            {
                // ForceHide(true) shrinks over the hand's scale time and then destroys it, or
                // destroys it at once if the hand is inactive.
                hand.ForceHide(true);
            }
        }
    }

    public void CleanupUIHands(bool instant = false)
    {
        for (int i = 0; i < activeHandsUI.Count; i++)
        {
            var hand = activeHandsUI[i];
            if (hand == null)
            {
                continue;
            }
            else if (instant)
            {
                Destroy(hand.gameObject);
            }
            else
            {
                hand.ForceHide(true);
            }
        }
    }

    public void CleanupHand(TutorialHand hand, bool instant = false)
    {
        MKLog.Log("CLEAN UP HAND!",  "yellow");

        // Removed first so the bulk cleanups no longer reach this hand; a hand found in neither
        // list is still hidden or destroyed.
        if (activeHandsUI.Contains(hand))
        {
            activeHandsUI.Remove(hand);
        }
        else if (activeHandsWorld.Contains(hand))
        {
            activeHandsWorld.Remove(hand);
        }

        if (instant)
        {
            Destroy(hand.gameObject);
        }
        else
        {
            hand.ForceHide(true);
        }
    }
    #endregion
}
