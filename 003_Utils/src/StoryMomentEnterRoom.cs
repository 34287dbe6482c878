/*
 * A tutorial step that steers the player from the pan view into one room. PrepareMoment returns
 * the camera to pan if needed. A frame later it forces room selection to roomId, moves the passive
 * camera to the room's camera node, and loops a world tap hand above the room's bounds centre.
 * TriggerMoment completes at once. With a positive delayComplete it instead removes the hand,
 * calls SetTick, optionally unlocks the shop button and gestures, waits out the delay and any item
 * edit mode, and then completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentZoomToRoom", fileName = "New Moment Dialogue.asset")]
public class StoryMomentEnterRoom : StoryMoment
{
    private TutorialHand tutorialHand;

    [SerializeField] private string roomId;
    [SerializeField] private float delayComplete;
    [SerializeField] private bool unlockFurnitureDuringDelay;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();
        
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan)
        {
            MasterCamera.Instance.ReturnToPan();
        }

        StoryMomentManager.Instance.StartCoroutine(MoveCameraToRoom());
    }

    private IEnumerator MoveCameraToRoom()
    {
        // The room setup runs at the end of the frame in which ReturnToPan was requested.
        yield return new WaitForEndOfFrame();
        var room = HouseController.Instance.GetRoom(roomId);
        // For an unknown roomId, there is no camera move and no hand, and the moment just waits
        // for its trigger.
        if (room != null)
        {
            MasterCamera.Instance.SetForceRoomSelection(roomId);
            MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
            
            // add hand in the center of the room
            var boxCollider = room.GetBounds();
            // The hand sits 3 units above the centre of the room's bounds.
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(boxCollider.center + new Vector3(0, 3f, 0f), 0f, 5f, false);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        if (delayComplete > 0f)
        {
            StoryMomentManager.Instance.StartCoroutine(DelayedComplete());
        }
        else
        {
            TriggerComplete();
        }
    }

    private IEnumerator DelayedComplete()
    {
        KillHand();
        SetTick();
        
        if (unlockFurnitureDuringDelay)
        {
            var hud = PanelManager.Instance.GetPanel<HUDPanel>();
            hud.UnlockButtons(new List<HUDPanel.Buttons> {HUDPanel.Buttons.Shop});
            UnlockAllGestures();
        }

        yield return new WaitForSecondsRealtime(delayComplete);

        // After the delay, polls each frame so that completion never happens while an item
        // placement edit mode is active.
        while (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
        {
            yield return null;
        }
        TriggerComplete();
    }

    private void KillHand()
    {
        // The null check and reset let KillHand run from DelayedComplete and again from
        // TriggerComplete without cleaning the same hand twice.
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }
    
    protected override void TriggerComplete()
    {
        KillHand();
        
        // This stops every coroutine running on the manager, including DelayedComplete and any
        // started by other moments, not just this moment's own.
        StoryMomentManager.Instance.StopAllCoroutines();
        base.TriggerComplete();
    }
}
