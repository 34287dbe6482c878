/*
 * A tutorial step that asks the player to open kitty cam on a particular cat in a named room.
 * PrepareMoment picks the first non-hero kitty there as the target, enters the room camera, and
 * after two seconds spawns a floating popup above that kitty. On trigger, the moment completes if
 * kitty cam shows the target. Otherwise it waits to the end of the frame and sends the camera back
 * to the room, so the player has to try again.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentEnterKittyCam", fileName = "New Moment.asset")]
public class StoryMomentEnterKittyCam : StoryMoment
{
    [SerializeField] private GameObject tutorialPopupPrefab;
    
    private TutorialFloatingImageSwap popup;
    private RoomManager targetRoom;
    private KittyController targetCat;
    private Coroutine handCoroutine;

    /// <summary>
    /// Passed to HouseController.GetRoom to find the room whose kitties are searched.
    /// </summary>
    [SerializeField] private string targetRoomName;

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

        targetRoom = HouseController.Instance.GetRoom(targetRoomName);

        // targetCat stays null if every kitty in the room is a hero cat.
        foreach (var t in targetRoom.RoomKitties.KittiesInRoom)
        {
            if (!t.IsHeroCat)
            {
                targetCat = t;
                break;
            }
        }
        
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(targetRoom);
        }

        handCoroutine = StoryMomentManager.Instance.StartCoroutine(DelayHand());
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        if (MasterCamera.Instance.CurrentKittyCamKitty == targetCat)
        {
            TriggerComplete();
        }
        else
        {
            // Re-entering the room cam is put off to the end of the frame rather than done inside
            // the trigger call.
            StoryMomentManager.Instance.StartCoroutine(DelayReturnToRoomOnWrongCat());
        }
    }

    private IEnumerator DelayReturnToRoomOnWrongCat()
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterRoomCam(targetRoom);
    }

    protected override void TriggerComplete()
    {
        // The hand coroutine is stopped so the popup is not spawned after completion. A popup that
        // already exists is hidden and then destroys itself.
        base.TriggerComplete();

        if (handCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(handCoroutine);
        }

        if (popup != null)
        {
            popup.Hide();
        }
    }

    private IEnumerator DelayHand()
    {
        yield return new WaitForSeconds(2f);

        // The popup is placed half a unit below the kitty's follow target and parented to it, so
        // it moves with the kitty.
        var popupGo = Instantiate(tutorialPopupPrefab,
            targetCat.KittyFollowTarget.position + new Vector3(0f, -0.5f, 0f), Quaternion.identity,
            targetCat.KittyFollowTarget);
        
        popup = popupGo.GetComponent<TutorialFloatingImageSwap>();
    }
}
