/*
 * A mystery-island lure tutorial that needs at least one cat available for exploration. It opens
 * the map on the island, forces the lures panel to a 20-second, free exploration, and plays an
 * intro dialogue before forcing a tap on the location. When the zoomed view appears it forces a
 * visit. Adding a lure grants coins, and starting the exploration completes the moment, which
 * chains into the MI3_Exploration trigger.
 */
using TorvaRa;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using MKClassLibrary;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandLureIntro", fileName = "New StoryMomentMysteryIslandLureIntro.asset")]
public class StoryMomentMysteryIslandLureIntro : StoryMoment
{
    [Header("Details")]
    [SerializeField] private LocationItem location;
    public DialogueComponent[] dialogueComponents;

    private TutorialHand tutorialHand;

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

    private LuresPanel LuresPanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<LuresPanel>();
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

		// Returns before `base.PrepareMoment`, so nothing is set up when no cat can explore.
		if (PlayerKitties.Instance.CatsAvailableForExploration.Count < 1)
			return;

		base.PrepareMoment(false);

        // Cleared again inside `ZoomedViewShown`, so the forced visit happens only on the first
        // zoomed view.
        MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomedViewShown);

        MapPanel.Show();
        MapPanel.OnMysteryIsland();

        // Forced values apply to the tutorial run; `ReturnToNormal` in `TriggerComplete` is called
        // to undo them.
        LuresPanel.ForceExplorationDuration = 20.0f;
        LuresPanel.forceFreeExploringCost = true;
        LuresPanel.ForceAddLureAllowExplore(() => 
        {
            Explore();
        }, false, true);

        // Starting exploration from the lures panel is the step that completes this moment.
        LuresPanel.SetLurePanelExploreDelegate(() =>
        {
            TriggerComplete();
        });

        HouseController.Instance.StartCoroutine(Description(0.2f));
    }

    IEnumerator Description(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        // Uses the second dialogue entry. Once it closes, the location tap is forced 0.1 s later.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[1], () =>
        {
            HouseController.Instance.StartCoroutine(LockdownIslandMap(0.1f));
        });
    }

    IEnumerator LockdownIslandMap(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        MapPanel.ForceTapLocation(location);
    }

    void ZoomedViewShown(bool shown)
	{
        if (shown)
        {
            MapPanel.ForceVisit();
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);
        }
    }

    /// <summary>
    /// Grants 5000 coins with a coin burst at the dialogue panel position.
    /// </summary>
    void Explore()
	{
        PlayerCurrency.Instance.AddCoins(5000, PlayerCurrency.CurrencyTypes.Soft, "FTU_MysteryIsland", string.Empty);
        ParticleStorms.Instance.SpawnCoinStorm(DialoguePanel.transform.position, 32, null);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    /// <summary>
    /// Restores the map and lures panels before reporting completion, then fires the
    /// MI3_Exploration trigger after the base completion.
    /// </summary>
    protected override void TriggerComplete()
    {
        MapPanel.ReturnToNormal();
        LuresPanel.ReturnToNormal();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);

        KillHand();

        base.TriggerComplete();

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI3_Exploration, true);
    }

    public override void SetReminder()
    {
	}

    /// <summary>
    /// Null check plus reset makes repeated calls harmless.
    /// </summary>
    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }
    #endregion
}
