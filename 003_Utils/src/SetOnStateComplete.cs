/*
 * Plain serializable data with no behaviour, describing settings applied when a state completes.
 * It holds booleans named for locks to release, gestures, buttons and interactions to unlock, and
 * buttons to show, along with a selected room name, a quest factory to force and a camera-focus
 * flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SetOnStateComplete
{
    public bool cleanUpTutorialRoom;
    public bool unlockTutorialRoomButtons;
    public bool unlockAllGestures;
    public bool disableLockInRoom;
    public bool disableLockInPan;
    public bool disableLockKittyDrag;
    public bool disableLockKittyTap;
    public bool disableLockFurnitureRemoval;
    public bool disableLockFurnitureDone;
    public bool disableLockFurnitureEditing;
    public bool disableLockAllButtons;
    public bool disablelockQuestCells;
    public bool ShowAllButtons;
    public bool disableLockKittyVisits;

    public bool disableLockKittyInfo;

    public bool disableMapLock;
    public bool disableLockPhoto;
    public bool unlockRandomInteractions;
    public bool unlockInteractionOnPlacement;
    public string selectedRoom;
    public KittyQuestFactory forceKittyQuestOnComplete;
    public bool disableFocusCameraOnRoom;
}
