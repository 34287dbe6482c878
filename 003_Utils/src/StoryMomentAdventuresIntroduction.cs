/*
 * Runs a UI tutorial that introduces the adventures feature as a chain of panels. PrepareMoment
 * subscribes to panel shown and hidden events, announces the current challenge if there is one,
 * and opens a dialogue. Closing the info panel opens name selection, closing that opens the
 * profile image selector, and closing that locks the HUD and points a tap hand at the adventures
 * button. When the leaderboard panel appears, the HUD is unlocked and the moment completes,
 * unsubscribing and firing the leaderboard trigger.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentAdventureIntroduction.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventuresIntroduction")]
public class StoryMomentAdventuresIntroduction : StoryMoment
{
    #region  Exposed
    [SerializeField]
    DialogueComponent dialogueComponent;
    #endregion

    #region  Private
    TutorialHand tutorialHand;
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

        base.PrepareMoment();
        // Removing before adding keeps a single subscription even if the handler is still attached
        // from an earlier preparation.
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelShown += OnPanelShown;

        var challenge = KittyAdventuresManager.CurrentChallenge;
        // The event is introduced only when a current challenge exists; with none, the dialogue
        // still runs.
        if (challenge != null)
        {
            BetterSingleton<KittyAdventuresManager>.Instance.IntroduceEvent(true);
        }

        Introduction();
    }

    void Introduction()
    {
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent);
    }

    void OnPanelShown(Panel panel)
    {
        // Reaching the leaderboard is the goal, so every lock set by HighlightAdventuresButton is
        // reversed here before completion.
        if (panel is KittyAdventuresLeaderboardPanel)
        {
            KillTutorialHand();
            var hud = PanelManager.Instance.GetPanel<HUDPanel>();
            hud.ShowOverlay(false);
            UnlockQuestCells();
            hud.UnlockButtons(hud.AllButtons());
            hud.SlidingDrawer.SlideButton.Interactable = true;
            if (hud.SpecialDealBanner != null)
            {
                hud.SpecialDealBanner.LockForFtu = false;
            }
            hud.InventoryButton.Interactable = true;

            TriggerComplete();
        }

        // Name selection gets FTU mode each time it opens during this moment; TriggerComplete
        // turns it off again.
        if (panel is NameSelectionPanel)
        {
            var nameSelectionPanel = panel as NameSelectionPanel;
            nameSelectionPanel.FtuEnabled = true;
        }
    }

    void OnPanelHidden(Panel panel)
    {
        // These checks chain the panels in order: info, then name selection, then profile image,
        // then the highlighted adventures button.
        if (panel is KittyAdventuresInfoPanel)
        {
            PanelManager.Instance.ShowPanel(typeof(NameSelectionPanel));
        }

        if (panel is NameSelectionPanel)
        {
            PanelManager.Instance.ShowPanel(typeof(ProfileImageSelectorPanel));
        }

        if (panel is ProfileImageSelectorPanel)
        {
            HighlightAdventuresButton();
        }
    }

    void HighlightAdventuresButton()
    {
        var hud = PanelManager.Instance.GetPanel<HUDPanel>();
        hud.ShowOverlay(true);
        LockQuestCells();
        // All HUD buttons, quest cells, the drawer slide button, the special deal banner and the
        // inventory button are locked, so the tap hand's target is the one thing left to press.
        hud.LockButtons(hud.AllButtons());
        hud.SlidingDrawer.SlideButton.Interactable = false;
        if (hud.SpecialDealBanner != null)
        {
            hud.SpecialDealBanner.LockForFtu = true;
        }
        hud.InventoryButton.Interactable = false;
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hud.KittyAdventuresButton.transform as RectTransform, 0.3f, 1.0f);
        // The hand's delay between loops is 1.5; KillTutorialHand later releases it through
        // PawManager.
        tutorialHand.LoopDelay = 1.5f;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        KillTutorialHand();
        var nameSelectionPanel = PanelManager.Instance.GetPanel<NameSelectionPanel>();
        nameSelectionPanel.FtuEnabled = false;

        // Handlers are removed before the leaderboard trigger fires, so later showings of the
        // leaderboard panel no longer reach OnPanelShown and cannot complete this moment again.
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelShown -= OnPanelShown;
        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();

        // Leaderboard moment
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KA2_Leaderboard, true);
    }

    public override void SetReminder(){}

    void KillTutorialHand()
    {
        // The null check lets both OnPanelShown and TriggerComplete call this; the second call
        // does nothing.
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }
}
