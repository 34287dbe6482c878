/*
 * A tutorial moment that leads the player to the collection. PrepareMoment unlocks and highlights
 * the MyStuff HUD button behind an overlay, points a hand at it, sets the first reminder text and
 * forces MyStuffPanel's collection button. TriggerMoment undoes the HUD highlight and overlay,
 * returns MyStuffPanel to normal, completes the moment, which removes the hand, and sets the
 * reminder tick. A separate chain starts at CollectionPanelOpened. It shows the first dialogue,
 * waits two real seconds, then shows the second. After that it switches to the second reminder
 * text, moves the camera to the living room and places a world-space hand over it.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentViewCatCollection")]
public class StoryMomentViewCatCollection : StoryMoment
{
    [SerializeField]
    private DialogueComponent[] firstDialogueComponent;
    [SerializeField]
    private DialogueComponent[] secondDialogueComponent;

    // Get controlled by Hand
    private TutorialHand tutorialHand;
    private Coroutine handCoroutine;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void SetReminder()
    {
    }

    public override void SetTick()
    {
    }


    #region Moment Trigger Methods

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // Returning once prepared avoids stacking a second hand and repeating the HUD setup. The
        // base call below gets the default false, not firstMomentAfterRestart.
        if (prepared)
            return;

        base.PrepareMoment();

        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(true);
        hudPanel.ShowOverlay(true);

        // Do Animations
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.MyStuff));
        tutorialHand.LoopDelay = 1.5f;

        SetReminderText(GetReminderText(0));

        MyStuffPanel myStuffPanel = (MyStuffPanel)PanelManager.Instance.GetPanel(typeof(MyStuffPanel));
        myStuffPanel.ForceCollectionButton();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(false);
        hudPanel.ShowOverlay(false);

        // Get MyStuff Panel and prepare for normal usage
        MyStuffPanel myStuffPanel = (MyStuffPanel)PanelManager.Instance.GetPanel(typeof(MyStuffPanel));
        myStuffPanel.ReturnToNormal();
        // TriggerComplete removes the hand before the base completion runs, and the reminder tick
        // is set after that.
        TriggerComplete();

        SetReminderTick(true);
    }

    private void CollectionPanelOpened()
    {
        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogueComponent, FirstDialogueClosed);
    }

    private void FirstDialogueClosed()
    {
        // The coroutine runs on StoryMomentManager because StartCoroutine needs a MonoBehaviour
        // host.
        StoryMomentManager.Instance.StartCoroutine(DelaySecondDialogue());
    }

    private System.Collections.IEnumerator DelaySecondDialogue()
    {
        // Real-time seconds, so the delay is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(2);
        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, secondDialogueComponent, SecondDialogueClosed);
    }

    private void SecondDialogueClosed()
    {
        SetReminderText(GetReminderText(1));

        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.ShowOverlay(false);

        // Point a hand to the main area
        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        // The camera moves to the living room before the hand is placed there.
        MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);

        // Stop the Hand
        KillHand();

        // Do Animations
        tutorialHand = PawManager.Instance.PlayTapHandInWorld(room.GetBounds().center + new Vector3(0, 3, 0), 0, 1, false);
        // The world-space hand sits 3 units above the centre of the living room's bounds.
        tutorialHand.LoopDelay = 1.5f;
    }

    protected override void TriggerComplete()
    {
        // The hand is removed before the base completion.
        KillHand();
        base.TriggerComplete();
    }

    private void KillHand()
    {
     // Turn off little hand
     if (tutorialHand != null)
     {
         PawManager.Instance.CleanupHand(tutorialHand, true);
         tutorialHand = null;
     }
    }

    #endregion
}
