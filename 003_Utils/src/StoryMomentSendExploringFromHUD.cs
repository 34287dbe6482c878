/*
 * Non-UI story moment that leads the player from the HUD Map button, through the map, to sending a
 * cat exploring. PrepareMoment applies optional locks and then takes one of two paths. If a
 * configured cat is already owned, it completes at once. Otherwise it subscribes to panel
 * shown/hidden and exploration-start events and starts the story chain. From there events drive
 * the flow: a closing dialogue panel sets up a forced Map tap, the map opening forces a location,
 * the zoomed view leads to an info dialogue and a forced visit, and the lures panel forces the
 * visit. The tutorial hand is shared state, removed when the map or lures panel appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentExploreFromHUD")]
public class StoryMomentSendExploringFromHUD : StoryMoment
{
    [FormerlySerializedAs("secondDialogue")]
    [SerializeField]
    private DialogueComponent[] infoDialogue;

    [SerializeField]
    private float infoDialogueDelay = 3f;

    [SerializeField]
    private LocationItem[] forceLocationOptions;
    /// <summary>
    /// Chosen in OnPanelShown from forceLocationOptions and replaced by OnCatExplorationStart with
    /// the location actually explored; InfoDialogueComplete zooms to it.
    /// </summary>
    private LocationItem forcedLocation;

    [SerializeField]
    private StoryChain storyChain;

    [SerializeField]
    private KittyItem skipIfCatOwned;

    [SerializeField]
    private bool lockHardwarePurchase;

    [SerializeField]
    private bool forceFreeExploring;

    private int dialoguesComplete;
    private TutorialHand tutorialHand;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);
        if (lockHardwarePurchase)
        {
            RenovatePanel panel = PanelManager.Instance.GetPanel<RenovatePanel>();
            panel.LockHardwarePurchase(true);
        }

        if (forceFreeExploring)
        {
            PanelManager.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;
        }

        // An owned cat completes the moment immediately, without subscribing to any event or
        // starting the chain.
        if (skipIfCatOwned != null && PlayerKitties.Instance.GetKitty(skipIfCatOwned.Attributes.catId) != null)
        {
            TriggerMoment();
            return;
        }
        else
        {
            MapPanel panel2 = PanelManager.Instance.GetPanel<MapPanel>();
            panel2.LockAll(false);

            // Each handler is removed before it is added, so a repeated preparation cannot
            // subscribe it twice.
            PanelManager.Instance.onPanelShown -= OnPanelShown;
            PanelManager.Instance.onPanelShown += OnPanelShown;

            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            PanelManager.Instance.onPanelHidden += OnPanelHidden;

            ExplorationManager.Instance.onCatExplorationStart -= OnCatExplorationStart;
            ExplorationManager.Instance.onCatExplorationStart += OnCatExplorationStart;

            dialoguesComplete = 0;

            // The coroutine is hosted by the StoryChainController singleton and waits there until
            // the controller is ready.
            Singleton<StoryChainController>.Instance.StartCoroutine(StartStoryChain());
            SetReminderText(string.Empty);
        }

        // Only when no story chain is configured and the game has just restarted does the hand
        // point at the Map button here; otherwise it appears after the dialogue panel closes. A
        // skipped moment shows none.
        if (storyChain == null && firstMomentAfterRestart)
        {
            HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    private IEnumerator StartStoryChain()
    {
        if (storyChain != null)
        {
            // Polls once per frame, because preparation can run before the controller exists or
            // reports Initialized.
            while (StoryChainController.Instance == null || !StoryChainController.Instance.Initialized)
                yield return null;

            // On success the active kitty quest is cancelled without skipping; on failure only an
            // error is logged and the moment carries on.
            if (StoryChainController.Instance.StartChain(storyChain))
            {
                KittyQuestManager.Instance.CancelWithoutSkipping(0);
            }
            else
            {
                UnityEngine.Debug.LogError("Woooahh nelly! failed to start the story chain? why is this?");
            }
        }
    }

    /// <summary>
    /// Dims the HUD with the overlay and leaves only the Map button unlocked, then loops a tap hand
    /// over it with a 1.5 loop delay; OnPanelShown removes both once the map opens.
    /// </summary>
    private void PrepareHudForMapForce()
    {
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.ShowOverlay(true);
        hudPanel.LockButtons(hudPanel.AllButtons());
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });
        hudPanel.ShowButtons();
        hudPanel.MapRegionUnlocked(true);
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    private void OnPanelShown(Panel panel)
    {
        if (panel is MapPanel)
        {
            KillHand();

            MapPanel mapPanel = panel as MapPanel;
            mapPanel.ReturnToNormal();

            for (int i = 0; i < forceLocationOptions.Length; i++)
            {
                List<CustomKittyAttributes> exploring = ExplorationManager.Instance.GetExploringCatsForLocation(forceLocationOptions[i]);
                // Busy locations are passed over. With exploring counts of 3 and then 2, the
                // second option is forced. If no option has two or fewer cats, no location is
                // force-tapped.
                if (exploring.Count <= 2)
                {
                    forcedLocation = forceLocationOptions[i];

                    mapPanel.ForceTapLocation(forcedLocation);
                    break;
                }
            }
            HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
            hudPanel.ShowOverlay(false);

            // The visit button stays locked until InfoDialogueComplete, and ZoomedViewShown is
            // called when the zoomed view toggles.
            MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(true);
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomedViewShown);
        }
        else if (panel is LuresPanel)
        {
            KillHand();

            LuresPanel lures = panel as LuresPanel;
            lures.ForceVisit();
            // Only the shown-handler is dropped here; the lures panel is the last step this
            // handler waits for.
            PanelManager.Instance.onPanelShown -= OnPanelShown;
        }
    }

    /// <summary>
    /// The first dialogue panel to close sets up the forced Map tap, and the handler then
    /// unsubscribes so later dialogues, such as the info dialogue, do not repeat it.
    /// </summary>
    private void OnPanelHidden(Panel panel)
    {
        if (panel is DialoguePanel)
        {
            PrepareHudForMapForce();
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        }
    }

    public void ZoomedViewShown(bool shown)
    {
        if (shown)
        {
            // Clearing the delegate on the first show makes the info dialogue run only once.
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);

            if (infoDialogue == null || infoDialogue.Length == 0)
                InfoDialogueComplete();
            else
                Singleton<StoryMomentManager>.Instance.StartCoroutine(DelayedInfo());
        }
    }

    private IEnumerator DelayedInfo()
    {
        // A real-time wait, so Time.timeScale does not stretch or pause it.
        yield return new WaitForSecondsRealtime(this.infoDialogueDelay);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.RachelGoodall, infoDialogue, InfoDialogueComplete);
    }

    /// <summary>
    /// Unlocks the visit button, then forces the visit and the zoomed view of forcedLocation on the
    /// map panel.
    /// </summary>
    private void InfoDialogueComplete()
    {
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(false);

        MapPanel panel2 = PanelManager.Instance.GetPanel<MapPanel>();
        panel2.ForceVisit();
        panel2.ForceZoomedView(forcedLocation);
    }
    
    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    /// <summary>
    /// Hides the map and removes both panel handlers. The exploration handler removes itself when
    /// it fires. The lures panel is restored before the base completion runs.
    /// </summary>
    protected override void TriggerComplete()
    {
        MapPanel panel2 = PanelManager.Instance.GetPanel<MapPanel>();
        panel2.Hide();
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
        luresPanel.ReturnToNormal();

        base.TriggerComplete();
    }

    /// <summary>
    /// Runs once: it unsubscribes itself, records the explored location and returns the map panel
    /// to normal.
    /// </summary>
    private void OnCatExplorationStart(CustomKittyAttributes kitty, LocationItem location)
    {
        ExplorationManager.Instance.onCatExplorationStart -= OnCatExplorationStart;
        forcedLocation = location;
        MapPanel panel2 = PanelManager.Instance.GetPanel<MapPanel>();
        panel2.ReturnToNormal();
    }

    /// <summary>
    /// With no active hand this does nothing, so every step can call it freely.
    /// </summary>
    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }
}
