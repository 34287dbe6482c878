/*
 * Guides the player to the collection screen. After Jude's introduction dialogue, it locks every
 * HUD button except My Stuff, highlights that button with an overlay and a looping tap hand, and
 * forces MyStuffPanel to offer only its collection button. TriggerComplete reverses these steps,
 * removing the hand and restoring the HUD and MyStuffPanel.
 */
using TorvaRa;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentFullHouse")]
public class StoryMomentFullHouse : StoryMoment
{
    #region Properties
    public DialogueComponent[] dialogueIntroduction;
    public DialogueComponent[] dialogueInteraction;
    private TutorialHand paw;
    #endregion

    #region Methods
    public override bool IsUIMoment()
    { return true; }

    /// <summary>
    /// The parameter named prepared hides the inherited field, which is why the guard reads
    /// this.prepared.
    /// </summary>
    public override void PrepareMoment(bool prepared = false)
    {
        if(this.prepared)
		    return;

        base.PrepareMoment(false);

        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueIntroduction,() =>
        {
            ShowPawOnMyStuffButton();
        });
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // The HUD and My Stuff locks are undone here. The paw is cleaned up in this method.
        KillHand();
        HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
        hud.UnlockButtons(hud.AllButtons());
        hud.HighlightMyStuff(false);
        hud.ShowOverlay(false);

        MyStuffPanel mystuffPanel = PanelManager.Instance.GetPanel<MyStuffPanel>();
        mystuffPanel.ReturnToNormal();

        base.TriggerComplete();
    }
    #endregion

	#region Tutorial
    private void ShowPawOnMyStuffButton()
    {
        HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
        hud.LockButtons(hud.AllButtons());
        hud.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.MyStuff });
        hud.HighlightMyStuff(true);
        hud.ShowOverlay(true);

        paw = PawManager.Instance.PlayTapHandOnUI(hud.GetButtonRect(HUDPanel.Buttons.MyStuff), 0.3f, 1.0f);
        paw.LoopDelay = 3;

        MyStuffPanel mystuffPanel = PanelManager.Instance.GetPanel<MyStuffPanel>();
        // ForceCollectionButton queues a second hand on the collection button, which plays once
        // MyStuffPanel is shown.
        mystuffPanel.ForceCollectionButton();
    }

    private void KillHand()
    {
        // The null check lets completion run even if the introduction never reached the tutorial
        // step.
        if (paw != null)
        {
            PawManager.Instance.CleanupHand(paw, true);
            paw = null;
        }
    }
	#endregion
    public override void SetReminder(){}
}
