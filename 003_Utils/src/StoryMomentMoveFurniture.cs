/*
 * Guides the player through moving one piece of furniture in a chosen room. PrepareMoment
 * subscribes to the placement system's edit-mode and furniture-moved events, disables dragging and
 * colliders on the cats in the room, shows a world-space tap hand, switches to the room camera and
 * shows the opening dialogue. Each event handler unsubscribes itself the first time it runs and
 * moves the reminder text on, from index 0 to 1 and then 2. TriggerComplete removes the hand,
 * clears the reminder and re-enables the cats in the room that PrepareMoment stored in
 * currentRoom.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentFTUMoveFurniture")]
public class StoryMomentMoveFurniture : StoryMoment
{
    /// <summary>
    /// Created in PrepareMoment, then released through PawManager and set back to null in
    /// TriggerComplete.
    /// </summary>
    TutorialHand tutorialHand = null;
    Transform furnitureTransform = null;
    Coroutine handCoroutine = null;

    [SerializeField] string targetRoomId;
    [SerializeField] string targetFurnitureId;
    [SerializeField] DialogueComponent firstDialogue = null;
    /// <summary>
    /// Kept from PrepareMoment so TriggerComplete restores the cats of the same room; cleared
    /// afterwards.
    /// </summary>
    RoomManager currentRoom = null;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        //Don't do anything if its already prepared
        if (prepared) return;

        base.PrepareMoment();

        //Register for events
        ItemPlacement.Instance.onEditModeEntered += EnteredEditMode;
        // Both handlers remove themselves when they fire, so each tutorial step reacts only once.
        ItemPlacement.Instance.onFurnitureMoved += FurnitureMoved;

        //Get the room
        var room = HouseController.Instance.GetRoom(targetRoomId);
        currentRoom = room;

        //Get cats in the room, and disable their drag script
        DisableAllCats(currentRoom);

        //Show the hand :)
        tutorialHand = PawManager.Instance.PlayTapHandInWorld(room.GetBounds().center + new Vector3(-1f, 0.5f, 1f), 1f, 1.5f, targetFurnitureId == "00007a");
        tutorialHand.TapHoldTime = 1.25f;

        //Enter room cam
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
            MasterCamera.Instance.EnterRoomCam(room);

        //Show the intro dialogue
        if (firstDialogue.HasText)
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogue);

        // Index 0 is the opening reminder; EnteredEditModeIE sets index 1 and FurnitureMoved sets
        // index 2.
        SetReminderText(GetReminderText(0));
    }

    void EnteredEditMode()
    {
        //unregister
        ItemPlacement.Instance.onEditModeEntered -= EnteredEditMode;

        // The coroutine runs on the manager, because this moment is a ScriptableObject asset and
        // cannot start coroutines itself.
        StoryMomentManager.Instance.StartCoroutine(EnteredEditModeIE());
    }

    System.Collections.IEnumerator EnteredEditModeIE()
    {
        if (tutorialHand != null)
            tutorialHand.ForceHide();

        //Set the new reminder text
        SetReminderTick(true);

        //Need to wait a frame for this to be correct
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        SetReminderText(GetReminderText(1));

        //Disable all buttons other than rotate/move when in edit mode and not moving
        HUDPanel hud = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
        // Only the furniture confirm button is switched off here, while the player is in edit mode
        // and hasn't moved anything yet.
        hud.FurnitureConfirmButton.Interactable = false;
    }

    void FurnitureMoved()
    {
        //unregister
        ItemPlacement.Instance.onFurnitureMoved -= FurnitureMoved;

        //update the reminder text
        SetReminderTick(true);
        SetReminderText(GetReminderText(2));

        //Show the hand on done
        ItemPlacement.Instance.ShowHandOnDone = true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }

        if (tutorialHand != null)
            tutorialHand.ForceHide();

        SetReminderTick(true);
        SetReminderText(string.Empty);
        // Clears the done-button hand flag that FurnitureMoved turned on.
        ItemPlacement.Instance.ShowHandOnDone = false;

        //Bring all the cats back and enable the drag on them
        RestoreAllCats(currentRoom);
        currentRoom = null;


        base.TriggerComplete();
    }

    public override void SetReminder()
    {
    }

    /// <summary>
    /// For every non-null cat listed in the room, turns off its DragKitty and the first Collider
    /// found on it or its children, so the cats can't be dragged or picked during the move. A null
    /// room does nothing.
    /// </summary>
    private void DisableAllCats(RoomManager room)
    {
        if (room != null)
        {
            var kitties = room.RoomKitties.KittiesInRoom;

            for (int i = 0; i < kitties.Count; i++)
            {
                var cat = kitties[i];

                if (cat == null) continue;

                cat.GetComponent<DragKitty>().enabled = false;
                cat.GetComponentInChildren<Collider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Reverses DisableAllCats for the cats listed in the room at this moment. A null room does
    /// nothing, which is the case once currentRoom has been cleared.
    /// </summary>
    private void RestoreAllCats(RoomManager room)
    {
        if (room != null)
        {
            var kitties = room.RoomKitties.KittiesInRoom;

            for (int i = 0; i < kitties.Count; i++)
            {
                var cat = kitties[i];

                if (cat == null) continue;

                cat.GetComponent<DragKitty>().enabled = true;
                cat.GetComponentInChildren<Collider>().enabled = true;
            }
        }
    }
}
