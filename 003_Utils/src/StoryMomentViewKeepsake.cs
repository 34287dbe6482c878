/*
 * A tutorial moment that sends the player through My Stuff to a keepsake. PrepareMoment has the
 * same HUD setup and hand as the collection moment. It also highlights the CollectableInfoPanel
 * close button and calls ForceSelection on the CollectablePanel, which makes that panel lock its
 * close button and pulse its fourth cell when it next fills. TriggerMoment resets the HUD, removes
 * this moment's hand, completes, returns the CollectablePanel to normal and hides it.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentViewKeepsake")]
public class StoryMomentViewKeepsake : StoryMoment
{
    // Get controlled by Hand
    private TutorialHand tutorialHand;

    public override bool IsUIMoment()
    {
        return false;
    }

    #region Moment Trigger Methods

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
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

        // Highlight the close button on the collectable's panel
        PanelManager.Instance.GetPanel<CollectableInfoPanel>().HighlightClose();

        CollectablePanel collectablePanel = (CollectablePanel)PanelManager.Instance.GetPanel(typeof(CollectablePanel));
        // ForceSelection only flags the panel. Its pulse and hand appear on the next fill.
        collectablePanel.ForceSelection();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        // Reset
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(false);
        hudPanel.ShowOverlay(false);

        // Turn off little hand
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        TriggerComplete();

        CollectablePanel collectablePanel = (CollectablePanel)PanelManager.Instance.GetPanel(typeof(CollectablePanel));
        // ReturnToNormal clears the pulse flag and unlocks close, so later openings of the panel
        // behave normally.
        collectablePanel.ReturnToNormal();

        collectablePanel.Hide();
    }

    #endregion
}
