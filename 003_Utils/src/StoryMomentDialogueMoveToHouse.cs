/*
 * A dialogue step that hides the HUD buttons when prepared. When triggered, it turns on the living
 * room's renovation info and returns the camera to pan view. After 1.5 seconds of scaled time, it
 * shows its dialogue with TriggerComplete as the finish callback.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentDialogueMoveToHouse", fileName = "New Moment Dialogue.asset")]
public class StoryMomentDialogueMoveToHouse : StoryMomentDialogue
{
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();

        var hud = PanelManager.Instance.GetPanel(typeof(HUDPanel)) as HUDPanel;
        hud.HideButtons();
    }

    public override void TriggerMoment()
    {
        StoryMomentManager.Instance.StartCoroutine(FadeToHouseIE());
    }

    private IEnumerator FadeToHouseIE()
    {
        var playerHouseRoom = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        playerHouseRoom.RenovateInfo.gameObject.SetActive(true);
        MasterCamera.Instance.ReturnToPan();
        // WaitForSeconds uses scaled time, so a timeScale of zero holds back the dialogue.
        yield return new WaitForSeconds(1.5f);
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(dialogueCharacter, dialogue, TriggerComplete);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
    }
}
