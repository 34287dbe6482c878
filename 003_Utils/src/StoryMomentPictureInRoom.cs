/*
 * A picture moment that switches to the living room's room camera while preparing, unless a room
 * camera is already active.
 */
using UnityEngine;

public class StoryMomentPictureInRoom : StoryMomentPicture
{
	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		//Don't do anything if its already prepared
		if (prepared) return;

		base.PrepareMoment();

		if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
			MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier), true);
	}
}
