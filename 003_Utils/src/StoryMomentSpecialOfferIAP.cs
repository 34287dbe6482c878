/*
 * Non-UI moment offering a special cat. If the player already has that cat, it completes at once.
 * Otherwise it plays an optional dialogue, shows the offer on the HUD banner and opens the special
 * cat panel, and completes when that panel hides.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "IAP Offer Moment.asset", menuName = "KittyKeeper/StoryMoments/Special Offer IAP")]
public class StoryMomentSpecialOfferIAP : StoryMoment
{
    [SerializeField]
    private DialogueComponent[] dialogue;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);
        if (PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.TippleIdentifier))
        {
            //Tipple already added, ignore.
            TriggerComplete();
        }
        else if (dialogue != null && dialogue.Length > 0)
        {
            DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, DialogueComplete);
        }
        else
        {
            DialogueComplete();
        }
    }

    private void DialogueComplete()
    {
        PanelManager.Instance.onPanelHidden += OnPanelHidden;
        PanelManager.Instance.GetPanel<HUDPanel>().SpecialDealBanner.ShowOffer(KittyManager.Instance.Tipple);
        // If the panel does not show, the hidden handler is called directly, so the subscription
        // is still removed and the moment still completes.
        if (!PanelManager.Instance.GetPanel<SpecialCatPanel>().ShowWithKitty(KittyManager.Instance.Tipple))
            OnPanelHidden(PanelManager.Instance.GetPanel<SpecialCatPanel>());
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is SpecialCatPanel)
        {
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            TriggerComplete();
        }
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
