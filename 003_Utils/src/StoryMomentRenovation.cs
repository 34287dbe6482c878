using UnityEngine;
using System.Collections;
using TorvaRa.Quests;

/// <summary>
/// First Renovation.  Triggers dialogue.
/// </summary>
[CreateAssetMenuAttribute(menuName = "KittyKeeper/StoryMoments/StoryMomentRenovation", fileName = "New Moment First Renovation.asset")]
public class StoryMomentRenovation : StoryMomentDialogue
{
    /// <summary>
    /// Renovation tutorial; also reconciles progress after a restart when renovation already began
    /// or finished.
    /// </summary>
    [SerializeField] string roomID;
    [SerializeField] DialogueComponent[] dialogueRenovationStarted = null;

    RoomManager room = null;
    public RoomManager Room
    {
        get
        {
            // Looked up lazily and cached, so a missing room is searched again on each access.
            if (room == null)
                room = HouseController.Instance.GetRoom(roomID);
            return room;
        }
    }

    public override void SetReminder() { }
    public override void SetTick() { }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        //Don't do anything if its already prepared
        if (prepared) return;

        base.PrepareMoment();

        //Set the reminder
        SetReminderText(GetReminderText(0));
        SetReminderTick(false);

        //Buttons were set to be locked by default in story moment data "momentStatesAtStart"

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan)
            MasterCamera.Instance.ReturnToPan();

        // Attached before a completion below can remove it; removed in TriggerComplete.
        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().RenoStartedDelegate += RenovationStarted;

        if (firstMomentAfterRestart)
        {
            // Room already renovated: the renovation quest is finished by hand and the step
            // completes at once.
            if (momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovated && HouseController.Instance.IsRoomRenovated(roomID))
            {
                //RenovateRoomQuest does not get finished
                IQuest quest = Singleton<KittyQuestManager>.Instance.Quests.GetQuest(0);
                if (quest != null)
                {
                    KittyQuest kittyQuest = quest as KittyQuest;
                    if (kittyQuest is RenovateRoomQuestFactory.RenovateRoomQuest)
                        (kittyQuest as RenovateRoomQuestFactory.RenovateRoomQuest).ForceComplete();
                }

                //We can ignore beginning of renovation, as its already renovated.  quit while we are ahead!
                TriggerMoment();
            }
            else if (momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovated && !HouseController.Instance.IsRoomLocked(roomID) && HouseController.Instance.GetRenovationStartTime(roomID) != System.DateTime.MinValue)
            {
                RenovationStarted();
            }

            // For the started trigger, a nonzero start time means the goal was reached before the
            // restart.
            if (momentTrigger == StoryMomentManager.MomentTriggers.RoomRenovateStarted && HouseController.Instance.GetRenovationStartTime(roomID) != System.DateTime.MinValue)
            {
                TriggerMoment();
            }
        }

        // Runs even after TriggerMoment above, so camera and pulses are still set up on those
        // paths.
        MasterCamera.Instance.SetPassiveCamPosition(Room.RoomCameraNode.cameraPosition.position);

        //By this point the moment will always be active
        Room.RenovateInfo.PulseMainImage();

        //Show buy hand
        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().ShowBuyHand();
    }

    //Wait for renovation to start
    void RenovationStarted()
    {
        StoryMomentManager.Instance.StartCoroutine(RenovationStartedIE());
    }

    /// <summary>
    /// Each 0.5 s wait lets the previous UI change show before the next appears.
    /// </summary>
    IEnumerator RenovationStartedIE()
    {
        SetReminderTick(true);
        yield return new WaitForSeconds(0.5f);

        // Null or empty dialogue arrays are skipped without showing the panel.
        if (dialogueRenovationStarted != null && dialogueRenovationStarted.Length > 0)
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueRenovationStarted, null, true);

        yield return new WaitForSeconds(0.5f);

        //Show renovation room rush
        Room.RenovateInfo.PulseRush();
        SetReminderText(GetReminderText(0));
    }

    public override bool IsUIMoment()
    {
        return false;
    }

    /// <summary>
    /// A trigger that arrives while the dialogue panel is hidden leaves the moment open.
    /// </summary>
    public override void TriggerMoment()
    {
        base.TriggerMoment();

        //Only complete the moment while the dialogue panel is active
        if (Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().gameObject.activeSelf)
        {
            TriggerComplete();
        }
    }

    protected override void TriggerComplete()
    {
        SetReminderTick(true);

        Room.RenovateInfo.PulseRush(false);

        // The delegate is detached after base completion, so a start event during it could still
        // fire.
        base.TriggerComplete();

        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().RenoStartedDelegate -= RenovationStarted;
    }
}
