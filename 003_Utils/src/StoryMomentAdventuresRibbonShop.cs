/*
 * Opens the store on a category, explains ribbons in a dialogue and then shows the adventure loop
 * panel. Dismissing that loop panel ends the moment. Completion unsubscribes and adds the ribbon
 * introduction amount to the player's ribbons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[CreateAssetMenu(fileName = "New StoryMomentAdventureRibbonShop.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventuresRibbonShop")]
public class StoryMomentAdventuresRibbonShop : StoryMoment
{
    #region  Exposed

    [SerializeField]
    DialogueComponent dialogueComponent;

    [SerializeField]
    DialogueComponent ribbonGiftDialogueComponent;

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

        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        var store = PanelManager.Instance.GetPanel<StorePanel>();
        store.ShowWithCategory(3);
        
        RibbonShopIntroduction();
    }

    void RibbonShopIntroduction()
    {
        var dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        var Jude = 0;
        // A new component copies the serialized text and term so the keyword can be added without
        // changing the asset; "[RIBBONS ICON]" in the text becomes a TextMeshPro sprite tag drawn
        // at size 50.
        var component = new DialogueComponent()
        {
            expression = DialoguePanel.Expressions.Neutral,
            text = dialogueComponent.text,
            term = dialogueComponent.term,
            keywords = new Translation.KeyWordReplacement[]
            {
                new Translation.KeyWordReplacement { key = "[RIBBONS ICON]", value = "<size=50><sprite name=\"Ribbon\"></size>" }
            },
        };
        // Casting 0 picks the DialogueCharacters member whose value is zero.
        dialoguePanel.ShowDialogue((DialoguePanel.DialogueCharacters)Jude, component, delegate
        {
            GameLoopPanel gameloop = PanelManager.Instance.GetPanel<GameLoopPanel>();
            gameloop.ShowWithGameLoop(GameLoopPanel.GameLoop.Adventure);
        });
    }

    void GiftRibbons()
    {
        TriggerComplete();
    }

    void OnPanelHidden(Panel panel)
    {
        // GameLoopPanel hides on any recognized tap, so one tap after the loop panel appears
        // grants the ribbons.
        if (panel is GameLoopPanel)
        {
            GiftRibbons();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Unsubscribing stops later GameLoopPanel hides from granting the ribbons again.
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value += PlayerDataManager.Instance.Ribbon.IntroductionAmount;
        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();
    }

    public override void SetReminder() {}
}
