/*
 * Opens the card collection in assign mode for the player's first card. It makes sure at least one
 * card exists, hides the mystery island and the map, configures the collection panel for FTU, and
 * plays a dialogue that then locks the panel down. Hiding the collection panel returns it to
 * normal and completes the moment.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandAssignCards.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandAssignCards")]
public class StoryMomentMysteryIslandAssignCards : StoryMoment
{
    #region Exposed

    public DialogueComponent[] dialogueComponents;

    #endregion

    InventoryCatCollectionPanel InventoryCatCollectionPanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>();
        }
    }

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

        // The first entry of PlayerCardsCounterTemp is read below, so an empty list is filled with
        // the small-chest matches before that read.
        if (KittyCardManager.Instance.PlayerCardsCounterTemp.Count == 0)
        {
            // Just show something 
            KittyCardManager.Instance.AddCards(KittyChestsManager.Instance.GetCardsThatMatchJude(KittyChestsManager.KittyChestType.Small));
        }

        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        MapPanel.HideMysteryIsland();
        MapPanel.Hide();

        InventoryCatCollectionPanel.ConfigureForFtu();
        // The card offered for assignment is looked up by the identifier of the first temporary
        // card.
        InventoryCatCollectionPanel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard,
            KittyCardManager.Instance.GetCard(KittyCardManager.Instance.PlayerCardsCounterTemp[0].identifier));

        DialoguePanel.ShowDialogue(
            DialoguePanel.DialogueCharacters.FiskLofoten,
            dialogueComponents[0],
             delegate
            {
                // FtuLockdown runs only after the dialogue ends.
                InventoryCatCollectionPanel.FtuLockdown();
            });
    }

    void OnPanelHidden(Panel panel)
    {
        // The panel is returned to normal before completion, so its FTU configuration does not
        // outlast the moment.
        if (panel is InventoryCatCollectionPanel)
        {
            (panel as InventoryCatCollectionPanel).ReturnToNormal();
            TriggerComplete();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();
    }

    public override void SetReminder() {}
}
