/*
 * Holds the map panel's MapLocation markers and routes actions to them. On enable it clears
 * leftover kitty icons from the zoomed view and then configures each marker. Markers are looked up
 * by their LocationItem Id. ZoomToLocation opens the zoomed view, locks map gestures and removes
 * any tutorial tap hand. Tutorial helpers pulse markers, place tap hands, set which markers can be
 * pressed and set rush flags. A coroutine shows a temporary unlocks-at-level badge.
 * CurrentExplorerKitty is read by each MapLocation's Update to decide pulsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MapManager : MonoBehaviour
{
    private static MapManager instance;
    /// <summary>
    /// Until Awake assigns it, the getter fetches the instance from the MapPanel through
    /// PanelManager.
    /// </summary>
    public static MapManager Instance
    {
        get 
        { 
            if (instance == null) 
            {
                instance = Singleton<PanelManager>.Instance.GetPanel<MapPanel>().MapManager;
            }
            return instance; 
        }
        set { instance = value; }
    }

    [SerializeField] 
    private MapViewTouch mapTouch = null;
    public MapViewTouch MapTouch => mapTouch;

    [SerializeField] 
    private List<MapLocation> mapLocations = null;

    [SerializeField]
    private MapZoomedView zoomedLocation = null;
    public MapZoomedView ZoomedLocation => zoomedLocation;

    [SerializeField] private GameObject lockLevel = null;
    public GameObject LockLevel => lockLevel;
    [SerializeField] private TextMeshProUGUI lockLevelText = null;

    /// <summary>
    /// Holds the running badge coroutine so that ShowLevel and HideLevel can stop it.
    /// </summary>
    [HideInInspector] 
    public Coroutine lockLevelRoutine = null;

    public bool LockWatchAd { get; set; }
    
    /// <summary>
    /// Set by ShowFTUTapAtLocation and cleaned up through PawManager in ZoomToLocation.
    /// </summary>
    private TutorialHand tutorialHand;

    public delegate void ReturnToHouseDelegate();

    public ReturnToHouseDelegate returnToHouseDelegate;

    private CustomKittyAttributes currentExplorerKitty;
    public CustomKittyAttributes CurrentExplorerKitty {
        get {
            return currentExplorerKitty;
        }
        set {
            if(value != currentExplorerKitty) {
                currentExplorerKitty = value;
            }
        }
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Icons are cleared before any marker is configured. Null entries in the list are skipped.
    /// </summary>
    public void OnEnable() 
    {
        ClearAllLeftoverKittyIcons();
        foreach(MapLocation location in mapLocations) {

            if(location != null) {
                location.ConfigureLocation();
            }
        }
    }

    /// <summary>
    /// Recomputes only the unlock state. Kitty icons and light rays are left as they are.
    /// </summary>
    public void UpdateMapLocations() {

        foreach(MapLocation location in mapLocations) {

            if(location != null) {
                location.UnlockDetails();
            }
        }
    }

    private void ClearAllLeftoverKittyIcons() {
        foreach(MapLocation location in mapLocations) {
            if(location != null) {
                zoomedLocation.ClearIconForLocation(location);
            }
        }
    }

    /// <summary>
    /// Matches on Id rather than on the reference and returns the first match. A null item returns
    /// null. Each non-null marker must have a LocationItem, because its Id is read.
    /// </summary>
    public MapLocation GetMapLocationFromLocationItem(LocationItem item) {

        if(item == null) {
            return null;
        }

        foreach(MapLocation me in mapLocations) {
            if(me == null) {
                continue;
            }
            if (me.LocationItem.Id == item.Id) {
                return me;
            }
        }
        return null;
    }

    /// <summary>
    /// The zoomed view is configured before it is activated. Map gestures are locked while it is
    /// open.
    /// </summary>
    public void ZoomToLocation(MapLocation item, bool pulseRush = false, bool islandLocation = false) 
    {
        if(item == null) {
            return;
        }
        zoomedLocation.ConfigureLocation(item, pulseRush, islandLocation);
        zoomedLocation.gameObject.SetActive(true);
        mapTouch.LockGestures = true;

        if(tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    public void PulseLocation(LocationItem location, bool pulse = true)
    {
        if(location == null) {
            return;
        }

        MapLocation temp = GetMapLocationFromLocationItem(location);
        if(temp != null) {
            temp.LocationButton.Pulsing = pulse;
        }
    }

    /// <summary>
    /// The index-based helpers check neither the bounds nor null entries, so the index must point
    /// at an assigned marker.
    /// </summary>
    public void PulseLocation (int index, bool pulse = true)
    {
        mapLocations[index].LocationButton.Pulsing = pulse;
    }

    public void ShowFTUTapAtLocation(int index) {

        // Stores the hand so that the next ZoomToLocation can clean it up.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapLocations[index].LocationButton.transform as RectTransform, 0.3f);
        tutorialHand.LoopDelay = 1.5f;
    }

    public void ShowFTUTapAtLocation(LocationItem location) {

        if(location == null) {
            return;
        }

        MapLocation temp = GetMapLocationFromLocationItem(location);
        if(temp != null) {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(temp.LocationButton.transform as RectTransform, 0.3f);
            tutorialHand.LoopDelay = 1.5f;
        }
        
    }

    /// <summary>
    /// Every location is locked first, then this one is re-enabled. Reversing the order would leave
    /// it locked. The rush flag is passed on as pulseRush when the marker is tapped.
    /// </summary>
    public void ForceRushAtLocation (int index, bool force = true)
    {
        LockLocations();
        mapLocations[index].LocationButton.Interactable = true;
        mapLocations[index].ZoneImage.GetComponent<KittyButton>().Interactable = true;
        mapLocations[index].ForceRush(force);
    }
    
    /// <summary>
    /// Unlike ForceRushAtLocation, this leaves the interactable state of every marker unchanged.
    /// </summary>
    public void SoftRushAtLocation(LocationItem location)
    {
        if(location == null) {
            return;
        }

        MapLocation temp = GetMapLocationFromLocationItem(location);
        if(temp != null) {
            temp.SoftRush(true);
        }
    }

    /// <summary>
    /// Passing false makes every marker pressable again. Each ZoneImage needs a KittyButton
    /// component.
    /// </summary>
    public void LockLocations(bool lockLocations = true)
    {
        foreach (var location in mapLocations)
        {
            if(location == null) {
                continue;
            }
            location.LocationButton.Interactable = !lockLocations;
            location.ZoneImage.GetComponent<KittyButton>().Interactable = !lockLocations;
        }
    }
    
    public void UnlockLocation (int index)
    {
        mapLocations[index].LocationButton.Interactable = true;
        mapLocations[index].ZoneImage.GetComponent<KittyButton>().Interactable = true;
    }

    /// <summary>
    /// A badge that is already showing is stopped and hidden first, so a repeat tap restarts the
    /// timer. MapLocation.IconTapped passes 2.5 seconds.
    /// </summary>
    public void ShowLevel(float seconds, Vector3 position, int? level)
    {
        if(lockLevelRoutine != null) {
            StopCoroutine(lockLevelRoutine);
            lockLevelRoutine = null;

            lockLevel.SetActive(false);
        }
        lockLevelRoutine = StartCoroutine(ShowLockLevel(seconds, position, level));
        
    }

    public void HideLevel() {

        if(lockLevelRoutine != null) {
            StopCoroutine(lockLevelRoutine);
            lockLevelRoutine = null;
        }

        lockLevel.SetActive(false);
    }

    /// <summary>
    /// Uses real time, so the badge hides after the given number of seconds even when
    /// Time.timeScale is 0.
    /// </summary>
    private IEnumerator ShowLockLevel (float seconds, Vector3 position, int? level)
    {
        lockLevel.transform.position = position;
        lockLevelText.text = Utils.IconAndText.UnlocksAtLevel(level);
        lockLevel.SetActive(true);
        yield return new WaitForSecondsRealtime (seconds);

        Instance.LockLevel.SetActive(false);
    }
}
