/*
 * Steers the player through the map to the mystery island button. It starts only when at least one
 * cat can explore. It then disables the drawer's hurry and watch buttons, plays two dialogue
 * pages, locks the HUD except the map button and points a tap hand at it. When the map panel
 * opens, the HUD and drawer are restored and a hand marks the mystery island button, whose
 * delegate completes the moment.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIsland.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIsland")]
public class StoryMomentMysteryIsland : StoryMoment
{
    #region Exposed

    [Header("Mystery Island")]
    public DialogueComponent[] dialogueComponents;

    #endregion

    #region Private

    TutorialHand tutorialHand;

    #endregion

    /// <summary>
    /// True from PrepareMoment's lockdown until the map panel is shown; it is public and static, so
    /// it can be read without an instance.
    /// </summary>
    public static bool handIsTapping = false;

    #region Getters

    DialoguePanel DialoguePanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<DialoguePanel>();
        }
    }

    MapPanel MapPanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<MapPanel>();
        }
    }

    #endregion

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        // With no cat available, the method returns before any lock, subscription or dialogue, so
        // the HUD is left untouched.
        if (PlayerKitties.Instance.CatsAvailableForExploration.Count < 1)
        {
            return;
        }

        var slidingDrawer = PanelManager.Instance.GetPanel<HUDPanel>().SlidingDrawer;
        handIsTapping = true;
        slidingDrawer.HurryButton.Interactable = false;
        slidingDrawer.WatchButton.Interactable = false;

        base.PrepareMoment();

        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelShown += OnPanelShown;

        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        Introduction();
    }

    /// <summary>
    /// Both pages go in one array, so the map highlight starts only after the last page ends.
    /// </summary>
    void Introduction()
    {
        // Showing more complex info
        DialoguePanel.ShowDialogue(
            DialoguePanel.DialogueCharacters.FiskLofoten,
            new DialogueComponent[]{dialogueComponents[0], dialogueComponents[1]},
            delegate
            {
                HighlightMapButton();
            },
            false);
    }

    void HighlightMapButton()
    {
        var hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.ShowOverlay(true);
        LockQuestCells();
        // All buttons are locked and then only Map is unlocked, so the map button is the one HUD
        // entry left.
        hud.LockButtons(hud.AllButtons());
        hud.SlidingDrawer.SlideButton.Interactable = false;
        if (hud.SpecialDealBanner != null)
        {
            hud.SpecialDealBanner.LockForFtu = true;
        }
        hud.UnlockButtons(new List<HUDPanel.Buttons>{ HUDPanel.Buttons.Map });
        hud.ShowButtons();
        hud.MapRegionUnlocked(true);
        hud.InventoryButton.Interactable = false;

        // Hand Animation
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hud.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1.0f);
        tutorialHand.LoopDelay = 1.5f;
    }

    void HighlightMysteryIslandMapButton(MapPanel mapPanel)
    {
        // Hand Animation
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapPanel.MysteryIslandButton.transform as RectTransform, 0.3f, 1.0f);
        tutorialHand.LoopDelay = 1.5f;
    }

    void OnPanelShown(Panel panel)
    {
        if (panel is MapPanel)
        {
            // Any MapPanel showing during the moment ends the HUD lockdown, whether or not it was
            // opened from the highlighted button.
            KillHand();

            // Return these to normal
            var hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
            hud.ShowOverlay(false);
            UnlockQuestCells();
            hud.UnlockButtons(hud.AllButtons());
            hud.SlidingDrawer.SlideButton.Interactable = true;
            if (hud.SpecialDealBanner != null)
            {
                hud.SpecialDealBanner.LockForFtu = false;
            }
            hud.InventoryButton.Interactable = true;

            var slidingDrawer = PanelManager.Instance.GetPanel<HUDPanel>().SlidingDrawer;
            slidingDrawer.HurryButton.Interactable = true;
            slidingDrawer.WatchButton.Interactable = true;
            handIsTapping = false;

            MapPanel.LockAll(true);
            // The delegate registered with the map completes the moment when the map invokes it,
            // and a new hand then marks the mystery island button.
            MapPanel.SetMysteryIslandDelegate(() =>
            {
                TriggerComplete();
            });
            HighlightMysteryIslandMapButton(MapPanel);
        }
    }

    void OnPanelHidden(Panel panel)
    {
        if (panel is MapPanel)
        {
        }
    }

    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Unsubscribing stops later map showings from re-running the HUD restore and adding a new
        // hand after completion.
        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        KillHand();
        base.TriggerComplete();
    }

    public override void SetReminder() {}
}
