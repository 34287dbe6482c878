/*
 * Drives one room of the house: it wires up the sibling furniture, kitty and unlock components in
 * Awake, then reports the room's renovation state, capacity and random positions to the rest of
 * the game. Awake builds the nav-mesh area mask and may spawn a renovation badge. Start then loads
 * the room's saved count of extra cats and hands it to RoomKitties. CheckRenovatedStatus picks one
 * of four states and sets the overlay, badge, debris, keepsake and hero cat to match. Each frame,
 * Update shows the info panel only when camera, rewards, selection and story state allow it, and
 * rescales the room count popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TorvaRa;
using UnityEngine;
using UnityEngine.AI;
using static RenovateInfo;

[RequireComponent(typeof(RoomFurniture))]
[RequireComponent(typeof(RoomKitties))]
[RequireComponent(typeof(RoomUnlock))]
public class RoomManager : MonoBehaviour
{
    /// <summary>
    /// RANDOM_POS_SHRINKAGE insets random positions by half its value on each side; MIN_SCALE and
    /// MAX_SCALE are the two sizes of the room count popup.
    /// </summary>
    const float RANDOM_POS_SHRINKAGE = 4.0f;
    const float MIN_SCALE = 0.012f;
    const float MAX_SCALE = 0.015f;

    [SerializeField, Header("Room Details")] private string roomNumber;
    [SerializeField] private string roomName;
    [SerializeField] private Vector2 roomSize;
    private int navMeshMask;
    [SerializeField] private CameraNode roomCameraNode;
    [SerializeField] private CameraNode roomFurniturePlacementNode;
    private RoomFurniture roomFurniture;
    [Header("Kitties")]
    private RoomKitties roomKitties;
    [Header("Unlocks")]
    private RoomUnlock roomUnlock;
    [SerializeField] private RoomSelectionOverlay roomSelectionOverlay;
    [SerializeField] private GameObject renovateInfoPrefab;
    [SerializeField] private KeepsakeItem keepsake;
    private Suitcase keepsakeSuitcase;
    private RenovateInfo renovateInfo;
    [SerializeField] private RoomCountPopup roomCountPopupPrefab;
    private RoomCountPopup roomCountGO;
    [SerializeField] private RevealPopup revealPopupPrefab;
    [SerializeField] private GameObject grid;
    [SerializeField] public RoomInfoPanel RoomInfoPanel;
    private RevealPopup revealPopup;
    public List<CatLevelUnlock> catLevelUnlock;
    [SerializeField] private Transform groundMesh;
    [SerializeField] private Collider[] dragRangeColliders;
    [SerializeField] private Transform keepsakeAnchor;
    /// <summary>
    /// Prefix of the saved preference key; Start appends RoomNumber, so a room numbered R01 reads
    /// RoomManager_AdditionalNumberOfCats_R01, defaulting to 0.
    /// </summary>
    private const string additionalNumberOfCatsKey = "RoomManager_AdditionalNumberOfCats_";
    private ObservablePrefInt additionalNumberOfCats;

    public string RoomNumber => roomNumber;
    public string Name => Translation.Get("Rooms/{0}/Name", RoomNumber);
    public Vector2 RoomSize => roomSize;
    public int NavMeshMask => navMeshMask;
    public CameraNode RoomCameraNode => roomCameraNode;
    public CameraNode RoomFurniturePlacementNode => roomFurniturePlacementNode;
    public RoomFurniture RoomFurniture => roomFurniture;
    public RoomKitties RoomKitties => roomKitties;
    public RoomUnlock RoomUnlock => roomUnlock;
    public RoomSelectionOverlay RoomSelectionOverlay => roomSelectionOverlay;
    public KeepsakeItem Keepsake => keepsake;
    public Suitcase KeepsakeSuitcase => keepsakeSuitcase;
    public RenovateInfo RenovateInfo => renovateInfo;
    public GameObject Grid => grid;
    public RevealPopup RevealPopup => revealPopup;
    public bool IsOutsideRoom => RoomNumber.StartsWith("FY");
    public bool IsInsideRoom => RoomNumber.Contains("R");
    public bool IsRenovated => HouseController.Instance.RoomsRenovated.Contains(this);
    /// <summary>
    /// Full once present, exploring and placed visiting cats reach the base capacity plus the
    /// allowed extra; for example, 6 counted against 5 + 1 is full.
    /// </summary>
    public bool IsFullRoom => GetTotalKittiesFromRoom() >= roomKitties.TotalNumberOfCats + roomKitties.AdditionalNumberOfCats;
    /// <summary>
    /// True only for a renovated room that is not yet full.
    /// </summary>
    public bool HasAvailableRoom => HouseController.Instance.RoomsRenovated.Contains(this) ? !IsFullRoom : false;
    public Transform KeepsakeAnchor => keepsakeAnchor;
    public ObservablePrefInt AdditionalNumberOfCats
    {
        get => additionalNumberOfCats;
        set => additionalNumberOfCats = value;
    }

    private void Awake()
    {
        // The nav-mesh area named after the room number becomes a single-bit mask, so area 3 gives
        // 8.
        navMeshMask = 1 << NavMesh.GetAreaFromName(RoomNumber);
        roomFurniture = GetComponent<RoomFurniture>();
        roomKitties = GetComponent<RoomKitties>();
        roomUnlock = GetComponent<RoomUnlock>();

        // Each sibling component receives this manager here; RoomKitties.SetAdditionalCats relies
        // on it.
        roomFurniture.SetUpRoom(this);
        roomKitties.SetRoom(this);
        roomUnlock.SetRoom(this);

        ShowGrid(false);

        if (roomSelectionOverlay != null)
            roomSelectionOverlay.Room = this;

        // The renovation badge is skipped while a FriendHouseController instance exists; otherwise
        // it is placed at the room corner, transform.position minus half RoomSize, just above the
        // selection overlay.
        if(renovateInfoPrefab != null && FriendHouseController.Instance == null)
        {
            var go = Instantiate(renovateInfoPrefab,
                new Vector3(transform.position.x - RoomSize.x / 2, PopupHeight(), transform.position.z - RoomSize.y / 2),
                renovateInfoPrefab.transform.rotation, transform);

            if (go != null)
                renovateInfo = go.GetComponent<RenovateInfo>();
        }
    }

    private void Start()
    {
        // Created in Start rather than Awake, so AdditionalNumberOfCats, and
        // RoomKitties.SetAdditionalCats through it, see null before this runs.
        additionalNumberOfCats = new ObservablePrefInt(String.Format("{0}{1}", additionalNumberOfCatsKey, RoomNumber), 0);
        roomKitties.AdditionalNumberOfCats = additionalNumberOfCats;
    }

    /// <summary>
    /// The popup shrinks when it is far from the screen centre: on a 1920x1080 screen, a popup more
    /// than 270 pixels from the middle uses MIN_SCALE, otherwise MAX_SCALE, which is also the value
    /// before the popup exists.
    /// </summary>
    private Vector3 GetRoomPopupScale()
    {
        if(roomCountGO == null)
            return Vector3.one * MAX_SCALE;
        
        var screenPos = Camera.main.WorldToScreenPoint(roomCountGO.transform.position);
        var screenPosDelta = screenPos - new Vector3(Screen.width, Screen.height, 0f) * 0.5f;

        var scale = Vector3.one * (screenPosDelta.magnitude > Screen.height * 0.25f ? MIN_SCALE : MAX_SCALE);
        return scale;
    }

    /// <summary>
    /// All conditions must hold: pan camera, renovated room, no pending passive rewards, no room
    /// selection in progress, and free play or a finished first-time flow.
    /// </summary>
    private bool CanShowInfoPanel()
    {
        return MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan &&
            IsRenovated && PassiveRewardsManager.Instance.PassiveRewardsCollection.Count == 0 &&
            !RoomSelectionManager.Instance.IsSelectingRoom && StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU();
    }

    /// <summary>
    /// Runs only once both the camera singleton and the info panel exist; a 0.5-second scale tween
    /// toward the current target scale is issued every frame.
    /// </summary>
    void Update()
    {
        if(MasterCamera.Instance == null || RoomInfoPanel == null)
            return;
        RoomInfoPanel.gameObject.SetActive(CanShowInfoPanel());

        if (roomCountGO != null)
            roomCountGO.transform.DOScale(GetRoomPopupScale(), 0.5f);
    }

    /// <summary>
    /// Counts three groups tied to this room number: controllers listed in RoomKitties, cats
    /// exploring from it, and visiting-quest cats marked placed here. Null visiting entries are
    /// skipped; for example, 3 present, 1 exploring and 2 placed visitors give 6.
    /// </summary>
    public int GetTotalKittiesFromRoom()
    {
        var kitties = ExplorationManager.Instance.GetExploringCatsFromRoom(RoomNumber);
        var totalVisitingKitties = 0;
        foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.KittiesOnVisitingQuests)
        {
            if (kitty == null) continue;
            if (kitty.placed && kitty.roomNumber == RoomNumber)
            {
                totalVisitingKitties++;
            }
        }

        int totalKitties = RoomKitties.KittiesInRoom.Count + kitties.Count + totalVisitingKitties;
        return totalKitties;
    }

    /// <summary>
    /// Only the first requirement is checked, and an empty list never unlocks; with numberOfCats 3
    /// and levelRequired 5, three cats at level 5 or higher are needed.
    /// </summary>
    public bool CanUnlockRoomWithCatLevels()
    {
        if (this.catLevelUnlock.Count == 0)
            return false;
        CatLevelUnlock catLevelUnlock = this.catLevelUnlock[0];
        return CatLevelManager.Instance.CatsAtOrAboveLevel(catLevelUnlock.levelRequired).Count >= catLevelUnlock.numberOfCats;
    }

    /// <summary>
    /// Creates the popup once at the room corner and reuses it; it is reconfigured on every call,
    /// even when hiding.
    /// </summary>
    public void ShowRoomCountPopup(bool show = true)
    {
        if(roomCountPopupPrefab == null)
            return;

        if(roomCountGO == null)
        {
            roomCountGO = Instantiate(roomCountPopupPrefab,
                new Vector3(transform.position.x - roomSize.x / 2, RoomCountPopupHeight(), transform.position.z - roomSize.y / 2),
                roomCountPopupPrefab.transform.rotation, transform);
        }

        roomCountGO.Configure(this);
        roomCountGO.gameObject.SetActive(show);
    }

    /// <summary>
    /// Opens the extra-cats panel for this room if the panel manager has one.
    /// </summary>
    public void AllowAdditionalCats()
    {
        var panel = PanelManager.Instance.GetPanel<AdditionalCatsPanel>();
        if(panel != null)
            panel.ShowForRoom(this);
    }

    public float GroundHeight(bool addZFlightOffset = true)
    {
        // When a GO shares the same z position as the room floor
        // there are rendering issues when they are flying.
        // This offset adds a small amount of height to the position
        // to stop the clipping.
        if(addZFlightOffset)
            return groundMesh.position.y + 0.01f;
        else
            return groundMesh.position.y;
    }

    /// <summary>
    /// The badge sits 0.1 above the overlay, or at 0 when there is no overlay.
    /// </summary>
    float PopupHeight()
    {
        if(roomSelectionOverlay == null)
            return 0;
        return roomSelectionOverlay.transform.position.y + .1f;
    }

    /// <summary>
    /// Outside rooms, those whose number starts with FY, lift the count popup 3 units above the
    /// overlay; inside rooms use 0.1, and no overlay gives 0.
    /// </summary>
    float RoomCountPopupHeight()
    {
        if(roomSelectionOverlay == null)
            return 0;
        if (IsOutsideRoom)
            return roomSelectionOverlay.transform.position.y + 3f;
        else
            return roomSelectionOverlay.transform.position.y + .1f;
    }

    /// <summary>
    /// Showing runs the reveal panel only after every tutorial group is done. It also returns the
    /// camera to pan over the room PlayerLevel reports as unlocked if another view is active. In
    /// both directions the room info canvas is disabled while the reveal is shown and re-enabled
    /// when it is hidden.
    /// </summary>
    public void ShowRevealPopup(bool show = true)
    {
        if(show && revealPopupPrefab != null)
        {
            if(StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                var panel = PanelManager.Instance.GetPanel<RevealPanel>();
                if(panel != null)
                    panel.ShowForRoom(RoomNumber);
            }
            
            var room = PlayerLevel.Instance.GetUnlockedRoomManager();
            if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan && room != null)
            {
                MasterCamera.Instance.ReturnToPan();
                MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
            }
        }

        if(revealPopupPrefab != null)
            revealPopupPrefab.gameObject.SetActive(show);
        if(RoomInfoPanel != null)
            RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = !show;
    }

    /// <summary>
    /// The unlocked badge image is visible only while no passive rewards wait to be collected.
    /// </summary>
    public void UpdateBadgeVisibility()
    {
        if(renovateInfo == null)
            return;
        if(renovateInfo.CurrentStatus == RenovateStatus.Unlocked)
            renovateInfo.UnlockedImage.SetActive(PassiveRewardsManager.Instance.PassiveRewardsCollection.Count == 0);
    }

    /// <summary>
    /// Overlay and debris follow the active flag, and the construction timer follows it only during
    /// renovation. The unlocked badge is shown through UpdateBadgeVisibility, or hidden when no
    /// rewards are pending.
    /// </summary>
    public void UpdateRenovationVisibilty(bool active)
    {
        if(renovateInfo == null)
            return;
        roomSelectionOverlay.gameObject.SetActive(active);

        if(active)
            roomUnlock.ShowDebris();
        else
            roomUnlock.RemoveDebris();

        if(RenovateInfo.CurrentStatus == RenovateStatus.Renovating)
            renovateInfo.ConstructionTimer.SetActive(active);

        if(active && RenovateInfo.CurrentStatus == RenovateStatus.Unlocked)
            UpdateBadgeVisibility();
        else if(!active && PassiveRewardsManager.Instance.PassiveRewardsCollection.Count == 0 && RenovateInfo.CurrentStatus == RenovateStatus.Unlocked)
            renovateInfo.UnlockedImage.SetActive(false);
    }

    /// <summary>
    /// Keeps at most one suitcase per room by destroying the previous one first. It sits at the
    /// keepsake anchor, or at the camera node when no anchor is set; the living room always uses
    /// the anchor, so that room needs one assigned.
    /// </summary>
    public Suitcase AddKeepsakeSuitcase(bool isOpen = false, KeepsakeItem keepsake = null)
    {
        if(keepsakeSuitcase != null)
        {
            Destroy(keepsakeSuitcase.gameObject);
            keepsakeSuitcase = null;
        }

        var prefab = isOpen ? KeepsakesManager.Instance.OpenSuitcasePrefab : KeepsakesManager.Instance.ClosedSuitcasePrefab;
        keepsakeSuitcase = Instantiate(prefab, transform) as Suitcase;
        keepsakeSuitcase.Configure(this, keepsake);
        keepsakeSuitcase.transform.position = (keepsakeAnchor != null ? keepsakeAnchor : roomCameraNode.cameraPosition).position;
        if (RoomNumber == HouseController.Instance.LivingRoomR01Identifier){
            keepsakeSuitcase.transform.position = keepsakeAnchor.position;
        }
        // Only an open suitcase advances the first-time keepsake quest.
        if(isOpen)
            KittyQuestManager.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.KeepsakeFound);
        return keepsakeSuitcase;
    }

    /// <summary>
    /// Each of three rooms grants its hero cat once renovated, only when that cat's attributes are
    /// not already in the adopted collection, so repeated status checks skip cats already adopted.
    /// </summary>
    private void AddHeroCat(string roomNumber)
    {
        if (string.IsNullOrEmpty(roomNumber)) return;

        if (roomNumber == HouseController.Instance.MasterBedroomR02Identifier)
        {
            if (!PlayerKitties.Instance.AdoptedCollection.Contains(KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.BootsIdentifier).Attributes))
                PlayerKitties.Instance.AddBoots(true);
        }
        else if (roomNumber == HouseController.Instance.TerracedGardenFY02Identifier)
        {
            if (!PlayerKitties.Instance.AdoptedCollection.Contains(KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.CustardIdentifier).Attributes))
                PlayerKitties.Instance.AddCustard(true);
        }
        else if (roomNumber == HouseController.Instance.BallroomR04Identifier)
        {
            if (!PlayerKitties.Instance.AdoptedCollection.Contains(KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.TacoIdentifier).Attributes))
                PlayerKitties.Instance.AddTaco(true);
        }
    }

    /// <summary>
    /// A closed suitcase is placed only while the room's keepsake ID is missing from the inventory;
    /// rooms without a keepsake do nothing.
    /// </summary>
    void CheckKeepsakeStatus()
    {
        if(keepsake == null)
            return;
        //Check to see whether we have collected the associated keepsake
        if (KeepsakeInventory.Instance.GetItems().Contains(keepsake.ID)){
            return;
        }
        else{
            AddKeepsakeSuitcase(false, keepsake);
        }
    }

    /// <summary>
    /// States are tested in priority order: renovated, locked, renovation started (a start time
    /// other than DateTime.MinValue), else available. Every branch configures renovateInfo, which
    /// Awake leaves null when no badge prefab is set or a FriendHouseController instance exists.
    /// </summary>
    public void CheckRenovatedStatus()
    {
        if(IsRenovated)
        {
            roomSelectionOverlay.Hide();
            renovateInfo.Configure(this, RenovateStatus.Ready);
            roomUnlock.RemoveDebris();
            CheckKeepsakeStatus();
            AddHeroCat(RoomNumber);

        } else if (HouseController.Instance.IsRoomLocked(RoomNumber))
        {
            roomSelectionOverlay.Hide();
            
            // Locked outside rooms keep the overlay hidden; only inside rooms show the locked
            // overlay.
            if(!IsOutsideRoom)
                roomSelectionOverlay.ShowLocked();
            renovateInfo.Configure(this, RenovateStatus.Locked);
        } else if (HouseController.Instance.GetRenovationStartTime(RoomNumber) != DateTime.MinValue)
        {
            roomSelectionOverlay.Hide();
            renovateInfo.Configure(this, RenovateStatus.Renovating);
        }
        else
        {
            roomSelectionOverlay.ShowValid();
            renovateInfo.Configure(this, RenovateStatus.Unlocked);
        }
    }

    /// <summary>
    /// Taps are ignored while the room selector panel is open, in a friend's house, or once the
    /// room is renovated. Locked rooms show the locked badge; unlocked ones open the renovate
    /// panel, but only from the Unlocked badge state.
    /// </summary>
    public void LockedRoomTapped()
    {
        if (PanelManager.Instance.GetPanel<RoomSelectorPanel>().gameObject.activeInHierarchy)
            return;
        
        if(FriendHouseController.Instance != null)
            return;
        if(HouseController.Instance.IsRoomRenovated(RoomNumber))
            return;
        
        if (HouseController.Instance.IsRoomLocked(RoomNumber))
        {
            if(renovateInfo != null)
                renovateInfo.ShowLocked();
        }
        else
        {
            if(renovateInfo == null)
                return;
            if(renovateInfo.CurrentStatus == RenovateStatus.Unlocked)
            {
                var panel = PanelManager.Instance.GetPanel<RenovatePanel>();
                if(panel != null)
                    panel.Configure(this);
                PanelManager.Instance.ShowPanel(typeof(RenovatePanel));
            }
        }
    }

    /// <summary>
    /// Each prop with a sleeping trigger sends one kitty, chosen at random from the room, to sleep
    /// on it, so the same kitty can be picked for several props.
    /// </summary>
    public void SetSleepingKitties()
    {
        if (roomFurniture == null || roomFurniture.LoadedItems == null)
            return;

        foreach (FurnitureItem item in roomFurniture.LoadedItems)
        {
            if (item == null)
                return;
            if (roomKitties == null || roomKitties.KittiesInRoom == null)
                return;
            if (!string.IsNullOrEmpty(item.SleepingTrigger) && roomKitties.KittiesInRoom.Count > 0)
            {
                var rand = UnityEngine.Random.Range(0, roomKitties.KittiesInRoom.Count);
                var cat = roomKitties.KittiesInRoom[rand];
                if (cat != null)
                    cat.SleepOnProp(item);
            }
        }
    }

    /// <summary>
    /// Picks among props whose IsAvailable is true, optionally excluding one item ID; with none
    /// left it returns null, and the index from Random.Range(0, 0) goes unused.
    /// </summary>
    public FurnitureItem GetRandomUnusedProp(string ignoreItemId = null)
    {
        if (roomFurniture.LoadedItems == null || roomFurniture.LoadedItems.Count == 0)
            return null;

        List<FurnitureItem> items;
        if (ignoreItemId != null) 
            items = roomFurniture.LoadedItems.Where(item => item.IsAvailable && item.Data.ItemId != ignoreItemId).ToList();
        else 
            items = roomFurniture.LoadedItems.Where(item => item.IsAvailable).ToList();
        var rand = UnityEngine.Random.Range(0, items.Count);
        return items.Count > 0 ? items[rand] : null;
    }

    /// <summary>
    /// The transform marks the room's maximum x and z corner, so positions are subtracted from it.
    /// With RoomSize 10 by 8, x falls 2 to 8 units and z 2 to 6 units below the transform, a 2-unit
    /// margin on every side.
    /// </summary>
    public Vector3 GetRandomLocation()
    {
        var roomBounds = new Vector3(RoomSize.x - RANDOM_POS_SHRINKAGE, 1, RoomSize.y - RANDOM_POS_SHRINKAGE);
        var matrix = new Vector3(UnityEngine.Random.Range(0, roomBounds.x), 0, UnityEngine.Random.Range(0, roomBounds.z));
        var offset = new Vector3(RANDOM_POS_SHRINKAGE, 0, RANDOM_POS_SHRINKAGE) * .5f;
        return transform.position - offset - matrix;
    }

    /// <summary>
    /// The centre is half a room back from the transform, with height 3; subtracting wall width
    /// trims 0.6 in total, 0.3 per side, so 10 by 8 becomes 9.4 by 7.4.
    /// </summary>
    public Bounds GetBounds(bool subtractWallWidth = false)
    {
        if(!subtractWallWidth)
            return new Bounds(transform.position - new Vector3(RoomSize.x / 2f, 0, RoomSize.y / 2f), new Vector3(RoomSize.x, 3, RoomSize.y));
        else
            return new Bounds(transform.position - new Vector3(RoomSize.x / 2f, 0, RoomSize.y / 2f), new Vector3(RoomSize.x - (0.6f), 3, RoomSize.y - (0.6f)));
    }

    public List<FurnitureItem> GetLoadedFurniture()
    {
        return roomFurniture.LoadedItems;
    }

    /// <summary>
    /// Null or empty IDs return null; null furniture entries are skipped during the match.
    /// </summary>
    public FurnitureItem GetFurnitureWithId(string furnitureId)
    {
        if (string.IsNullOrEmpty(furnitureId)) return null;
        return GetLoadedFurniture()?.FirstOrDefault(item => item != null && item.Data.ItemId.Equals(furnitureId));
    }

    public void ShowGrid(bool show)
    {
        if(grid != null)
            grid.SetActive(show);
    }

    /// <summary>
    /// Acts only when a reveal popup is assigned: it forwards the click and re-enables the info
    /// canvas that ShowRevealPopup disabled.
    /// </summary>
    public void Entered()
    {
        if(revealPopupPrefab != null)
        {
            revealPopupPrefab.OnClicked();
            if(RoomInfoPanel != null)
                RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = true;
        }
    }

    // Gets the closest point in the set of allowed drag positions.
    public Vector3 GetClosestDragPos(Vector3 position) {
        // Make sure that some drag range colliders are set.
        if (dragRangeColliders == null || dragRangeColliders.Length == 0) {
            // Falls back to the grid's collider and stores it, so later calls reuse it.
            dragRangeColliders = new Collider[] { grid.GetComponent<Collider>(),};
        }

        // Squared distances avoid square roots; the strict comparison keeps the earlier collider
        // on ties.
        Vector3 closestPoint = dragRangeColliders[0].ClosestPoint(position);
        float minSqrMagnitude = (position - closestPoint).sqrMagnitude;

        for (int i = 1; i < dragRangeColliders.Length; i++) {
            Vector3 candidatePoint = dragRangeColliders[i].ClosestPoint(position);
            float candidateSqrMagnitude = (position - candidatePoint).sqrMagnitude;

            if (candidateSqrMagnitude < minSqrMagnitude) {
                minSqrMagnitude = candidateSqrMagnitude;
                closestPoint = candidatePoint;
            }
        }

        return closestPoint;
    }

    /// <summary>
    /// Returns false without an ID or a RoomKitties component; otherwise delegates to its cat ID
    /// lookup.
    /// </summary>
    public bool IsCatInRoom(string catID)
    {
        if (string.IsNullOrEmpty(catID)) return false;
        if (roomKitties != null)
            return roomKitties.ContainsCat(catID);
        return false;
    }

    private void OnDrawGizmos()
    {
        // Draw room entry point
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere((keepsakeAnchor != null ? keepsakeAnchor : roomCameraNode.cameraPosition).position, 0.35f);
        Gizmos.color = Color.white;
    }

    /// <summary>
    /// Outlines the area GetRandomLocation samples; its centre matches the sampled range, 5 units
    /// from the transform for a room 10 units wide.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // Selection Gizmos should ONLY be debug and not core game data
        Gizmos.color = Color.cyan;

        var roomBounds = new Vector3(RoomSize.x - RANDOM_POS_SHRINKAGE, 1, RoomSize.y - RANDOM_POS_SHRINKAGE);
        var offset = new Vector3(RANDOM_POS_SHRINKAGE, 0, RANDOM_POS_SHRINKAGE) * .5f;
        Gizmos.DrawWireCube(transform.position - (roomBounds * .5f) - offset, roomBounds);

        Gizmos.color = Color.white;
    }

    /// <summary>
    /// One cat-level requirement: numberOfCats cats at levelRequired or higher;
    /// CanUnlockRoomWithCatLevels reads only the first entry of the list.
    /// </summary>
    [System.Serializable]
    public struct CatLevelUnlock
    {
        public int numberOfCats;
        public int levelRequired;
    }
}
