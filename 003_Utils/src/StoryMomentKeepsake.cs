/*
 * Story moment that moves the camera to a fixed view of the living room and makes the keepsake
 * suitcase shake, with a tap hand over it. The moment completes once the collectable info panel
 * reports completion, or right away if the room has no suitcase. The hand is removed both when the
 * moment triggers and when completion starts.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentKeepsake")]
public class StoryMomentKeepsake : StoryMoment
{
    TutorialHand tutorialHand;
    
    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;
        
        base.PrepareMoment();

        // Go to living room
        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        MasterCamera.Instance.EnterRoomCam(room, true);
        // The yaw is forced to 0 and the zoom to 27, so the view is the same however the camera
        // was left.
        MasterCamera.Instance.ForceCameraYRotation(0);
        MasterCamera.Instance.ForceCameraZoom(27);
        
        Singleton<PanelManager>.Instance.GetPanel<CollectableInfoPanel>().HighlightClose();
        
        StoryMomentManager.Instance.StartCoroutine(ShakeSuitcaseIE());
    }

    private IEnumerator ShakeSuitcaseIE()
    {
        // Waits 0.3 real seconds after preparation, then looks the room up again.
        yield return new WaitForSecondsRealtime(0.3f);
        
        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        // Make the keepsake suitcase prefab shake
        if (room.KeepsakeSuitcase != null)
        {
            room.KeepsakeSuitcase.Shake = true;
            CollectableInfoPanel collectPanel = Singleton<PanelManager>.Instance.GetPanel<CollectableInfoPanel>();

            // The panel's completion callback starts the delayed completion on HouseController
            // with a 0.1 second delay.
            collectPanel.SetCompletionDelegate(() =>
            {
                HouseController.Instance.StartCoroutine(DelayTriggerComplete(0.1f));
            });
            
            // Play finger tap on 3D world.
            tutorialHand = PawManager.Instance.PlayTapHandInWorld(room.KeepsakeAnchor, 0f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        }
        else
        {
            TriggerComplete();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Ticks the reminder and removes the hand, waits one real second, hides the reminder, then
    /// waits the delay minus one. With the default of 3 that is 2 more seconds. With 0.1 the second
    /// wait is -0.9 and adds no time, so completion comes about one second after the panel's
    /// callback.
    /// </summary>
    private IEnumerator DelayTriggerComplete(float delay = 3)
    {
        SetReminderTick(true);

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
        
        yield return new WaitForSecondsRealtime(1f);
        
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(false);
        
        yield return new WaitForSecondsRealtime(delay - 1f);
        
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
