/*
 * Moves the camera to the configured cat. Outside room view it first enters the cat's room, then
 * it enters kitty cam on the cat found in the house. Triggering completes the moment at once.
 */
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Introduce Cat.asset", menuName = "KittyKeeper/StoryMoments/MomentIntroduceCat")]
public class StoryMomentIntroduceCat: StoryMoment
{
    [SerializeField]
    string catId;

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
        // The room number comes from the kitty item's attributes and is used only when the camera
        // is not already in room view.
        KittyItem kitty = KittyManager.Instance.GetKittyItem(catId);
        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(kitty.Attributes.roomNumber), true);
        }
        GameObject kittyGO = HouseController.Instance.FindCatInRooms(catId);
        MasterCamera.Instance.EnterKittyCam(kittyGO.transform.GetComponent<KittyController>());
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
