/*
 * Teaches opening a cat's menu. PrepareMoment picks the first non-hero cat in the named room,
 * enters the kitty camera on it, locks the player there, and starts a coroutine that attaches a
 * tutorial popup to the cat after half a second. A trigger completes the moment only when the
 * kitty camera is on that cat; for any other cat, the room camera is restored one frame later.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "KittyKeeper/StoryMoments/MomentOpenKittyMenu", fileName = "New Moment.asset")]
public class StoryMomentOpenKittyMenu : StoryMoment
{
    [SerializeField] GameObject tutorialPopupPrefab;
    TutorialFloatingImageSwap popup;

    [SerializeField] string targetRoomName;
    RoomManager targetRoom;
    KittyController targetCat;
    Coroutine handCoroutine;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;

        base.PrepareMoment();
        targetRoom = HouseController.Instance.GetRoom(targetRoomName);

        //Kitty cam
        foreach (KittyController cat in targetRoom.RoomKitties.KittiesInRoom)
        {
            if (cat.IsHeroCat) continue;

            targetCat = cat;
            break;
        }
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty)
            MasterCamera.Instance.EnterKittyCam(targetCat);

        MasterCamera.Instance.LockPlayerInKitty = true;

        //Show the hand
	    handCoroutine = StoryMomentManager.Instance.StartCoroutine(DelayHand());
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        // Compares against the cat chosen in PrepareMoment; any other cat sends the player back to
        // the room view.
        if (MasterCamera.Instance.CurrentKittyCamKitty == targetCat)
            TriggerComplete();
        else
            StoryMomentManager.Instance.StartCoroutine(DelayReturnToRoomOnWrongCat());
    }

	IEnumerator DelayReturnToRoomOnWrongCat()
	{
		yield return new WaitForEndOfFrame();
		MasterCamera.Instance.EnterRoomCam(targetRoom);
	}

	protected override void TriggerComplete()
    {
        base.TriggerComplete();

        // Stops the delayed popup if it hasn't spawned yet; if it has, the popup is hidden below.
        if (handCoroutine != null)
            StoryMomentManager.Instance.StopCoroutine(handCoroutine);

        MasterCamera.Instance.LockPlayerInKitty = false;

        //Destroy the image if its still around!
        if (popup != null)
            popup.Hide();
    }

    IEnumerator DelayHand()
    {
        yield return new WaitForSeconds(0.5f);

        // Parented to the cat's follow target, 0.2 units below it, so the popup moves with the
        // cat.
        GameObject popupGo = MonoBehaviour.Instantiate(tutorialPopupPrefab, targetCat.KittyFollowTarget.position + new Vector3(0, -0.2f, 0f), Quaternion.identity, targetCat.KittyFollowTarget);
        popup = popupGo.GetComponent<TutorialFloatingImageSwap>();
    }
}
