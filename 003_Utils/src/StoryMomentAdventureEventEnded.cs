/*
 * A UI story moment that points the player to the shop. After an intro dialogue it dims the HUD,
 * locks every HUD button except Shop, disables the drawer, deal banner and inventory, and shows a
 * tapping paw on the Shop button. A handler on the panel-shown event waits for the store panel,
 * then removes the paw and restores every lock before completing. Completion unsubscribes that
 * handler.
 */
using TorvaRa;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentAdventureEventEnded", fileName = "New StoryMomentAdventureEventEnded.asset")]
public partial class StoryMomentAdventureEventEnded : StoryMoment
{
    [SerializeField, Header("Properties")] private DialogueComponent dialogueComponent;
    /// <summary>
    /// Paw created by `HighlightStoreButton`; kept so `KillFTUPaw` can clean it up once the store
    /// opens.
    /// </summary>
    private TutorialHand ftuPaw;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        // Removing before adding keeps exactly one subscription even if this runs again.
        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelShown += OnPanelShown;

        Introduction();
    }

    /// <summary>
    /// Ignores every panel except the store. When the store appears it opens category 3 and
    /// reverses each lock that `HighlightStoreButton` applied.
    /// </summary>
    void OnPanelShown(Panel panel)
    {
        if (panel is StorePanel)
        {
            KillFTUPaw();

            (panel as StorePanel).CategoryButtonPressed(3);

            HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
            hudPanel.ShowOverlay(false);
            UnlockQuestCells();
            hudPanel.UnlockButtons(hudPanel.AllButtons());
            hudPanel.SlidingDrawer.SlideButton.Interactable = true;
            if (hudPanel.SpecialDealBanner != null)
                hudPanel.SpecialDealBanner.LockForFtu = false;
            hudPanel.InventoryButton.Interactable = true;
            TriggerComplete();
        }
    }

    void Introduction()
    {
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent, () =>
        {
            HighlightStoreButton();
        });
    }

    /// <summary>
    /// Locks everything, then unlocks only Shop, so the shop is the only live HUD button. The paw
    /// loops every 1.5 s until the store opens.
    /// </summary>
    void HighlightStoreButton()
    {
        HUDPanel hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowOverlay(true);
        LockQuestCells();
        hudPanel.LockButtons(hudPanel.AllButtons());
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Shop });
        hudPanel.ShowButtons();
        hudPanel.SlidingDrawer.SlideButton.Interactable = false;
        if (hudPanel.SpecialDealBanner != null)
            hudPanel.SpecialDealBanner.LockForFtu = true;
        hudPanel.InventoryButton.Interactable = false;
        ftuPaw = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Shop), 0.3f, 1f);
        ftuPaw.LoopDelay = 1.5f;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    /// <summary>
    /// Unsubscribes first so later store openings do not re-run the unlock-and-complete logic.
    /// </summary>
    protected override void TriggerComplete()
    {
		PanelManager.Instance.onPanelShown -= OnPanelShown;

		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
        base.TriggerComplete();
    }

	public override void SetReminder()
	{

	}

    /// <summary>
    /// Null check plus reset makes repeated calls harmless.
    /// </summary>
    void KillFTUPaw()
    {
        if (ftuPaw != null)
        {
            PawManager.Instance.CleanupHand(ftuPaw, true);
            ftuPaw = null;
        }
    }
}
