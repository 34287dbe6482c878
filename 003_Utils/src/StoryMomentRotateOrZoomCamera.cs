using System.Collections;
using UnityEngine;

/// <summary>
/// Prompts the player to rotate or zoom the camera in the living room.
/// </summary>
[CreateAssetMenuAttribute(menuName = "KittyKeeper/StoryMoments/RotateOrZoomCamera", fileName = "New Moment Dialogue.asset")]
public class StoryMomentRotateOrZoomCamera : StoryMoment
{
	/// <summary>
	/// Shows a hint image beside the living room until the player rotates or zooms.
	/// </summary>
	[SerializeField] GameObject tutorialPopupPrefab;	
	TutorialFloatingImageSwap popup;

	public override bool IsUIMoment()
	{
		return false;
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		//Don't do anything if its already prepared
		if (prepared) return;

		base.PrepareMoment();

		//Start camera in the room cam
		RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
		if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
			MasterCamera.Instance.EnterRoomCam(room, true);

		//Show the images
		GameObject popupGo = MonoBehaviour.Instantiate(tutorialPopupPrefab, room.GetBounds().center + new Vector3(2f, 0, 0), Quaternion.identity, room.transform);
		popup = popupGo.GetComponent<TutorialFloatingImageSwap>();
	}

	public override void TriggerMoment()
	{
		// Hidden before completion; the 0.5 s real-time wait below lets it fade out first.
		popup.Hide();
		base.TriggerMoment();

		StoryMomentManager.Instance.StartCoroutine(WaitForHideThenComplete());
	}

	IEnumerator WaitForHideThenComplete()
	{
		yield return new WaitForSecondsRealtime(0.5f);
		TriggerComplete();
	}

	protected override void TriggerComplete()
	{
		base.TriggerComplete();
	}
}
