/*
 * Keeps the adventures leaderboard open and guides the player to its store button. PrepareMoment
 * disables the close button, shows the leaderboard, plays a dialogue and then points a tap hand at
 * the store button. Opening the store panel completes the moment: the hand is removed, closing is
 * re-enabled, the leaderboard is hidden and the ribbon shop trigger fires.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentAdventureLeaderboard.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventuresLeaderboard")]
public class StoryMomentAdventuresLeaderboard : StoryMoment
{
    #region  Exposed
    [SerializeField]
    DialogueComponent dialogueComponent;
    #endregion

    #region  Private
    TutorialHand ftuPaw;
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

        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelShown += OnPanelShown;

        var kittyAdventures = PanelManager.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
        // Close is disabled before the panel opens so that the store is the only way out;
        // TriggerComplete re-enables it.
        kittyAdventures.CloseButton.Interactable = false;
        PanelManager.Instance.ShowPanel(typeof(KittyAdventuresLeaderboardPanel));

        LeaderboardIntroduction();
    }

    void OnPanelShown(Panel panel)
    {
        // Any StorePanel showing while subscribed counts, however the store was opened.
        if (panel is StorePanel)
        {
            TriggerComplete();
        }
    }

    void LeaderboardIntroduction()
    {
        // The hand appears only in the dialogue's callback, so the store button is not highlighted
        // while the dialogue is running.
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent, delegate
        {
            HighlightStoreButton();
        });
    }

    void HighlightStoreButton()
    {
        var kittyAdventures = PanelManager.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
        ftuPaw = PawManager.Instance.PlayTapHandOnUI(kittyAdventures.StoreButton.transform as RectTransform, 0.3f, 1.0f);
        ftuPaw.LoopDelay = 1.5f;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        KillFTUPaw();

        // After unsubscribing, further store openings no longer re-run completion.
        PanelManager.Instance.onPanelShown -= OnPanelShown;

        var kittyAdventures = PanelManager.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
        // Close is re-enabled before the panel is hidden so the leaderboard is back to normal the
        // next time it opens.
        kittyAdventures.CloseButton.Interactable = true;
        PanelManager.Instance.HidePanel(typeof(KittyAdventuresLeaderboardPanel));

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();

        // Ribbon shop moment
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KA3_RibbonShop, true);
    }

    public override void SetReminder() {}

    void KillFTUPaw()
    {
        if (ftuPaw != null)
        {
            PawManager.Instance.CleanupHand(ftuPaw);
            ftuPaw = null;
        }
    }
}
