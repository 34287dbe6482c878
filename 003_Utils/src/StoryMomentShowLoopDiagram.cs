/*
 * UI moment that shows the game loop diagram after an optional dialogue. Preparing shows the
 * dialogue with ShowLoop as its completion callback, or calls ShowLoop directly when the dialogue
 * is null or empty. The triggered flag is reset on each preparation, so TriggerMoment completes
 * the moment once; further calls before the next preparation return without effect.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Game Loop.asset", menuName = "KittyKeeper/StoryMoments/MomentShowGameLoop")]
public class StoryMomentShowLoopDiagram : StoryMoment
{
    [SerializeField]
    private GameLoopPanel.GameLoop loopToShow;

    [SerializeField]
    protected DialoguePanel.DialogueCharacters dialogueCharacter;

    [SerializeField]
    protected DialogueComponent[] dialogue;

    public override bool IsUIMoment()
    {
        return true;
    }

    private bool triggered;

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(firstMomentAfterRestart);
        DialoguePanel dPanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        triggered = false;
        if (dialogue != null && dialogue.Length > 0)
        {
            dPanel.ShowDialogue(dialogueCharacter, dialogue, ShowLoop, false);
        }
        else
        {
            ShowLoop();
        }
    }

    public override void TriggerMoment()
    {
        if (triggered)
            return;

        base.TriggerMoment();
        TriggerComplete();
        triggered = true;
    }

    private void ShowLoop()
    {
        TorvaRa.MKLog.Log("ShowLoop called.", "cyan");

        GameLoopPanel glPanel = Singleton<PanelManager>.Instance.GetPanel<GameLoopPanel>();
        glPanel.ShowWithGameLoop(loopToShow);
    }
}
