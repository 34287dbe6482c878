/*
 * Draws one map marker for a single location item and turns taps on it into map actions.
 * MapManager calls ConfigureLocation when the map is enabled. That call loads the kitties
 * exploring the location and records the location in LocationInventory once the player's level
 * reaches its unlock level. It then works out the unlock state that sets the button sprite, the
 * pulsing and, every LateUpdate, the icon and zone colours. Update pulses the button while
 * MapManager holds an explorer kitty, and spins the light rays. The rush flags set by ForceRush or
 * SoftRush are passed to MapManager.ZoomToLocation when the marker is tapped.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class MapLocation : MonoBehaviour
{
    [SerializeField]
    private LocationItem locationItem = null;

    [SerializeField]
    private KittyButton locationButton = null;

    [SerializeField]
    private TextMeshProUGUI locationName = null;

    [SerializeField] 
    private MapZoomedAnchors mapZoomedAnchors = null;

    [SerializeField]
    private MapKittyIcon kittyIcon = null;

    [SerializeField] private Image locationbuttonSprite = null;

    [SerializeField] private Sprite mapIcon = null;

    [SerializeField] private Image lightRays = null;

    public LocationItem LocationItem => locationItem;
    public KittyButton LocationButton => locationButton;
    public MapZoomedAnchors MapZoomedAnchors => mapZoomedAnchors;

    public MapKittyIcon KittyIcon => kittyIcon;
    public Sprite MapIcon => mapIcon;

    /// <summary>
    /// Stays null until SetLocationKitties runs. Update reads its Count whenever an explorer kitty
    /// is selected and the location is unlocked, so ConfigureLocation must have run before then.
    /// </summary>
    private List<CustomKittyAttributes> kittiesAtLocation;
    public List<CustomKittyAttributes> KittiesAtLocation => kittiesAtLocation;

    /// <summary>
    /// Written only by UnlockDetails. It drives the button sprite and the locked colours that
    /// LateUpdate applies.
    /// </summary>
    private bool isUnlocked;

    #region Properties
    /// <summary>
    /// Checks the player's level directly and ignores the inventory. It is false when there is no
    /// item or no unlock level. For example, unlock level 5 is true at player level 5 and false at
    /// level 4.
    /// </summary>
    private bool LocationUnlocked {
        get {
            if (locationItem == null) {
                return false;
            }

            int? unlocked = LocationManager.Instance.GetUnlockedLevel(locationItem);
            if (!unlocked.HasValue) {
                return false;
            }
            
            return unlocked.Value <= PlayerLevel.Instance.Level;
        }
    }

    #endregion

    [SerializeField] 
    private Image icon = null;
    
    public void SetLocationKitties()
    {
        kittiesAtLocation = ExplorationManager.Instance.GetExploringCatsForLocation(locationItem);
        kittyIcon.SetIcon(kittiesAtLocation);
    }

    /// <summary>
    /// AddItem must run before UnlockDetails, because UnlockDetails decides unlocking from the
    /// inventory. The light rays are hidden first and TryHighlightingIcon may turn them back on.
    /// </summary>
    public void ConfigureLocation()
    {
        SetLocationKitties();
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }

        locationName.text = locationItem.NameText;
        int? unlocked = LocationManager.Instance.GetUnlockedLevel(locationItem);
        if (unlocked.HasValue && PlayerLevel.Instance.Level.Value >= unlocked.Value)
        {
            LocationInventory.Instance.AddItem(locationItem.Id);
        }
        UnlockDetails();
        TryHighlightingIcon();
    }

    /// <summary>
    /// A normal location counts as unlocked when its Id is in LocationInventory. For an
    /// IslandLocationItem, LocationManager's lock state replaces that result. This method only ever
    /// sets Pulsing to true.
    /// </summary>
    public void UnlockDetails() {
        isUnlocked = LocationInventory.Instance.GetItems().Contains(locationItem.Id);
        if (locationItem as IslandLocationItem != null) {
            isUnlocked = !LocationManager.Instance.IsLocationLocked(locationItem);
        }

        locationbuttonSprite.enabled = isUnlocked;

        if(!HouseController.Instance.GetLocationVisited(locationItem.Id) && isUnlocked) {
            locationButton.Pulsing = true;
        }
    }

    /// <summary>
    /// Shows the rays only for a location that has not been introduced and has an unlock level at
    /// or below the player's level. A missing unlock level returns early through the else branch.
    /// </summary>
    private void TryHighlightingIcon()
    {
        if (locationItem == null)
        {
            return;
        }

        if (LocationManager.Instance.IntroducedLocations.Contains(locationItem.Id))
        {
            return;
        }

        if(LocationManager.Instance.GetUnlockedLevel(locationItem) is {} locationLevel)
        {
            if(locationLevel > PlayerLevel.Instance.Level)
            {
                return;
            }
        }
        else
        {
            return;
        }
        
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// When no explorer kitty is selected, Pulsing is set to false on every frame.
    /// </summary>
    void Update() 
    {
        if(MapManager.Instance.CurrentExplorerKitty != null)
        {
            // Pulses only while the location has room. With a limit of 3, for example, it pulses
            // at 2 kitties and stops adding pulse at 3.
            if(LocationUnlocked && kittiesAtLocation.Count < PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation && LocationButton != null) {
                locationButton.Pulsing = true;
            }
        }
        else if(locationButton != null)
        {
            locationButton.Pulsing = false;
        }
        
        if (lightRays != null && lightRays.gameObject.activeSelf)
        {
            // Turns the rays at 50 degrees per second about z. It uses unscaled time, so a
            // Time.timeScale of 0 does not stop the spin.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// Reapplied on every frame. When locked, the icon's alpha drops to 0.5 and the zone is tinted
    /// (0.443, 0.427, 0.647) while keeping its own alpha.
    /// </summary>
    void LateUpdate()
    {
        if (icon != null)
        {
            Color iconColor = icon.color;
            iconColor.a = isUnlocked ? 1f : 0.5f;
            icon.color = iconColor;
        }

        if (zoneImage != null) {
            Color color = zoneImage.color;
            color.r = isUnlocked ? 1f : 0.443f;
            color.g = isUnlocked ? 1f : 0.427f;
            color.b = isUnlocked ? 1f : 0.647f;
            zoneImage.color = color;
        }
    }

    [SerializeField] private Image zoneImage = null;

    public Image ZoneImage => zoneImage;

    /// <summary>
    /// Until every tutorial group is complete, tapping a location whose unlock level is above the
    /// player's level shows the unlock level for 2.5 seconds and does not zoom. Once the tutorials
    /// are done, the tap always zooms.
    /// </summary>
    public void IconTapped() 
    {
        if(lightRays != null) {
            lightRays.gameObject.SetActive(false);
        }
        if(!StoryMomentManager.Instance.AllTutorialGroupsCompleted()) {

            int? unlocked = LocationManager.Instance.GetUnlockedLevel(locationItem);
            if (unlocked.HasValue)
            {
                if (unlocked.HasValue && unlocked.Value > PlayerLevel.Instance.Level)
                {
                    MapManager.Instance.ShowLevel(2.5f, locationButton.transform.position, unlocked);

                    return;
                }
            }
        }
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(locationItem), forceRush || softRush);
    }

    /// <summary>
    /// Locked islands ignore the tap.
    /// </summary>
    public void IslandTapped() 
    {
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }
        if(LocationManager.Instance.IsLocationLocked(locationItem)) {
            return;
        }

        // The || short-circuits, so FoundChests is only indexed when FoundIndex is below the count
        // of DefaultChestFoundStates.
        if (Singleton<KittyChestsManager>.Instance.FoundIndex >= Singleton<KittyChestsManager>.Instance.DefaultChestFoundStates.Count || 
            Singleton<KittyChestsManager>.Instance.FoundChests[Singleton<KittyChestsManager>.Instance.FoundIndex].foundState == KittyChestsManager.ChestFoundStates.Locked) 
        {
                DialogueComponent dialogueComponent = new DialogueComponent()
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = Translation.Get("Panels/MapPanel/MapLocation/RefreshOrBuyChests/Text")
            };
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent);

            return;
            
        }
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(locationItem), forceRush || softRush, true);
    }

    /// <summary>
    /// Set true through MapManager.ForceRushAtLocation. It stays set until the method is called
    /// again with false.
    /// </summary>
    private bool forceRush;
    public void ForceRush(bool pulse = true)
    {
        forceRush = pulse;
    }

    private bool softRush;
    public void SoftRush(bool pulse = true)
    {
        softRush = pulse;
    }
}
