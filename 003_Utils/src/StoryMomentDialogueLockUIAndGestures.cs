/// <summary>
/// A dialogue step that, on its first preparation, locks every gesture and every HUD button.
/// Nothing in this class unlocks them again, and TriggerComplete only defers to the base dialogue.
/// </summary>
public class StoryMomentDialogueLockUIAndGestures : StoryMomentDialogue
{
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment();

        LockAllGestures();
        
        var hud = PanelManager.Instance.GetPanel(typeof(HUDPanel)) as HUDPanel;
        hud.LockButtons(hud.AllButtons());
    }
    
    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
