/*
 * Guides a cat exploration that is forced to yield a chosen hat. PrepareMoment queues a hat reward
 * with ExplorationManager, makes exploring free, puts the map into FTU mode and shows it. After
 * short real-time delays it plays dialogues: one that then zooms to the configured location, and
 * one when a cat starts exploring. HouseController's found callback completes the moment after
 * another delay, which undoes every override and fires the found trigger. dialogueComponents must
 * hold at least three entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentHatsIntroduction.asset", menuName = "KittyKeeper/StoryMoments/MomentHatIntroduction")]
public class StoryMomentHatsIntroduction : StoryMoment
{
    #region Exposed
    [Header("Details")]
    [SerializeField]
    private LocationItem location;
    [SerializeField]
    private ShopHatItem hatItem;

    public DialogueComponent[] dialogueComponents;
    #endregion

    private DialoguePanel DialoguePanel 
    {
        get 
        {
            return PanelManager.Instance.GetPanel<DialoguePanel>();
        }
    }

    private MapPanel MapPanel
    {
        get 
        {
            return PanelManager.Instance.GetPanel<MapPanel>();
        }
    }

    private UnlockSpecialPanel UnlockSpecialPanel
    {
        get 
        {
            return PanelManager.Instance.GetPanel<UnlockSpecialPanel>();
        }
    }

    private List<IReward<PlayerReward>> rewards;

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

        // The hat reward runs in FTU mode and takes its FTU text from the translated term of the
        // second dialogue entry.
        var hatReward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 0, string.Empty), hatItem, true);
        hatReward.Parent = PanelManager.Instance.ScalarParent;
        hatReward.FtuMode = true;
        hatReward.FtuText = Translation.Get(this.dialogueComponents[1].term);

        this.rewards = new List<IReward<PlayerReward>>() { hatReward };
        // TriggerComplete ends this override by setting ForcedExplorationRewards to null.
        ExplorationManager.Instance.ForceNextRewards(this.rewards);

        ExplorationManager.Instance.onCatExplorationStart -= CatExplorationStart;
        ExplorationManager.Instance.onCatExplorationStart += CatExplorationStart;

        // This stays in effect until TriggerComplete calls ReturnToNormal on the lures panel.
        PanelManager.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;

        MapManager.Instance.ZoomedLocation.FtuMode = true;
        MapPanel.LockAll(false);
        MapPanel.Show();

        // Coroutines are started on the HouseController instance; WaitForSecondsRealtime ignores
        // Time.timeScale, so each 0.2 second delay elapses even while game time is paused or
        // scaled.
        HouseController.Instance.StartCoroutine(this.Explore(0.2f));

        HouseController.Instance.foundDelegate -= this.OnFound;
        HouseController.Instance.foundDelegate += this.OnFound;
    }

    private void CatExplorationStart(CustomKittyAttributes kitty, LocationItem location)
    {
        HouseController.Instance.StartCoroutine(this.RushExplorationDialogue(0.2f));
    }

    private void OnFound()
    {
        HouseController.Instance.StartCoroutine(DelayedTriggerComplete(0.2f));
    }

    private IEnumerator Explore(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        DialoguePanel.ShowDialogue(
            DialoguePanel.DialogueCharacters.Jude,
            dialogueComponents[0],
            delegate
            {
                // The zoom to the configured location waits for the first dialogue to end.
                MapPanel.ForceZoomedView(location);
            });
    }

    private IEnumerator RushExplorationDialogue(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        // Its empty callback means nothing follows this dialogue; completion waits for the found
        // callback.
        DialoguePanel.ShowDialogue(
            DialoguePanel.DialogueCharacters.Jude,
            dialogueComponents[2],
            delegate
            {
            });
    }

    private IEnumerator DelayedTriggerComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        this.TriggerComplete();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Each override from PrepareMoment is undone here, namely the found callback, forced
        // rewards, exploration subscription, lures cost, zoomed FTU mode and map state, before the
        // found trigger fires.
        HouseController.Instance.foundDelegate -= this.OnFound;

        ExplorationManager.Instance.ForcedExplorationRewards = null;

        ExplorationManager.Instance.onCatExplorationStart -= CatExplorationStart;

        PanelManager.Instance.GetPanel<LuresPanel>().ReturnToNormal();

        MapManager.Instance.ZoomedLocation.FtuMode = false;
        MapPanel.ReturnToNormal();
        MapPanel.Hide();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);

        base.TriggerComplete();

        // Found moment
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.H2_Found, true);
    }

    public override void SetReminder(){}
}
