/*
 * Plain serializable data with no behaviour, describing settings for the start of a state. It
 * holds booleans named for gesture, button, kitty, furniture, map and photo locks, hidden buttons,
 * prompts to ignore and quest unlocks, along with two quest factories to force, a HardwareLimits
 * entry whose max defaults to 99999, and a camera-focus flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SetOnStateInitialise
{
    public bool requiresTutorialRoom;
    public bool lockTutorialRoomButtons;
    public bool lockAllGestures;
    public bool lockInRoom;
    public bool lockInPan;
    public bool lockPan;
    public bool lockTap;
    public bool lockPinch;
    public bool lockRotate;
    public bool lockKittyDrag;
    public bool lockKittyTap;
    public bool lockFurnitureRemoval;
    public bool lockFurnitureDone;
    public bool lockFurnitureEditing;
    public bool lockAllButtons;
    public bool lockQuestCells;
    public bool lockPhotoButton;
    public bool hideAllButtons;
    public bool hideAllButtonPerminently;
    public bool lockSuitcaseTouch;
    public bool lockKittyVisits;
    public bool ignoreNextCatMenuShow;
    public bool lockKittyInfo;
    public bool lockMap;
    public bool unlockNormalQuests;
    public bool unlockNaturalLevelUp;
    public bool lockRandomInteractions;
    public bool lockInteractionOnPlacement;
    public bool ignoreRestoreReminderText;
    public KittyQuestFactory forceKittyQuestOnStart;
    public KittyQuestFactory forceNextKittyQuestOnStart;
    public HardwareLimits hardwareLimit;
    public bool enableFocusCameraOnRoom;
}
