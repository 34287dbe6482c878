/*
 * A mystery-island exploration tutorial. If the player already holds temporary cards, it completes
 * at once. If no cat is exploring the location, it goes straight to the card-reveal flow.
 * Otherwise it forces a small chest reward, locks ads and the zoomed view, opens the map, and
 * waits for the cat to return before the card reveal. The card-reveal dialogue's callback
 * completes the moment, and completion undoes each forced setting.
 */
using TorvaRa;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using MKClassLibrary;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandExploration", fileName = "New StoryMomentMysteryIslandExploration.asset")]
public class StoryMomentMysteryIslandExploration : StoryMoment
{
    [Header("Details")]
    [SerializeField] private LocationItem location;
    public DialogueComponent[] dialogueComponents;

    private TutorialHand tutorialHand;
    /// <summary>
    /// Forced reward list handed to `ExplorationManager`; it holds a single small chest.
    /// </summary>
    private List<IReward<PlayerReward>> rewards = null;
	
	#region Public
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

    private CardRevealPanel CardRevealPanel
	{
		get 
		{
			return PanelManager.Instance.GetPanel<CardRevealPanel>();
		}
	}

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        // Any pending temporary cards skip the whole tutorial.
        if (KittyCardManager.Instance.PlayerCardsCounterTemp.Count > 0)
        {
            TriggerComplete();
            return;
        }

        // Counts cats exploring this moment's location; zero means there is no return to wait for.
        int cats = ExplorationManager.Instance.ExploringCats.Count(x => x.location == location.Id);
        if(cats == 0)
        {
            CardRevealPanel.ConfigureForFTU(() => { CardRevealDialogue(); });            
        }
        else
        {
            // Guarantees that the returning cat brings a small chest, so the card-reveal step
            // always has something to follow.
            rewards = new List<IReward<PlayerReward>>() { new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 0, string.Empty), KittyChestsManager.KittyChestType.Small, true) };
            ExplorationManager.Instance.ForceNextRewards(rewards);
            // Removing before adding keeps a single handler; `TriggerComplete` removes it again.
            ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
            ExplorationManager.Instance.onCatExplorationEnd += OnCatReturn;
            // Locked here and released in `TriggerComplete` (ads flag and map state), so the
            // player stays on the tutorial path.
            MapManager.Instance.LockWatchAd = true;
            MapManager.Instance.ZoomedLocation.LockView = true;

            MapPanel.Show();
            MapPanel.OnMysteryIsland();
            HouseController.Instance.StartCoroutine(Explore(0.2f));
        } 
    }

    /// <summary>
    /// Marks the small chest as found and refreshes the map's chest cells before configuring the
    /// card reveal.
    /// </summary>
    private void OnCatReturn(CustomKittyAttributes kitty, LocationItem location)
    {
        KittyChestsManager.Instance.UpdateChest(new KittyChestsManager.KittyChestItem
        {
            chestType = KittyChestsManager.KittyChestType.Small,
            foundState = KittyChestsManager.ChestFoundStates.Found
        });

        PanelManager.Instance.GetPanel<MapPanel>().UpdateChestCells();

        CardRevealPanel.ConfigureForFTU(() => { CardRevealDialogue(); });
    }

    /// <summary>
    /// Uses the second dialogue entry, so `dialogueComponents` needs at least two items.
    /// </summary>
    private void CardRevealDialogue()
    {
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[1], () =>
        {
            TriggerComplete();
        });
    }

    /// <summary>
    /// The 5-gem grant happens only while the saved key is absent. Setting and saving the key makes
    /// later runs skip the grant, and both branches end by forcing the zoomed view of the location.
    /// </summary>
    IEnumerator Explore(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

		if (!MKPlayerPrefs.HasKey("MysteryIslandExploration_AddGems"))
		{
			DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0], () =>
			{
				PlayerCurrency.Instance.AddGems(5, PlayerCurrency.CurrencyTypes.Soft, "FTU_MysteryIsland", string.Empty);
				ParticleStorms.Instance.SpawnGemStorm(DialoguePanel.transform.position, 32, null);
				MKPlayerPrefs.SetBool("MysteryIslandExploration_AddGems", true);
				MKPlayerPrefs.Save(true);

				MapPanel.ForceZoomedView(location);
			});
		}
		else
		{
			DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0], () =>
			{
				MapPanel.ForceZoomedView(location);
			});
		}
    }

	/// <summary>
	/// Waits the given real-time delay, then completes the moment.
	/// </summary>
	IEnumerator DelayedTriggerComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        TriggerComplete();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    /// <summary>
    /// Reverses the forced map, ad, reward and card-reveal state before reporting completion to the
    /// current group.
    /// </summary>
    protected override void TriggerComplete()
    {
        MapManager.Instance.LockWatchAd = false;
        MapPanel.ReturnToNormal();
        ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
        ExplorationManager.Instance.ForcedExplorationRewards = null;
        CardRevealPanel.ReturnToNormal();
        MapPanel.HideMysteryIsland();
        MapPanel.Hide();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
	}
	#endregion
}
