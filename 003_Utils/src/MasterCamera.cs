/*
 * Drives a singleton camera rig that moves between pan, room, kitty and placement camera nodes,
 * and turns TouchKit gestures into camera moves. Awake enters pan view and then builds the pan,
 * pinch, rotation and tap recognizers. Their handlers share the same gates: the pause flag, a
 * short repeat lock after a gesture ends, a zero time scale and a pointer over UI. Taps are routed
 * by the current node type to raycasting handlers that call EnterPanCam, EnterRoomCam or
 * EnterKittyCam, and each of these sets HouseController's current room and then calls SetCamNode.
 * SetCamNode stores the node, raises onCameraNodeTypeChanged, and snaps or tweens the cameras and
 * the wall-hiding helper; the moving flag stays set until the move finishes. While idle in pan
 * view, Update raycasts from the screen centre to show only the furniture and cats of the room
 * under it.
 */
using TorvaRa;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;

public class MasterCamera : MonoBehaviour
{
    #region Events
    /// <summary>
    /// Listeners receive the type of the node that SetCamNode has just made current.
    /// </summary>
    public delegate void CameraNodeTypeChangeDelegate( CameraNode.CameraNodeTypes type );

    /// <summary>
    /// Raised by SetCamNode right after cameraNode is replaced, and only when at least one listener
    /// is attached.
    /// </summary>
    public static event CameraNodeTypeChangeDelegate onCameraNodeTypeChanged;
    #endregion

    #region Singleton
    /// <summary>
    /// Assigned in Awake to whichever instance woke last; nothing in this class clears it.
    /// </summary>
    public static MasterCamera Instance { get; private set; }
    #endregion

    #region Private Properties
    /// <summary>
    /// The recognizers are created and registered in the Configure methods during Awake.
    /// LockGestures, the single Lock methods, ResetGestures and the PauseGestures setter all
    /// dereference them, so none of these may run before Awake.
    /// </summary>
    private TKPanRecognizer panRecognizer;
    private TKPinchRecognizer pinchRecognizer;
    private TKRotationRecognizer rotateRecognizer;
    private TKSwipeRecognizer swipeRecognizer;
    private TKTapRecognizer tapRecognizer;
    #endregion

    #region Inspector Properties
    [SerializeField]
    private HideWalls hideWalls;
    [SerializeField]
    private Transform camFollowObject;
    [SerializeField]
    private CameraNode defaultPanNode;

    /// <summary>
    /// Active node, assigned only in SetCamNode. Update, Tap and the gesture handlers read its
    /// type, speeds and limits, so Awake sets it through EnterPanCam before anything else runs.
    /// </summary>
    private CameraNode cameraNode;

    [SerializeField]
    private Camera mainCam;
    [SerializeField]
    private Camera worldSpaceUICam;
    [SerializeField]
    private Camera uiCam;
    [SerializeField]
    private Camera photoCam;
    /// <summary>
    /// Switched to slow follow for kitty nodes and to standard follow for every other node type.
    /// </summary>
    [SerializeField]
    private CameraFollow cameraFollow;

    [SerializeField]
    private LayerMask roomSelectionMask = 0;
    [SerializeField]
    private Transform mansionOverlay;
    #endregion

    #region Public Accessors
    public Transform CamFollowObject { get { return camFollowObject; } }
    public CameraNode CameraNode { get { return this.cameraNode; } }
    public Camera MainCam { get { return mainCam; } }
    public Camera WorldSpaceUICam { get { return worldSpaceUICam; } }
    public Camera UiCam { get { return uiCam; } }
    public Camera PhotoCam { get { return photoCam; } }

    public Transform MansionOverlay { get { return mansionOverlay; } }
    #endregion

    #region Public Properties
    /// <summary>
    /// Cleared at the start of every pan event and on gesture end. It becomes true only when a pan
    /// passes all gates while the camera is not moving. LockGestures(true) and LockPan also clear
    /// it.
    /// </summary>
    public bool PanningActive { get; private set; }
    #endregion

    #region Lock Bools
    /// <summary>
    /// True from SetCamNode's start until the instant branch finishes or MoveComplete runs. While
    /// it is true, Update skips the kitty follow and the pan room check, and pan gestures do not
    /// move the camera.
    /// </summary>
    private bool moving = false;

    /// <summary>
    /// Captured in Awake, after the first pan node is set, from the pan node's cameraPosition;
    /// ResetDefaultCamNodePosition restores it.
    /// </summary>
    private Vector3 defaultCamNodeResetPos;

    /// <summary>
    /// previousRoomPosition, previousCameraAngle and previousCameraHeight record where the camera
    /// was before a kitty view. When it comes back to a room node, SetCamNode uses them to decide
    /// whether to tween the follow object back to that spot.
    /// </summary>
    private Vector3 previousRoomPosition;
    private Vector3 previousChildRoomPosition;
    private Vector3 previousCameraAngle;
    private float previousCameraHeight;

    /// <summary>
    /// Last room whose node UpdateRoofAndDecorationsVisibility handled; it is compared with the
    /// next room node to detect a change of room.
    /// </summary>
    private RoomManager room;
    /// <summary>
    /// kittyRoom and kittyRoomNode are written in the kitty case of
    /// UpdateRoofAndDecorationsVisibility, which SetCamNode runs before its kitty branch reads
    /// them.
    /// </summary>
    private RoomManager kittyRoom;
    private CameraNode kittyRoomNode;
    /// <summary>
    /// Accumulates scaled frame time in pan view; the centre-of-screen room check runs each time it
    /// reaches 0.2 seconds.
    /// </summary>
    private float panCamRoomCheckTime = 0f;

    /// <summary>
    /// lockPlayerInRoom makes RoomTap ignore taps that would leave the room for pan view; it does
    /// not affect kitty or suitcase taps.
    /// </summary>
    private bool lockPlayerInRoom = false;
    public bool LockPlayerInRoom { get { return lockPlayerInRoom; } set { lockPlayerInRoom = value; } }

    /// <summary>
    /// When set, PanTap does not enter renovated rooms. Taps on locked rooms still call
    /// LockedRoomTapped.
    /// </summary>
    private bool lockPlayerInPan = false;
    public bool LockPlayerInPan { get { return lockPlayerInPan; } set { lockPlayerInPan = value; } }

    /// <summary>
    /// When set, KittyTap ignores taps that would leave the kitty view. Taps on another kitty in
    /// the same room still switch kitties.
    /// </summary>
    private bool lockPlayerInKitty = false;
    public bool LockPlayerInKitty
    {
        get
        {
            return lockPlayerInKitty;
        }

        set
        {
            MKLog.Log("LockPlayerInKitty  set to " + value, "green");
            lockPlayerInKitty = value;
        }
    }

    /// <summary>
    /// Stored and exposed only; no code in this class reads it.
    /// </summary>
    private bool lockKittyDrag = false;
    public bool LockKittyDrag { get { return lockKittyDrag; } set { lockKittyDrag = value; } }

    /// <summary>
    /// When set, RoomTap and KittyTap ignore hits on the kitty layer, and those taps fall through
    /// to their other branches.
    /// </summary>
    private bool lockKittyTap = false;
    public bool LockKittyTap
    {
        get
        {
            return lockKittyTap;
        }

        set
        {
            MKLog.Log("LockKittyTap  set to " + value, "green");
            lockKittyTap = value;
        }
    }

    /// <summary>
    /// When set, RoomTap skips the suitcase raycast, so a tap on a suitcase falls through to
    /// leaving the room.
    /// </summary>
    private bool lockSuitcaseTouch = false;
    public bool LockSuitcaseTouch { get { return lockSuitcaseTouch; } set { lockSuitcaseTouch = value; } }

    /// <summary>
    /// Consumed by SetCamNode: the next kitty-cam entry skips ShowCatMenu once and then clears this
    /// flag.
    /// </summary>
    private bool ignoreNextShowCatMenu = false;
    public bool IgnoreNextShowCatMenu { get { return ignoreNextShowCatMenu; } set { ignoreNextShowCatMenu = value; } }

    private bool pauseGestures = false;
    public bool PauseGestures
    {
        get
        {
            return pauseGestures;
        }

        // Resetting on every set drops any half-recognized touch, so a gesture begun before a
        // pause cannot finish after it.
        set
        {
            pauseGestures = value;
            ResetGestures();
        }
    }

    /// <summary>
    /// While true, SetCamNode returns at once. No view change happens, but callers such as
    /// EnterRoomCam still run their own side effects.
    /// </summary>
    public bool LockCamera { get; set; }
    #endregion

    #region PrivatePropeties
    /// <summary>
    /// After a pan, pinch or rotation gesture completes, the timer below is set to zero, and every
    /// recognized event is ignored until it passes this duration. Example: a pinch ends at t=0; a
    /// tap at t=0.05 is dropped and a tap at t=0.12 is handled.
    /// </summary>
    private float gestureRepeatLockDuration = 0.1f;
    private float currrentGestureRepeatLockTime = 0f;

    /// <summary>
    /// True until the first kitty entry records the previous room state. Any non-kitty node sets it
    /// back to true.
    /// </summary>
    private bool FirstKittyCam = true;
    /// <summary>
    /// Tells SetCamNode whether a room node is being re-entered from the same room the camera left
    /// for a kitty view. Awake starts it at false.
    /// </summary>
    private bool samePreviousRoom = true;

    private string zoomInSoundName = "room zoom in";
    private string zoomOutSoundName = "room zoom out";

    /// <summary>
    /// When non-empty, EnterRoomCam ignores every room except the one whose RoomNumber matches.
    /// Entering that room clears the restriction.
    /// </summary>
    private string forceRoomSelect = null;

    private KittyController currentKittyCamKitty = null;
    public KittyController CurrentKittyCamKitty { get { return currentKittyCamKitty; } }
    public CameraNode.CameraNodeTypes CurrentCamType { get { return cameraNode.cameraType; } }
    #endregion

    #region Fields
    /// <summary>
    /// The zoom and rotation baselines use -99 for "no baseline yet in this gesture" and -999 for
    /// "moment already fired in this gesture".
    /// </summary>
    private float beginFieldOfView = -99f;
    private float beginRotation = -99f;
    #endregion

    #region MonoBehaviours
    void Awake()
    {
        Instance = this;

        // Entering pan view first gives cameraNode a value. It also sets the follow object,
        // cameras and wall helper from the pan node. This call needs the PlayerKitties and
        // HouseController instances to exist already.
        EnterPanCam();

        // Read after the first SetCamNode, which changes the pan node's cameraPosition only in its
        // room and kitty branches, so this is the pan node's starting position.
        defaultCamNodeResetPos = defaultPanNode.cameraPosition.position;

        // Save initial positions of camera
        this.previousRoomPosition = camFollowObject.transform.position;
        // Set to false so the first room entry takes the branches that reset the remembered
        // position instead of tweening back to it.
        this.samePreviousRoom = false;

        // Recognizers are built after the first node is set, because their handlers read
        // cameraNode.
        ConfigurePan();
        ConfigureZoom();
        ConfigureRotate();
        ConfigureSwipe();
        ConfigureTap();
    }

    void Start()
    {
    }

    void Update()
    {
        // Counted in unscaled time, so the repeat lock keeps running down while the time scale is
        // zero.
        this.currrentGestureRepeatLockTime += Time.unscaledDeltaTime;

        // Camera Node that follows a kitty.
        if (this.cameraNode.cameraType == CameraNode.CameraNodeTypes.Kitty && this.moving == false && this.cameraNode != null)
        {
            // The follow object snaps to the kitty's node every frame. It is skipped while a
            // transition tween is running so the two do not fight.
            this.camFollowObject.transform.position = this.cameraNode.transform.position;
        }

        // We only need to check when we are looking at the pan cam and after FTU.
        if ( this.cameraNode.cameraType == CameraNode.CameraNodeTypes.Pan && HouseController.Instance != null && StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() && this.moving == false )
        {
            // Uses scaled time, so the room check halts while the game is paused.
            this.panCamRoomCheckTime += Time.deltaTime;

            if( this.panCamRoomCheckTime >= 0.2f )
            {
                this.panCamRoomCheckTime = 0f;

                // Integer halves of the screen size give the centre pixel, for example (540, 960)
                // on a 1080x1920 screen.
                Ray r = Camera.main.ScreenPointToRay( new Vector3( Screen.width / 2, Screen.height / 2 ) );

                RaycastHit hit;
                if ( Physics.Raycast( r, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( "Room" ) ) )
                {
                    // The RoomManager is looked up on the parent of the collider that was hit on
                    // the Room layer.
                    RoomManager manager = hit.transform.parent.GetComponent<RoomManager>();

                    // Re-hiding is skipped when the centred room is the one already revealed. Info
                    // panels are refreshed on every check either way.
                    if ( manager != HouseController.Instance.LastRevealedRoom )
                    {
                        HouseController.Instance.HideFurnitureOutsideRoom( manager );
                        HouseController.Instance.HideCatsOutsideRoom( manager );
                    }

                    HouseController.Instance.DisableInfoPanelsOutsideRoom( manager );
                }
                else if( HouseController.Instance.LastRevealedRoom != null )
                {
                    // The centre of the screen is over no room but a room was revealed earlier, so
                    // all furniture, cats and info panels are hidden.
                    HouseController.Instance.HideAllFurniture( true );
                    HouseController.Instance.HideAllCats();
                    HouseController.Instance.DisableAllInfoPanels();
                }
            }
        }
    }

    /// <summary>
    /// Destroys every QuestDetailsPopup child under each cell of the quest popup panel. It returns
    /// at once when that panel is not found.
    /// </summary>
    private void ClearQuestDetailsPanel()
    {
        QuestPopupPanel questPopup = PanelManager.Instance.GetPanel< QuestPopupPanel >();
        if( questPopup == null )
            return;

        foreach( QuestPopupCell cell in questPopup.QuestPopupCells )
        {
            foreach( Transform cellChild in cell.transform )
            {
                if( cellChild != null && cellChild.GetComponent< QuestDetailsPopup >() != null )
                {
                    Destroy( cellChild.gameObject );
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that disables the four recognizers for duration seconds of real time, so a zero
    /// time scale does not stretch the lock, and then enables them again.
    /// </summary>
    private IEnumerator LockGesturesForDuration( float duration = 0.1f )
    {
        this.LockGestures( true );
        yield return new WaitForSecondsRealtime( duration );
        this.LockGestures( false );
    }

    private void ResetGestures()
    {
        this.tapRecognizer.reset();
        this.pinchRecognizer.reset();
        this.rotateRecognizer.reset();
        this.panRecognizer.reset();
    }

    /// <summary>
    /// Resetting before toggling drops partly tracked touches so they cannot complete after a later
    /// unlock. Unlocking does not set PanningActive back to true.
    /// </summary>
    public void LockGestures( bool lockGestures )
    {
        MKLog.Log( "Lock Gestures: " + lockGestures );
        this.ResetGestures();

        this.tapRecognizer.enabled = ( !lockGestures );
        this.pinchRecognizer.enabled = ( !lockGestures );
        this.rotateRecognizer.enabled = ( !lockGestures );
        this.panRecognizer.enabled = ( !lockGestures );

        if( lockGestures )
            PanningActive = false;
    }

    /// <summary>
    /// LockTap, LockPan, LockPinch and LockRotate each disable one recognizer. They are undone only
    /// by LockGestures(false), which enables all four.
    /// </summary>
    public void LockTap()
    {
        this.tapRecognizer.reset();
        this.tapRecognizer.enabled = false;
    }

    public void LockPan()
    {
        this.panRecognizer.reset();
        this.panRecognizer.enabled = false;
        PanningActive = false;
    }

    public void LockPinch()
    {
        this.pinchRecognizer.reset();
        this.pinchRecognizer.enabled = false;
    }

    public void LockRotate()
    {
        this.rotateRecognizer.reset();
        this.rotateRecognizer.enabled = false;
    }

    private void ConfigurePan()
    {
        // Recognizes at most one finger, so two-finger moves go to the pinch and rotation
        // recognizers instead.
        this.panRecognizer = new TKPanRecognizer( 0.5f );
        this.panRecognizer.maximumNumberOfTouches = 1;

        this.panRecognizer.gestureRecognizedEvent += (r ) =>
        {
            Ray ray = Camera.main.ScreenPointToRay( r.touchLocation() );

            // When we are placing an item, we want to confine panning to inside the placement area.
            RaycastHit[] hits = Physics.RaycastAll( ray, 60f, LayerMask.GetMask( Utils.LayerMasks.PlacementGuide ) );
            RaycastHit hit;
            // The placement move needs three things: no PlacementGuide hit within 60 units, a hit
            // on the RoomGrid layer, and the Placement node type.
            if( hits.Length == 0 && Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( "RoomGrid" ) ) && this.CurrentCamType == CameraNode.CameraNodeTypes.Placement )
            {
                MoveRoomPlacementCam( r.deltaTranslation );
            }

            PanningActive = false;

            if( this.pauseGestures == true )
                return;

            // This is such a bad way to handle this, but it's fixes time run outs as well as gestures after creating a character.
            if( this.currrentGestureRepeatLockTime < this.gestureRepeatLockDuration )
                return;

            if( Time.timeScale == 0f )
                return;

            if( InputHelper.IsPointerOverUIObject() )
                return;

            if( this.moving == false )
            {
                PanningActive = true;

                // A node with zero panSpeed never pans, though PanningActive is still set to true.
                if ( this.cameraNode.panSpeed != Vector2.zero )
                {
                    MovePanCam( panRecognizer.deltaTranslation );
                }
            }
        };

        this.panRecognizer.gestureCompleteEvent += (r ) =>
        {
            PanningActive = false;

            // Starts the repeat lock, so the tap that often follows lifting a finger is ignored
            // for gestureRepeatLockDuration.
            this.currrentGestureRepeatLockTime = 0f;
        };

        TouchKit.addGestureRecognizer(this.panRecognizer);
    }

    public void MovePanCam( Vector3 deltaTranslation )
    {
        if ( camFollowObject != null )
        {
            // Screen deltas are turned into fractions of the screen, scaled by panSpeed and by 8,
            // with screen y mapped to local z. Example: a 100 px drag on a 1000 px wide screen
            // with panSpeed.x 2 moves 100/1000*2*8 = 1.6 units.
            camFollowObject.localPosition += new Vector3( deltaTranslation.x / Screen.width * this.cameraNode.panSpeed.x, 0, deltaTranslation.y / Screen.height * this.cameraNode.panSpeed.y ) * 8;
            // Bounds.ClosestPoint keeps the follow object inside the node's box. A point outside
            // is pulled to the nearest face, and a point inside is left where it is.
            camFollowObject.position = this.cameraNode.Bounds.ClosestPoint( camFollowObject.position );
        }
    }

    /// <summary>
    /// Uses the same formula and clamping as MovePanCam, but with the current room's furniture
    /// placement node. It does nothing when there is no current room or no placement node.
    /// </summary>
    public void MoveRoomPlacementCam( Vector3 deltaTranslation )
    {
        if( HouseController.Instance.CurrentRoom == null )
            return;

        CameraNode node = HouseController.Instance.CurrentRoom.RoomFurniturePlacementNode;

        if( node == null )
            return;

        if ( camFollowObject != null )
        {
            camFollowObject.localPosition += new Vector3( deltaTranslation.x / Screen.width * node.panSpeed.x, 0, deltaTranslation.y / Screen.height * node.panSpeed.y ) * 8;
            camFollowObject.position = node.Bounds.ClosestPoint( camFollowObject.position );
        }
    }

    private void ConfigureZoom()
    {
        this.pinchRecognizer = new TKPinchRecognizer();
        // Pinches whose scale distance is below 0.5 do not start the gesture.
        this.pinchRecognizer.minimumScaleDistanceToRecognize = 0.5f;

        this.pinchRecognizer.gestureRecognizedEvent += (r) =>
        {
            if( this.pauseGestures == true )
                return;

            // This is such a bad way to handle this, but it's fixes time run outs as well as gestures after creating a character.
            if( this.currrentGestureRepeatLockTime < this.gestureRepeatLockDuration )
                return;

            if( Time.timeScale == 0f )
                return;

            if( InputHelper.IsPointerOverUIObject() )
                return;

            // Resetting the rotation recognizer keeps one two-finger motion from being applied as
            // both a zoom and a rotation.
            PrioritiseZoom();

            // Spreading the fingers gives a positive deltaScale and lowers the field of view,
            // which zooms in. Example: FOV 50, deltaScale 0.1 and zoomSpeed 20 give 48, clamped to
            // the node's zoomMin and zoomMax.
            mainCam.fieldOfView = Mathf.Clamp(mainCam.fieldOfView - pinchRecognizer.deltaScale * cameraNode.zoomSpeed, cameraNode.zoomMin, cameraNode.zoomMax);

            // The UI cameras copy the main camera's field of view so world and UI layers stay
            // aligned. The photo camera is not changed here.
            uiCam.fieldOfView = mainCam.fieldOfView;
            worldSpaceUICam.fieldOfView = mainCam.fieldOfView;

            this.ZoomBegan( mainCam.fieldOfView );
        };

        this.pinchRecognizer.gestureCompleteEvent += (r) =>
        {
            this.ZoomEnded();

            this.currrentGestureRepeatLockTime = 0f;
        };

        TouchKit.addGestureRecognizer(this.pinchRecognizer);
    }

    private void ZoomBegan( float fieldOfView )
    {
        // A gesture that has already fired the zoom moment is ignored until ZoomEnded resets the
        // baseline.
        if( this.beginFieldOfView == -999f )
            return;

        // The first event of a gesture stores its field of view as the baseline.
        if( this.beginFieldOfView == -99f )
            this.beginFieldOfView = fieldOfView;

        // Fires once when the zoom moves more than 5 from the baseline. Example: baseline 50 and a
        // current FOV of 44.9 differ by 5.1, which triggers CameraZoomed and marks the gesture
        // with -999.
        if ( Mathf.Abs( this.beginFieldOfView - fieldOfView ) > 5f )
        {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup( StoryMomentManager.MomentTriggers.CameraZoomed );
            this.beginFieldOfView = -999f;
        }
    }

    private void ZoomEnded()
    {
        // Runs when the pinch completes, so every new pinch can fire the zoom moment again.
        this.beginFieldOfView = -99f;
    }

    private void ConfigureRotate()
    {
        this.rotateRecognizer = new TKRotationRecognizer();
        // Rotations smaller than 6 do not start the gesture.
        this.rotateRecognizer.minimumRotationToRecognize = 6f;

        this.rotateRecognizer.gestureRecognizedEvent += (r) =>
        {
            if( this.pauseGestures == true )
                return;

            // This is such a bad way to handle this, but it's fixes time run outs as well as gestures after creating a character.
            if( this.currrentGestureRepeatLockTime < this.gestureRepeatLockDuration )
                return;

            if( Time.timeScale == 0f )
                return;

            if( InputHelper.IsPointerOverUIObject() )
                return;

            PrioritiseRotate();

            // The new yaw is the follow object's world yaw minus the scaled rotation delta.
            // RotateBegan receives this value before it is clamped.
            float y = camFollowObject.eulerAngles.y - (rotateRecognizer.deltaRotation * cameraNode.rotationSpeed);

            this.RotateBegan( y );

            if ( camFollowObject != null )
            {
                // ClampAngle keeps the yaw within plus or minus the node's rotationLimit, and
                // pitch and roll are carried over unchanged.
                camFollowObject.localEulerAngles = new Vector3( camFollowObject.eulerAngles.x, MKExtensions.ClampAngle( y, -cameraNode.rotationLimit, cameraNode.rotationLimit ), camFollowObject.eulerAngles.z );
            }
        };

        this.rotateRecognizer.gestureCompleteEvent += (r) =>
        {
            RotateEnded();

            this.currrentGestureRepeatLockTime = 0f;
        };

        TouchKit.addGestureRecognizer(this.rotateRecognizer);
    }

    private void RotateBegan( float yRot )
    {
        if( this.beginRotation == -999f )
            return;

        // As with zoom, the first event stores the baseline and -999 blocks any repeat until the
        // gesture ends.
        if( this.beginRotation == -99f )
            this.beginRotation = yRot;

        // Fires CameraRotated once the yaw drifts more than 20 from the baseline. Example:
        // baseline 10 and yaw 31 differ by 21, which triggers it.
        if ( Mathf.Abs(this.beginRotation - yRot) > 20f )
        {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup( StoryMomentManager.MomentTriggers.CameraRotated );
            this.beginRotation = -999f;
        }
    }

    private void RotateEnded()
    {
        this.beginRotation = -99f;
    }

    private void ConfigureSwipe()
    {
    }

    private void ConfigureTap()
    {
        this.tapRecognizer = new TKTapRecognizer();

        this.tapRecognizer.gestureRecognizedEvent += (r) =>
        {
            if( this.pauseGestures == true )
                return;

            // This is such a bad way to handle this, but it's fixes time run outs as well as gestures after creating a character.
            if( this.currrentGestureRepeatLockTime < this.gestureRepeatLockDuration )
                return;

            if( Time.timeScale == 0f )
                return;

            // Taps are ignored while a tween targets the main camera, which includes the
            // 0.5-second field-of-view tween of a view change.
            if ( DOTween.IsTweening( this.mainCam ) )
                return;

            // Taps are ignored while an item is being held in edit mode.
            if( ItemPlacement.Instance.EditHoldState == ItemPlacement.EditHoldStates.Holding )
                return;

            // The drawer closes on any tap outside it, even one that lands on other UI, because
            // this check runs before the UI check below.
            if( !InputHelper.IsPointerOverSlidingDrawer() )
                this.HideSlidingDrawer();

            if( InputHelper.IsPointerOverUIObject() )
                return;

            this.Tap();
        };

        TouchKit.addGestureRecognizer(this.tapRecognizer);
    }

    private void HideSlidingDrawer()
    {
        // Closes the HUD's sliding drawer only when it is open.
        if( PanelManager.Instance.GetPanel< HUDPanel >().SlidingDrawer.IsSlideOpen )
            PanelManager.Instance.GetPanel< HUDPanel >().SlidingDrawer.SetSlideState( SlidingDrawer.SlideState.Close );
    }

    private void Tap()
    {
        // Only pan, room and kitty nodes respond to taps; placement and any other node types
        // ignore them.
        switch( cameraNode.cameraType )
        {
            case CameraNode.CameraNodeTypes.Pan:
                this.PanTap();
                break;
            case CameraNode.CameraNodeTypes.Room:
                this.RoomTap();
                break;
            case CameraNode.CameraNodeTypes.Kitty:
                this.KittyTap();
                break;
        }
    }

    private void PanTap()
    {
        // There's a passive reward on the screen, don't do anything.
        if( FindObjectsOfType<PassiveRewards>().Length > 0 )
            return;

        // Uses the tap position, not the screen centre, for a ray from Camera.main.
        Ray ray = Camera.main.ScreenPointToRay( tapRecognizer.touchLocation() );

        RaycastHit hit;
        // A hit on the RegionOverlay layer swallows the tap before any room is tested.
        if( Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( "RegionOverlay" ) ) )
        {
            return;
        }

        if( Physics.Raycast( ray, out hit, Mathf.Infinity, roomSelectionMask ) )
        {
            // The room is found by walking up from the hit collider, so any child collider of a
            // room can select it.
            RoomManager room = hit.transform.GetComponentInParent< RoomManager >();

            if( room != null && room.RoomCameraNode != null )
            {
                // A room counts as unlocked when it is in the renovated list of either the home
                // HouseController or the FriendHouseController.
                bool isUnlocked = false;
                if ( HouseController.Instance != null && HouseController.Instance.RoomsRenovated.Contains( room ) )
                    isUnlocked = true;
                else if ( FriendHouseController.Instance != null && FriendHouseController.Instance.RoomsRenovated.Contains( room ) )
                    isUnlocked = true;

                if ( isUnlocked )
                {
                    if( !lockPlayerInPan )
                    {
                        if( HouseController.Instance != null || FriendHouseController.Instance != null )
                        {
                            EnterRoomCam( room );
                        }
                    }
                }
                else
                {
                    // Tapping a locked room hands control to the room and does not change the
                    // view.
                    room.LockedRoomTapped();
                    return;
                }
            }
        }
    }

    private IEnumerator ShowIntroduction( RoomManager room )
    {
        // Waits half a second of real time before switching, so the room view can start before the
        // kitty cam takes over.
        yield return new WaitForSecondsRealtime( 0.5f );

        // Enters the kitty cam for the first kitty in the room's list; EnterRoomCam starts this
        // coroutine only when that list is not empty.
        EnterKittyCam( room.RoomKitties.KittiesInRoom[0] );
    }

    private bool CanTriggerLuckySpinFTU()
    {
        RoomManager terracedGarden = HouseController.Instance.GetRoom( HouseController.Instance.TerracedGardenFY02Identifier );
        // Needs three things: the terraced garden renovated, player level 5 or higher, and the
        // mystery island completed.
        return HouseController.Instance.RoomsRenovated.Contains( terracedGarden ) && PlayerLevel.Instance.Level.Value >= 5 && StoryMomentManager.Instance.HasCompletedMysteryIsland;
    }

    private void RoomTap()
    {
        // In a friend's house every room tap goes straight back to the pan view.
        if ( FriendHouseController.Instance != null )
        {
            // Go back to the mansion panning cam
            EnterPanCam();
            return;
        }

        // Checked on every room tap before any raycast, so the moment is offered whether or not
        // the tap hits anything.
        if ( CanTriggerLuckySpinFTU() )
        {
            StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup( StoryMomentManager.AnytimeMomentTriggers.LuckySpin );
        }

        Ray ray = Camera.main.ScreenPointToRay( tapRecognizer.touchLocation() );

        RaycastHit hit;
        // A kitty-layer hit without a CameraNode does nothing. It does not fall through to the
        // suitcase or pan branches.
        if( Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( Utils.LayerMasks.Kitty ) ) && !lockKittyTap )
        {
            if(hit.transform.GetComponent<CameraNode>() != null)
            {
                // The CameraNode sits on a child of the kitty, so the KittyController is taken
                // from the hit transform's parent.
                KittyController kitty = hit.transform.parent.gameObject.GetComponent<KittyController>();
                if ( kitty != null )
                {
                    if ( kitty.Room == HouseController.Instance.CurrentRoom )
                    {
                        EnterKittyCam( kitty );
                    }
                    else if ( kitty.Room == HouseController.Instance.CurrentRoom )
                    {
                        // Go back to the mansion panning cam
                        EnterPanCam();
                    }
                }
            }
        }
        else if(!lockSuitcaseTouch && Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer(Utils.LayerMasks.Suitcase)))
        {
            // The suitcase responds only when the current room has a keepsake item.
            Suitcase suitcaseObject = hit.transform.GetComponent<Suitcase>();
            KeepsakeItem item = HouseController.Instance.CurrentRoom.Keepsake;
            if(item != null)
            {
                suitcaseObject.SuitcaseTapped();
            }
        }
        else if( !lockPlayerInRoom )
        {
            // The tap hit neither a kitty nor a suitcase, so it returns to pan view unless the
            // player is locked in the room.
            this.EnterPanCam();
        }
    }

    private void KittyTap()
    {
        Ray ray = Camera.main.ScreenPointToRay( tapRecognizer.touchLocation() );

        RaycastHit hit;
        if( Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( Utils.LayerMasks.Kitty ) ) && !lockKittyTap )
        {
            if(hit.transform.GetComponent<CameraNode>() != null)
            {
                KittyController kitty = hit.transform.parent.gameObject.GetComponent<KittyController>();
                // Only kitties in the current room can be switched to; a hit on a kitty elsewhere
                // is ignored.
                if ( kitty != null && kitty.Room == HouseController.Instance.CurrentRoom )
                {
                    PlayerKitties.Instance.SelectedKitty = kitty.Attributes;
                    EnterKittyCam( kitty );
                }
            }
        }
        else if( !lockPlayerInKitty )
        {
            // Leaving the kitty view goes first to the kitty's own room, then to the current room,
            // and to pan view only when neither exists.
            if( currentKittyCamKitty != null )
            {
                currentKittyCamKitty.KittyCamExit();
                EnterRoomCam( currentKittyCamKitty.Room );
            }
            else if( HouseController.Instance.CurrentRoom != null )
            {
                EnterRoomCam( HouseController.Instance.CurrentRoom );
            }
            else
            {
                this.EnterPanCam();
            }

            // Selection is cleared after the new node is entered, so it stays null even though
            // EnterRoomCam also clears it.
            PlayerKitties.Instance.SelectedKitty = null;
        }
    }
    #endregion

    #region Private Methods
    private void PrioritiseZoom()
    {
        // The pinch handler calls this on every zoom event.
        this.rotateRecognizer.reset();
    }

    private void PrioritiseRotate()
    {
        // The rotation handler calls this on every rotation event, so whichever gesture fired last
        // wins.
        this.pinchRecognizer.reset();
    }
    #endregion

    #region Public Methods
    public void ReturnToPan( bool instant = false )
    {
        EnterPanCam( instant );
    }

    public void ReturnToRoom( bool instant = false )
    {
        // Falls back to the house's default room when no room is current.
        if ( HouseController.Instance.CurrentRoom == null )
            HouseController.Instance.CurrentRoom = HouseController.Instance.DefaultRoom;

        // A room without a RoomCameraNode sends the camera to pan view instead. EnterPanCam clears
        // CurrentRoom, so the hiding below is then skipped.
        if ( HouseController.Instance.CurrentRoom.RoomCameraNode != null )
            EnterRoomCam( HouseController.Instance.CurrentRoom, instant );
        else
            EnterPanCam( instant );
        
        if( HouseController.Instance.CurrentRoom != null )
        {
            HouseController.Instance.HideFurnitureOutsideRoom( HouseController.Instance.CurrentRoom );
            HouseController.Instance.HideCatsOutsideRoom( HouseController.Instance.CurrentRoom );
        }
    }

    public void SetPassiveCamPosition( Vector3 position )
    {
        // Only acts in pan view, so calls made during a room or kitty view are ignored.
        if( this.CurrentCamType != CameraNode.CameraNodeTypes.Pan )
            return;

        // The target is moved 7 units back along z before it is written to the node.
        position.z -= 7;

        defaultPanNode.cameraPosition.position = position;

        // In pan view CameraNode normally is defaultPanNode, so both writes move the same
        // transform.
        this.CameraNode.cameraPosition.position = position;

        camFollowObject.position = defaultPanNode.cameraPosition.position;
        camFollowObject.eulerAngles = new Vector3(0, defaultPanNode.initialRotation, 0);

        // Everything below tweens over 0.5 seconds, like a SetCamNode transition, but older tweens
        // are not killed first and moving is not set.
        hideWalls.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, defaultPanNode.cameraHeight, defaultPanNode.cameraDistance), 0.5f);

        this.photoCam.DOFieldOfView( this.defaultPanNode.initialZoom, 0.5f );
        this.worldSpaceUICam.DOFieldOfView( this.defaultPanNode.initialZoom, 0.5f );
        this.mainCam.DOFieldOfView( this.defaultPanNode.initialZoom, 0.5f );

        mainCam.transform.DOLocalRotate(new Vector3(defaultPanNode.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);

        // Only the main camera's move tween calls MoveComplete, which clears moving.
        mainCam.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, defaultPanNode.cameraHeight, defaultPanNode.cameraDistance), 0.5f).OnComplete(() => { MoveComplete(); });

        // The wall-hiding values change at once, not with the tweens.
        hideWalls.SphereRadius = defaultPanNode.wallHideWidth;
        hideWalls.ProjectionDistance = defaultPanNode.wallHideDepth;
    }

    public void CatAndFurnitureVisibility( CameraNode.CameraNodeTypes nodeType )
    {
        // Outside pan view, only the current room's furniture and cats stay visible.
        if( nodeType != CameraNode.CameraNodeTypes.Pan )
        {
            RoomManager room = HouseController.Instance.CurrentRoom;
            HouseController.Instance.HideFurnitureOutsideRoom( room );
            HouseController.Instance.HideCatsOutsideRoom( room );
        }
    }

    public void EnterKittyCam( KittyController kitty, bool instant = false )
    {
        if( kitty != null )
        {
            // The current room is set from the room that holds this cat before SetCamNode runs, so
            // SetCamNode's kitty branch reads this room as currentRoom.
            HouseController.Instance.CurrentRoom = HouseController.Instance.FindRoomWithCat(kitty.Attributes.catId);
            SetCamNode( kitty.GetComponentInChildren< CameraNode >(), instant );
            // Selection is set even when SetCamNode returned early because of LockCamera or an
            // active room selection.
            PlayerKitties.Instance.SelectedKitty = kitty.Attributes;
        }
    }

    public void EnterRoomCam( RoomManager room, bool instant = false )
    {
        if( room != null )
        {
            // A pending forced room blocks every other room. Entering the forced room clears it,
            // and later calls are no longer restricted.
            if ( string.IsNullOrEmpty( forceRoomSelect ) == false )
            {
                if ( room.RoomNumber == forceRoomSelect )
                    forceRoomSelect = null;
                else
                    return;
            }

            PlayerKitties.Instance.SelectedKitty = null;

            HouseController.Instance.CurrentRoom = room;
            SetCamNode( room.RoomCameraNode, instant );

            // Entered and the ZoomedToRoom moment run even when SetCamNode refused the change
            // because of LockCamera or an active room selection.
            room.Entered();

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup( StoryMomentManager.MomentTriggers.ZoomedToRoom );

            // The intro coroutine starts only in the ballroom, only while the intro flag is unset,
            // and only when that cat is in the room and the room has at least one kitty.
            if ( room.RoomNumber == HouseController.Instance.BallroomR04Identifier && !DataController.Instance.hasIntroducedTaco && room.RoomKitties.ContainsCat(PlayerKitties.Instance.TacoIdentifier) && room.RoomKitties.KittiesInRoom.Count > 0 )
            {
                StartCoroutine( ShowIntroduction( room ) );
            }

            // If the HouseController has a current room we're definitely in a house.
            if ( HouseController.Instance.CurrentRoom != null && this.CameraNode.cameraType == CameraNode.CameraNodeTypes.Room )
            {
                // These steps run only when SetCamNode really switched to a room node; a blocked
                // switch leaves the old node type in place.
                HouseController.Instance.HideFurnitureOutsideRoom( HouseController.Instance.CurrentRoom );
                HouseController.Instance.HideCatsOutsideRoom( HouseController.Instance.CurrentRoom );

                this.ShowDebrisForLockedRooms( false );

                if( HouseController.Instance.CurrentRoom.IsOutsideRoom == true )
                {
                    // Do outside rooms.
                    List<RoomManager> roomsUnlocked = HouseController.Instance.AllUnlockedRooms();

                    // Entering an outside room hides renovation visuals on every unlocked room
                    // that is still renovating or just unlocked.
                    foreach ( RoomManager entry in roomsUnlocked )
                    {
                        if ( entry == null )
                            continue;

                        if ( entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Renovating || 
                            entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked)
                        {
                            entry.UpdateRenovationVisibilty( false );
                        }
                    }
                }
            }

            // Every non-null room that is renovating or unlocked then has its renovation visuals
            // hidden, whether the room is inside or outside.
            List<RoomManager> rooms = HouseController.Instance.AllRooms();

            foreach ( RoomManager entry in rooms )
            {
                if ( entry == null )
                    continue;

                if ( entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Renovating ||
                    entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked )
                {
                    entry.UpdateRenovationVisibilty( false );
                }
            }

            //decorations visibility based on room
            if( HouseController.Instance.HouseDecorations != null )
            {
                // During the special event, decorations appear only for outside rooms; at other
                // times they are always hidden.
                if( SpecialEventManager.CanShowHouseDecorations )
                {
                    if ( room.IsOutsideRoom ) 
                        // spawn decorations outside
                        HouseController.Instance.HouseDecorations.gameObject.SetActive(true); 
                    else 
                        // despawn decorations inside
                        HouseController.Instance.HouseDecorations.gameObject.SetActive(false);
                }
                else
                {
                    HouseController.Instance.HouseDecorations.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Show or hides the debris for Locked Rooms.
    /// </summary>
    /// <param name="show">True means we want to show debris.</param>
    private void ShowDebrisForLockedRooms( bool show = true )
    {
        // Locked rooms are found as all rooms minus the unlocked ones. Except is a set difference,
        // so duplicates are dropped too.
        List<RoomManager> lockedRooms = HouseController.Instance.AllRooms().Except( HouseController.Instance.AllUnlockedRooms() ).ToList();

        foreach( RoomManager lockedRoom in lockedRooms )
        {
            // Some houses don't have non-lobby locked rooms
            if ( lockedRoom == null )
                continue;

            // Debris is shown only when show is true and the room is not renovated. Every other
            // case removes it, including a call with show set to true for a renovated room.
            if ( show == true && lockedRoom.IsRenovated == false )
                lockedRoom.RoomUnlock.ShowDebris();
            else
                lockedRoom.RoomUnlock.RemoveDebris();
        }
    }

    public void EnterFurnitureCam( RoomManager room, bool instant = false )
    {
        if( room != null )
        {
            // Switches to the room's furniture placement node. Unlike EnterRoomCam, it does no
            // visibility updates and fires no moments.
            PlayerKitties.Instance.SelectedKitty = null;

            HouseController.Instance.CurrentRoom = room;
            SetCamNode( room.RoomFurniturePlacementNode, instant );
        }
    }

    public void EnterPanCam( bool instant = false )
    {
        // Selection and current room are cleared before SetCamNode runs, so the pan node is
        // entered with no current room.
        PlayerKitties.Instance.SelectedKitty = null;

        HouseController.Instance.CurrentRoom = null;

        // Debris returns on locked rooms when going back to pan view; EnterRoomCam hides it when
        // it enters a room.
        this.ShowDebrisForLockedRooms();

        SetCamNode( defaultPanNode, instant );

        // Leaving an outside room first restores renovation visuals on unlocked rooms. The loop
        // after this restores them on every room with that status anyway.
        if ( HouseController.Instance.LastVisitedRoom != null &&  HouseController.Instance.LastVisitedRoom.IsOutsideRoom == true )
        {
            // We're leaving an outside room. Show renovations to rooms again.
            List<RoomManager> roomsUnlocked = HouseController.Instance.AllUnlockedRooms();

            foreach ( RoomManager entry in roomsUnlocked )
            {
                if ( entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Renovating ||
                    entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked )
                {
                    entry.UpdateRenovationVisibilty( true );
                }
            }
        }

        List<RoomManager> rooms = HouseController.Instance.AllRooms();

        foreach ( RoomManager entry in rooms )
        {
            if ( entry == null )
                continue;

            if ( entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Renovating ||
                entry.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked )
            {
                entry.UpdateRenovationVisibilty( true );
            }
        }
    }

    private bool CanShowRoof( CameraNode node, RoomManager room = null )
    {
        // Pan nodes never show the roof. Room and kitty nodes show it only for a given outside
        // room, and every other node type returns false.
        switch( node.cameraType )
        {
            case CameraNode.CameraNodeTypes.Pan:
            {
                return false;
            }
            case CameraNode.CameraNodeTypes.Room:
            case CameraNode.CameraNodeTypes.Kitty:
            {
                return room != null && room.IsOutsideRoom;
            }
        }

        return false;
    }

    private void UpdateRoofAndDecorationsVisibility( CameraNode node )
    {
        if ( node == null )
            return;

        bool canShowDecorations = SpecialEventManager.CanShowHouseDecorations;

        switch (node.cameraType)
        {
            case CameraNode.CameraNodeTypes.Pan:
            {
                // Pan view hides the roof and, during the event, shows decorations. It never hides
                // them, so turning decorations off is left to the room and kitty cases and to
                // EnterRoomCam.
                if ( HouseController.Instance.Roof != null )
                {
                    HouseController.Instance.Roof.SetActive( false );
                }

                if ( canShowDecorations )
                {
                    if( HouseController.Instance.HouseDecorations != null )
                    {
                        HouseController.Instance.HouseDecorations.gameObject.SetActive(true);
                    }
                }

                // Clears any transparency that a closer view left on the house.
                HouseController.Instance.RemoveTransparency();

                break;
            }
            case CameraNode.CameraNodeTypes.Room:
            {
                // samePreviousRoom is turned off only when the stored room is non-null and differs
                // from this node's room. Example: stored kitchen and new node under the library
                // give false. This method never sets it back to true.
                if( samePreviousRoom == true && room != node.transform.parent.GetComponent<RoomManager>() && room != null)
                {
                    samePreviousRoom = false;
                }

                // The node's parent is expected to hold the RoomManager; when it does not, room
                // becomes null and roof and decorations stay as they were.
                room = node.transform.parent.GetComponent< RoomManager >();

                if( room != null )
                {
                    if( HouseController.Instance.Roof != null )
                    {
                        // The roof is shown only while looking at an outside room.
                        HouseController.Instance.Roof.SetActive( room.IsOutsideRoom );
                    }

                    if( canShowDecorations )
                    {
                        if(HouseController.Instance.HouseDecorations != null)
                        {
                            HouseController.Instance.HouseDecorations.gameObject.SetActive( room.IsOutsideRoom );
                        }
                    }
                }

                break;
            }
            case CameraNode.CameraNodeTypes.Kitty:
            {
                KittyController kitty = node.transform.parent.GetComponent< KittyController >();

                if( kitty != null )
                {
                    PlayerKitties.Instance.SelectedKitty = kitty.Attributes;
                    // Records the kitty's room and its room camera node. SetCamNode's kitty branch
                    // reads them as the fallback position when the kitty is in a different room.
                    kittyRoom = kitty.Room;
                    kittyRoomNode = kitty.Room.RoomCameraNode.GetComponent<CameraNode>();

                    if ( HouseController.Instance.Roof != null )
                    {
                        HouseController.Instance.Roof.SetActive( kitty.Room.IsOutsideRoom );
                    }

                    if ( canShowDecorations )
                    {
                        if(HouseController.Instance.HouseDecorations != null)
                        {
                            HouseController.Instance.HouseDecorations.gameObject.SetActive( kitty.Room.IsOutsideRoom );
                        }
                    }
                }

                break;
            }
        }
    }

    public void SetCamNode( CameraNode node, bool instant = false )
    {
        // Rejected calls leave every field untouched, including moving, cameraNode and the
        // selection.
        if( node == null )
            return;

        if( LockCamera )
            return;

        RoomSelectorPanel roomSelectorPanel = PanelManager.Instance.GetActivePanel() as RoomSelectorPanel;
        // No view change is allowed while the room selector panel is actively selecting.
        if( roomSelectorPanel != null && roomSelectorPanel.IsSelecting == true )
            return;

        // Blocks the Update kitty follow, the pan room check and pan gestures until the move ends.
        moving = true;

        if( currentKittyCamKitty != null )
        {
            // The kitty being left gets its render culling and menu back to normal, even when the
            // same kitty is entered again.
            currentKittyCamKitty.EnableRenderCulling();
            currentKittyCamKitty.HideCatMenu();
        }

        // Must run before the kitty branch below, because it fills kittyRoom and kittyRoomNode.
        this.UpdateRoofAndDecorationsVisibility( node );

        // Initial previous position
        if ( this.cameraNode == null || this.cameraNode.cameraType == CameraNode.CameraNodeTypes.Pan )
        {
            // Going from pan view into a room moves the current pan node to the room's x, the pan
            // node's height, and the room's z minus 6. Example: room cameraPosition (10, 3, 20)
            // and pan height 15 give (10, 15, 14), so a later return to pan lands over that room.
            if( node.cameraType == CameraNode.CameraNodeTypes.Room )
            {
                float z = -6f;

                // Original positions
                cameraNode.cameraPosition.position = new Vector3( node.cameraPosition.transform.position.x, defaultPanNode.cameraPosition.position.y, node.cameraPosition.transform.position.z + z );

                this.previousRoomPosition = node.transform.position;
            }
        }

        // Make the kitty cam smooth.
        if( node.cameraType == CameraNode.CameraNodeTypes.Kitty )
        {
            // Read before this branch reassigns CurrentRoom, so it is the room set by the caller.
            RoomManager currentRoom = HouseController.Instance.CurrentRoom;

            cameraFollow.SetSlowFollow();

            currentKittyCamKitty = node.GetComponentInParent< KittyController >();
            if ( currentKittyCamKitty != null )
            {
                currentKittyCamKitty.KittyCamEnter();
                currentKittyCamKitty.ShowKittyLevel( true, 2f );
            }

            // implementing if statement so when the cam is panned to the kitty beofre the first person cam, the "previousposition" isnt updated.
            // the first person cam then goes to look at the pan cam location to begin its movement.
            if(this.mainCam.transform.position != node.transform.localPosition && FirstKittyCam == true)
            {
                // On the first kitty entry, a kitty in another room takes the previous state from
                // that room's camera node; a kitty in the current room takes it from the follow
                // object's current pose.
                if(kittyRoom != currentRoom)
                {
                    this.previousRoomPosition = kittyRoomNode.transform.position;
                    this.previousCameraAngle.x = kittyRoomNode.cameraAngle;
                    this.previousCameraHeight = kittyRoomNode.cameraHeight;
                    samePreviousRoom = false;
                }
                else
                {
                    this.previousRoomPosition = this.camFollowObject.localPosition;
                    this.previousCameraHeight = this.camFollowObject.transform.localPosition.y;
                    // A yaw above 66 is stored as a negative angle so the later tween stays within
                    // the clamped range. Example: 300 becomes -(360-300) = -60, while 40 stays 40.
                    if(this.camFollowObject.localEulerAngles.y > 66)
                    {
                        previousCameraAngle = new Vector3(this.camFollowObject.localEulerAngles.x, -(360 - camFollowObject.localEulerAngles.y), this.camFollowObject.localEulerAngles.z);
                    }
                    else
                    {
                        previousCameraAngle = this.camFollowObject.localEulerAngles;
                    }

                    samePreviousRoom = true;
                }

                FirstKittyCam = false;
            }
            else if(this.mainCam.transform.parent.transform.position != node.transform.localPosition && FirstKittyCam == false && kittyRoom != currentRoom)
            {
                // Later kitty entries refresh the previous state only when the kitty's room
                // differs from the current room.
                this.previousRoomPosition = kittyRoomNode.transform.position;
                this.previousCameraAngle.x = kittyRoomNode.cameraAngle;
                this.previousCameraHeight = kittyRoomNode.cameraHeight;
                samePreviousRoom = false;
            }

            // Each intro flag is set the first time its cat's kitty cam opens, and the room
            // introduction plays for that cat's room, so each intro runs once.
            if(currentKittyCamKitty != null)
            {
                // Intro event for custard camera interaction.
                if(currentKittyCamKitty.Attributes.catId == PlayerKitties.Instance.CustardIdentifier && !DataController.Instance.hasIntroducedCustard)
                {
                    DataController.Instance.hasIntroducedCustard.Value = true;
                    HouseController.Instance.RoomIntroduction(currentKittyCamKitty.Room.RoomNumber);
                }

                // Intro event for boot camera interaction.
                if(currentKittyCamKitty.Attributes.catId == PlayerKitties.Instance.BootsIdentifier && !DataController.Instance.hasIntroducedBoots)
                {
                    DataController.Instance.hasIntroducedBoots.Value = true;
                    HouseController.Instance.RoomIntroduction(currentKittyCamKitty.Room.RoomNumber);
                }

                // Intro event for taco camera interaction.
                if (currentKittyCamKitty.Attributes.catId == PlayerKitties.Instance.TacoIdentifier && !DataController.Instance.hasIntroducedTaco)
                {
                    DataController.Instance.hasIntroducedTaco.Value = true;
                    HouseController.Instance.RoomIntroduction(currentKittyCamKitty.Room.RoomNumber);
                }
            }

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup( StoryMomentManager.MomentTriggers.EnterKittyCam );

            // The cat menu opens unless the kitty is showing an alert. ignoreNextShowCatMenu
            // suppresses exactly one opening and is then cleared.
            if ( currentKittyCamKitty != null && node.cameraType == CameraNode.CameraNodeTypes.Kitty && currentKittyCamKitty.IsShowingAlert() == false )
            {
                if ( ignoreNextShowCatMenu )
                {
                    ignoreNextShowCatMenu = false;
                }
                else
                {
                    currentKittyCamKitty.ShowCatMenu();
                }
            }

            if( currentKittyCamKitty != null )
            {
                // Turned back on by EnableRenderCulling when the next SetCamNode leaves this
                // kitty.
                currentKittyCamKitty.DisableRenderCulling();
            }

            if( currentKittyCamKitty != null )
            {
                // The current room follows the kitty, and the pan node moves above the kitty's
                // room at pan height so an immediate return to pan lands there.
                HouseController.Instance.CurrentRoom = currentKittyCamKitty.Room;

                // Update the pan cam to have a position in the kitty's room in case we need it right away.
                this.defaultPanNode.cameraPosition.position = new Vector3( currentKittyCamKitty.Room.RoomCameraNode.cameraPosition.transform.position.x, this.defaultPanNode.cameraPosition.position.y, currentKittyCamKitty.Room.RoomCameraNode.cameraPosition.transform.position.z );
            }
        }
        else
        {
            // Any other node type ends the kitty view, re-arms the first-kitty capture and
            // restores standard following.
            currentKittyCamKitty = null;
            FirstKittyCam = true;
            cameraFollow.SetStandardFollow();
        }

        // The sound depends on the old and new node types, so it must run before cameraNode is
        // replaced.
        PlayCameraChangeSound( this.cameraNode, node );

        cameraNode = node;

        if( onCameraNodeTypeChanged != null )
            onCameraNodeTypeChanged( this.cameraNode.cameraType );

        // We should always be below the camera angle so it doesn't over rotate
        camFollowObject.position = node.cameraPosition.position;
        // The follow object has already snapped to the node position. Kitty nodes keep the current
        // yaw, clamped to the node's limit; other nodes reset to the node's initialRotation.
        if(node.cameraType == CameraNode.CameraNodeTypes.Kitty)
        {
            camFollowObject.eulerAngles = new Vector3(0, MKExtensions.ClampAngle(camFollowObject.eulerAngles.y, -node.rotationLimit, node.rotationLimit), 0);
        }
        else
        {
            camFollowObject.eulerAngles = new Vector3(0, node.initialRotation, 0);
        }

        // Pan view tweens the wall helper over 0.5 seconds; other views finish any running tween
        // and snap the helper into place.
        DOTween.Kill( hideWalls.transform );
        if( node.cameraType == CameraNode.CameraNodeTypes.Pan )
        {
            hideWalls.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance), 0.5f);
        }
        else
        {
            hideWalls.transform.DOComplete();
            hideWalls.transform.localPosition = new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance);
        }

        // Killing earlier tweens stops them fighting the new ones. DOTween's Kill does not
        // complete them by default, so an interrupted move's MoveComplete never runs and moving
        // stays true until the new move ends.
        DOTween.Kill( photoCam );
        DOTween.Kill( worldSpaceUICam );
        DOTween.Kill( mainCam );
        DOTween.Kill( mainCam.transform );
        DOTween.Kill( camFollowObject.transform );

        // The instant path snaps this rig, the fields of view, and the main camera's angle and
        // offset, then clears moving at once instead of waiting for MoveComplete.
        if (instant)
        {
            transform.position = camFollowObject.transform.position;
            transform.rotation = camFollowObject.transform.rotation;
            this.mainCam.fieldOfView = node.initialZoom;
            this.worldSpaceUICam.fieldOfView = node.initialZoom;
            this.photoCam.fieldOfView = node.initialZoom;
            mainCam.transform.localEulerAngles = new Vector3(node.cameraAngle, 180, 0);
            mainCam.transform.localPosition = new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance);
            moving = false;

            if( cameraNode.cameraType != CameraNode.CameraNodeTypes.Pan )
            {
                HouseController.Instance.HideFurnitureOutsideRoom( HouseController.Instance.CurrentRoom );
                HouseController.Instance.HideCatsOutsideRoom( HouseController.Instance.CurrentRoom );
            }
        }
        else
        {
            // Animated changes tween the photo, world-space UI and main cameras to the node's
            // initialZoom over 0.5 seconds.
            this.photoCam.DOFieldOfView( node.initialZoom, 0.5f );
            this.worldSpaceUICam.DOFieldOfView( node.initialZoom, 0.5f );
            this.mainCam.DOFieldOfView( node.initialZoom, 0.5f );

            if ( cameraNode.cameraType == CameraNode.CameraNodeTypes.Room )
            {
                // The remembered pose is used only when its x position or pitch differs from the
                // new room node.
                if ( (previousRoomPosition.x != node.transform.localPosition.x || previousCameraAngle.x != node.cameraAngle))
                {
                    if ( samePreviousRoom )
                    {
                        // Test if the positions differ and if they exceed the bounding box of the room
                        if( this.previousRoomPosition.x > node.transform.position.x + node.Bounds.extents.x
                            || this.previousRoomPosition.x < node.transform.position.x - node.Bounds.extents.x
                            || this.previousRoomPosition.y > node.transform.position.y + node.Bounds.extents.y
                            || this.previousRoomPosition.y < node.transform.position.y - node.Bounds.extents.y
                            || this.previousRoomPosition.z > node.transform.position.z + node.Bounds.extents.z
                            || this.previousRoomPosition.z < node.transform.position.z - node.Bounds.extents.z)
                        {
                            // The remembered position lies outside the node's bounds box around
                            // the node's position, so the follow object stays at the node and only
                            // the camera offset and pitch tween. Example: node at x 0 with
                            // extents.x 5 and a remembered x of 7 counts as outside.
                            mainCam.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance), 0.5f).OnComplete(() => { MoveComplete(); });
                            if(this.previousCameraAngle.x != node.cameraAngle && samePreviousRoom == true)
                            {
                                // The follow object also turns back to the remembered angles when
                                // the remembered pitch differs from the node's.
                                camFollowObject.transform.DOLocalRotate(new Vector3(previousCameraAngle.x, previousCameraAngle.y, previousCameraAngle.z), 0.5f, RotateMode.Fast);
                                mainCam.transform.DOLocalRotate(new Vector3(node.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);
                            }
                            else
                            {
                                mainCam.transform.DOLocalRotate(new Vector3(node.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);
                            }
                        }
                        else
                        {
                            mainCam.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance), 0.5f).OnComplete(() => { MoveComplete(); });
                            // Inside the bounds, the follow object tweens back to the remembered
                            // position. Both move tweens call MoveComplete, so it runs twice in
                            // this branch.
                            camFollowObject.transform.DOLocalMove(new Vector3(previousRoomPosition.x, previousRoomPosition.y, previousRoomPosition.z), 0.5f).OnComplete(() => { MoveComplete(); });
                            if (this.previousCameraAngle.x != node.cameraAngle && samePreviousRoom == true)
                            {
                                camFollowObject.transform.DOLocalRotate(new Vector3(previousCameraAngle.x, previousCameraAngle.y, previousCameraAngle.z), 0.5f, RotateMode.Fast);
                                mainCam.transform.DOLocalRotate(new Vector3(node.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);
                            }
                            else
                            {
                                mainCam.transform.DOLocalRotate(new Vector3(node.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);
                            }
                        }

                        // After returning, the remembered state is reset to this node, so the next
                        // return starts fresh.
                        this.previousRoomPosition = node.transform.position;
                        this.previousCameraAngle.x = node.cameraAngle;
                        this.previousCameraAngle.y = 0;
                        this.previousCameraAngle.z = 0;
                    }
                    else
                    {
                        // When entering a random room after the first EnterRoomCam(), HOME room, the ChapterRoom EnterRoomCam().
                        mainCam.transform.DOLocalRotate( new Vector3( node.cameraAngle, 180, 0 ), 0.5f, RotateMode.Fast );
                        // Only the main camera tweens here, and the remembered pose is overwritten
                        // with the new node's.
                        mainCam.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance), 0.5f).OnComplete(() => { MoveComplete(); });

                        // Reset if the user didn't come from the same room.
                        this.previousRoomPosition = node.transform.position;
                        this.previousCameraAngle.x = node.cameraAngle;
                        this.previousCameraAngle.y = 0;
                        this.previousCameraAngle.z = 0;
                    }
                }
                else
                {
                    // The remembered pose matches the node, so the camera tweens normally and
                    // keeps that pose unless the room changed.
                    mainCam.transform.DOLocalRotate(new Vector3(node.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);
                    mainCam.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance), 0.5f).OnComplete(() => { MoveComplete(); });

                    if( !samePreviousRoom )
                    {
                        // Reset if the user didn't come from the same room.
                        this.previousRoomPosition = node.transform.position;
                        this.previousCameraAngle.x = node.cameraAngle;
                        this.previousCameraAngle.y = 0;
                        this.previousCameraAngle.z = 0;
                    }
                }
            }
            else
            {
                //This occurs when entering the Pan view and entering rooms.
                mainCam.transform.DOLocalRotate(new Vector3(node.cameraAngle, 180, 0), 0.5f, RotateMode.Fast);
                // Pan, kitty and placement nodes all use this plain tween of the main camera's
                // angle, height and distance.
                mainCam.transform.DOLocalMove(new Vector3(mainCam.transform.localPosition.x, node.cameraHeight, node.cameraDistance), 0.5f).OnComplete(() => { MoveComplete(); });

                if( !samePreviousRoom )
                {
                    // Reset if the user didn't come from the same room.
                    this.previousRoomPosition = node.transform.position;
                    this.previousCameraAngle.x = node.cameraAngle;
                    this.previousCameraAngle.y = 0;
                    this.previousCameraAngle.z = 0;
                }
            }
        }

        // Wall-hiding values switch at once in both the instant and animated paths.
        hideWalls.SphereRadius = node.wallHideWidth;
        hideWalls.ProjectionDistance = node.wallHideDepth;
    }

    // Moving from wide to tight panning is wide to tight, while the reverse is tight to wide.
    private void PlayCameraChangeSound( CameraNode beforeNode, CameraNode afterNode )
    {
        // Nothing plays on the first node or when either node is missing.
        if( beforeNode == null || afterNode == null )
            return;

        switch( beforeNode.cameraType )
        {
            case CameraNode.CameraNodeTypes.Kitty:
            {
                // Leaving a kitty view zooms out; moving from one kitty to another is silent.
                if( afterNode.cameraType != CameraNode.CameraNodeTypes.Kitty )
                {
                    MKAudioManager.Play( zoomOutSoundName, Utils.SoundLibraries.Sounds );
                }
                break;
            }
            case CameraNode.CameraNodeTypes.Room:
            {
                // From a room, going to a kitty zooms in, and any other target zooms out,
                // including another room or pan view.
                if( afterNode.cameraType == CameraNode.CameraNodeTypes.Kitty )
                {
                    MKAudioManager.Play( zoomInSoundName, Utils.SoundLibraries.Sounds );
                }
                else
                {
                    MKAudioManager.Play( zoomOutSoundName, Utils.SoundLibraries.Sounds );    
                }
                break;
            }
            case CameraNode.CameraNodeTypes.Pan:
            {
                // From pan view, every non-pan target zooms in; a pan-to-pan change is silent, as
                // is any change that starts from a placement node.
                if( afterNode.cameraType != CameraNode.CameraNodeTypes.Pan )
                { 
                    MKAudioManager.Play( zoomInSoundName, Utils.SoundLibraries.Sounds );    
                }
                break;
            }
        }
    }

    private void MoveComplete()
    {
        // Runs once for each finished move tween that registered it, so it can run twice for one
        // transition.
        moving = false;
        // Outside pan view, content and info panels outside the current room are hidden once the
        // camera arrives.
        if( cameraNode.cameraType != CameraNode.CameraNodeTypes.Pan )
        {
            HouseController.Instance.HideFurnitureOutsideRoom( HouseController.Instance.CurrentRoom );
            HouseController.Instance.HideCatsOutsideRoom( HouseController.Instance.CurrentRoom );

            HouseController.Instance.DisableInfoPanelsOutsideRoom( HouseController.Instance.CurrentRoom );
        }
    }

    /// <summary>
    /// Causes the default camera node to go back to its original position.
    /// </summary>
    public void ResetDefaultCamNodePosition()
    {
        // Undoes SetPassiveCamPosition and kitty-cam changes to the pan node. The camera does not
        // move until the pan node is entered again.
        defaultPanNode.cameraPosition.position = this.defaultCamNodeResetPos;
    }

    /// <summary>
    /// Forces the camera to rotate to match the passed in "eulerAngle" parameter.
    /// </summary>
    /// <param name="eulerAngle"></param>
    public void ForceCameraYRotation( float eulerAngle )
    {
        // Uses the same clamp as the rotation gesture, with the current node's limit, but does not
        // fire the CameraRotated moment.
        camFollowObject.localEulerAngles = new Vector3( camFollowObject.eulerAngles.x, MKExtensions.ClampAngle( eulerAngle, -cameraNode.rotationLimit, cameraNode.rotationLimit ), camFollowObject.eulerAngles.z );
    }

    /// <summary>
    /// Forces the camera to zoom to match the passed in "fieldOfView" parameter.
    /// </summary>
    /// <param name="fieldOfView"></param>
    public void ForceCameraZoom( float fieldOfView )
    {
        // SetUpdate(true) runs the 0.3-second tween on unscaled time, so it still plays while the
        // game is paused. The photo and UI cameras are left unchanged.
        this.mainCam.DOFieldOfView( fieldOfView, 0.3f ).SetUpdate( true );
    
        this.worldSpaceUICam.DOFieldOfView( fieldOfView, 0.3f ).SetUpdate( true );
    }

    public void SetForceRoomSelection( string roomId )
    {
        // A null or empty id lifts the restriction that EnterRoomCam applies.
        this.forceRoomSelect = roomId;
    }
    #endregion

    #region Memory Management
    protected void OnDestroy()
    {
        // Clears TouchKit's gesture recognizers when this camera is destroyed, since the handlers
        // registered in Awake use this instance's fields.
        TouchKit.removeAllGestureRecognizers();
    }
    #endregion
}
