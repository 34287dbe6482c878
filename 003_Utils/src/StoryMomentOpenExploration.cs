/*
 * Sets the camera on the first non-hero cat in a named room and forces that cat's menu into
 * exploration. PrepareMoment enters the kitty camera if it isn't active or if this is the first
 * moment after a restart, makes sure the cat menu popup exists, and locks the player in the kitty
 * camera. TriggerComplete removes that lock after the base completion has run.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "KittyKeeper/StoryMoments/MomentOpenKittyExploration", fileName = "New Moment.asset")]
public class StoryMomentOpenExploration : StoryMoment
{
    [SerializeField] string roomName;
    private RoomManager targetRoom;
    private KittyController targetCat;

	public override bool IsUIMoment()
    {
	    return false;
    }

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        //Don't do anything if its already prepared
        if (prepared) return;

        base.PrepareMoment();

        targetRoom = HouseController.Instance.GetRoom(roomName);

	    foreach (var kitty in targetRoom.RoomKitties.KittiesInRoom)
	    {
		    // Hero cats are skipped; the first other cat found is kept.
		    if (kitty.IsHeroCat) continue;
		    targetCat = kitty;
		    break;
	    }

	    if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty || firstMomentAfterRestart)
	    {
		    MasterCamera.Instance.EnterKittyCam(targetCat.GetComponentInChildren<KittyController>());
		    targetCat.ShowCatMenu();
	    }

	    if (targetCat.CatMenuPopup == null)
	    {
		    targetCat.ShowCatMenu();
	    }

	    targetCat.CatMenuPopup.ForceExploration();
	    MasterCamera.Instance.LockPlayerInKitty = true;
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();
		TriggerComplete();
	}

	protected override void TriggerComplete()
	{
		base.TriggerComplete();
		MasterCamera.Instance.LockPlayerInKitty = false;
	}
}
