/*
 * A story moment asset that plays a character dialogue through the DialoguePanel and completes
 * when the panel calls back. If no panel exists, it completes at once. For the moment id
 * "IntroFreeplayToLevel6", completion also initialises MinoLioInitializeState before the base
 * completion runs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentDialogue")]
public class StoryMomentDialogue : StoryMoment
{
    [SerializeField]
    protected DialoguePanel.DialogueCharacters dialogueCharacter;

    [SerializeField]
    protected DialogueComponent[] dialogue;
    
    public override bool IsUIMoment()
    {
        return true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        MKLog.Log($"Trigger dialogue moment: ({Time.frameCount}){this.name}");
        DialoguePanel dialogueBox = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        if (dialogueBox != null)
        {
            // Modality comes from the first component, so the dialogue array must hold at least
            // one entry.
            dialogueBox.ShowDialogue(dialogueCharacter, dialogue, TriggerComplete, dialogue[0].modal);
        }
        else
        {
            MKLog.Log("DialoguePanel not found, triggering complete early.", "green");
            TriggerComplete();
        }
    }

    protected override void TriggerComplete()
    {
        if(MomentId == "IntroFreeplayToLevel6") // This is the moment when the Free Play tutorial is finished. 
        {
            MinoLioInitializeState.InitOnDemand();
        }
		
		// Logs the frame number so completion can be matched with the trigger log above.
		Debug.LogFormat("StoryMomentDialogue TriggerComplete called {0} ", Time.frameCount);

        base.TriggerComplete();
    }

    public override void SetReminder()
    {       
    }
}
