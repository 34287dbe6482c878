/*
 * A tutorial moment about quest details. Preparing shows the first dialogue. Its close covers the
 * HUD with an overlay, locks every HUD button, and sets up the quest popup: hand shown, details
 * locked, cells unlocked. It subscribes to the popup's onDetailsHidden and PanelManager's
 * onPanelHidden, and targets the next details popup's hand at Info. When a MessagePanel hides,
 * details and cells are unlocked and the second dialogue plays. When details are hidden, the
 * moment completes.
 */
using UnityEngine;
using TorvaRa.Quests;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/ViewQuestInfo")]
public class StoryMomentViewQuestInfo : StoryMoment
{
    [SerializeField]
    private DialogueComponent[] firstDialogue;
    [SerializeField]
    private DialogueComponent[] secondDialogue;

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

        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogue, OnFirstDialogueComplete, false);
    }

    void OnFirstDialogueComplete()
    {
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.ShowOverlay(true);
        // Every HUD button is locked, and nothing in this class unlocks them again.
        hudPanel.LockButtons(hudPanel.AllButtons());

        QuestPopupPanel questPopupPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPopupPanel.ShowFTUHand();
        questPopupPanel.LockDetails();
        questPopupPanel.UnlockCells();
        questPopupPanel.onDetailsHidden += OnDetailsHidden;

        QuestDetailsPopup.ShowFTUHandOnNext(QuestDetailsPopup.FTUHandTarget.Info);

        PanelManager.Instance.onPanelHidden += OnPanelHidden;
    }

    private void OnPanelHidden(Panel panel)
    {
        if(panel is MessagePanel)
        {
            // The handler removes itself first, so the second dialogue is shown for only the first
            // MessagePanel hide.
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockDetails();
            PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();

            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, secondDialogue, null, false);
        }
    }

    private void OnDetailsHidden(IQuest quest)
    {
        // The handler is one-shot, so completion runs once even if details hide again.
        PanelManager.Instance.GetPanel<QuestPopupPanel>().onDetailsHidden -= OnDetailsHidden;
        TriggerComplete();
    }

    /// <summary>
    /// HideDetails(true) runs before the base completion.
    /// </summary>
    protected override void TriggerComplete()
    {
        // Kill the hand
        PanelManager.Instance.GetPanel<QuestPopupPanel>().HideDetails(true);

        base.TriggerComplete();
    }

    #endregion
}
