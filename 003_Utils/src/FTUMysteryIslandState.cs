/*
 * Introduces Mystery Island once the terraced garden room looked up on Enter has been renovated.
 * Each Execute first leaves for FTUWaitingState if the feature is done. Otherwise it checks a
 * chain of conditions and starts a 0.5 s realtime coroutine on HouseController, which triggers the
 * MysteryIsland group and its MI1 moment.
 */
using System.Collections;
using UnityEngine;
using TorvaRa;

public class FTUMysteryIslandState : State
{
    /// <summary>
    /// Resolved on Enter; if the lookup gives null, Execute never tries the introduction.
    /// </summary>
    private RoomManager ftuRoom;
    /// <summary>
    /// Set before the coroutine starts and cleared after it fires, so Execute cannot start a second
    /// delayed trigger in the meantime.
    /// </summary>
    private bool isIntroducingMysteryIsland;


    /// <summary>
    /// False while the room selector panel is active in the hierarchy or the camera is in room
    /// view.
    /// </summary>
    bool IsStoryMomentAvailable { get { return !Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>().gameObject.activeInHierarchy && !(MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room); } }
    #region Introduce Mystery Island
    IEnumerator TriggerMysteryIslandGroup(float delay = 0.50f)
    {
        // A realtime wait, so a timeScale of zero does not hold back the trigger.
        yield return new WaitForSecondsRealtime(delay);
        StoryMomentManager.Instance.TriggerGroup(StoryMomentManager.MomentGroupTriggers.MysteryIsland, true);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI1_Introduction, true);
        isIntroducingMysteryIsland = false;
    }
    void TryIntroducingMysteryIsland()
    {
        if (!isIntroducingMysteryIsland && // a delayed introduction is not already pending
            StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() == true && // is in free play, or completed FTU story moment flow
            PlayerLevel.Instance.LevelUpPanelShown && // reached level up
            IsStoryMomentAvailable && // story panel is triggered in a non disruptive way
            PlayerLevel.Instance.Level.Value >= PlayerDataManager.Instance.FTU.LevelToShowMysteryIslandStoryMoment && // compare the level to show mystery island
            !StoryMomentManager.Instance.ContinueCurrentGroup(true) && // Well we are free to do it!
            MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
        {
            isIntroducingMysteryIsland = true;
            HouseController.Instance.StartCoroutine(TriggerMysteryIslandGroup(0.50f));
        }
    }
    #endregion
    public FTUMysteryIslandState()
    {

    }

    public override void Enter()
    {
        this.ftuRoom = HouseController.Instance.GetRoom(HouseController.Instance.TerracedGardenFY02Identifier);
    }

    public override void Execute()
    {
        if (StoryMomentManager.Instance.HasCompletedMysteryIsland)
        {
            Exit();
            return;
        }
        if(ftuRoom != null && HouseController.Instance.RoomsRenovated.Contains(this.ftuRoom))
        {
            TryIntroducingMysteryIsland();
        }
    }

    public override void Exit()
    {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
}
