/*
 * A dialogue tutorial step that brings the player to a level-up in the living room. PrepareMoment
 * either grants the XP still missing for the next level or flags the room's first kitty to level
 * up on its next interaction, switches to the room camera, and can lock the level-up panel for its
 * next showing. TriggerMoment shows the dialogue after two real-time seconds. TriggerComplete
 * starts a coroutine that waits for the level-up panel to be active before putting a tutorial hand
 * on its first cell.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentDialogueLevelUp", fileName = "New Moment.asset")]
public class StoryMomentDialogueLevelUp : StoryMomentDialogue
{
    [SerializeField] private bool forceLevelUpOnStartInsteadOfNextInteraction;
    [SerializeField] private bool lockdownLevelUpButtons;

    private Coroutine delayedCoroutine;

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();
        var room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        if (forceLevelUpOnStartInsteadOfNextInteraction)
        {
            // Worked example: needing 100 points with 60 XP gives 40, which becomes 80 when
            // HasXPDoubler is set.
            var next = PlayerLevel.Instance.PointsForNextLevel - (int)PlayerLevel.Instance.XP;

            if (PlayerLevel.Instance.HasXPDoubler)
            {
                next *= 2;
            }

            // award next level xp
            PlayerLevel.Instance.AddXP(next, PlayerLevel.XPSources.TutorialForceLevelUp, true);
        }
        else
        {
            // This path relies on the room's first kitty to produce the level-up.
            room.RoomKitties.KittiesInRoom[0].ForceLevelUpNextInteraction();
        }

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(room);
        }

        // On a restart, the first kitty is moved straight to the room's first loaded furniture,
        // but only when the room has any kitties.
        if (firstMomentAfterRestart) // move her right away
        {
            var setProp = room.GetLoadedFurniture()[0];
            if (room.RoomKitties.KittiesInRoom.Count > 0)
            {
                room.RoomKitties.KittiesInRoom[0].MoveToSetProp(setProp);
            }
        }

        if (lockdownLevelUpButtons)
        {
            var luPanel = PanelManager.Instance.GetPanel(typeof(LevelUpPanel)) as LevelUpPanel;
            luPanel.LockEverythingNextShow();
        }
    }

    public override void TriggerMoment()
    {
        if (delayedCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(delayedCoroutine);
        }

        TorvaRa.MKLog.Log("Trigger dialogue moment: (" + Time.time + ")" + name);

        // A null or empty dialogue skips the talking and completes immediately.
        if (dialogue != null && dialogue.Length > 0)
        {
            StoryMomentManager.Instance.StartCoroutine(ShowDialogue());
        }
        else
        {
            TriggerComplete();
        }
    }

    private IEnumerator ShowDialogue()
    {
        yield return new WaitForSecondsRealtime(2f);
        // TriggerComplete is passed as the dialogue's finish callback.
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(dialogueCharacter, dialogue, TriggerComplete, true);
    }

    protected override void TriggerComplete()
    {
        // The hand coroutine runs on the manager, so it outlives this completion call and waits
        // for the panel on its own.
        StoryMomentManager.Instance.StartCoroutine(DelayDisplayHand(PanelManager.Instance.GetPanel<LevelUpPanel>()));
        base.TriggerComplete();
    }

    private IEnumerator DelayDisplayHand(LevelUpPanel panel)
    {
        // Polls each frame, with no timeout, until the level-up panel is active in the hierarchy.
        while (!panel.gameObject.activeInHierarchy)
        {
            yield return null;
        }
        
        // Waits one more end of frame before placing the hand on the first cell.
        yield return new WaitForEndOfFrame();
        panel.SetFirstCellFtuHand();
    }
    
    public override void SetReminder()
    {
    }
}
