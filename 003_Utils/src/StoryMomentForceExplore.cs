/*
 * A tutorial step that forces an exploration to a chosen location, optionally with a preset cat or
 * furniture reward. PrepareMoment records whether a kitty is already exploring and subscribes to
 * panel shown and hidden events. Unless the exploration panel is already open, it puts the zoomed
 * location into FTU mode and either reopens the zoomed view directly or force-taps the location
 * and plays an introduction that ends with a hand on the HUD map button. Hiding the lures panel
 * restores the HUD and reshows the zoomed view. Hiding the unlock special panel completes the
 * moment, which unsubscribes and returns the map and lures panels to normal.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/StoryMoments/MomentForceExplore", fileName = "New StoryMomentForceExplore.asset")]
public class StoryMomentForceExplore : StoryMoment
{
    [SerializeField][Header("Properties")] private DialogueComponent dialogueComponent;
    
    [SerializeField] private LocationItem forcedLocation;
    [SerializeField] private bool forcedCat;
    [SerializeField] private ShopFurnitureItem forcedFurniture;
    [SerializeField] private bool forceAddToHouse;
    [SerializeField] private bool forceRush = true;
    [SerializeField] private string forceRoomSelectionRoom = string.Empty;
    /// <summary>
    /// Holds the last list handed to ForceNextRewards, or null when neither reward is configured.
    /// </summary>
    private List<IReward<PlayerReward>> rewards;
    /// <summary>
    /// The hand on the HUD map button. It is set by PrepareHudForMapForce and cleared once the map
    /// panel is shown.
    /// </summary>
    private TutorialHand tutorialHand;
    /// <summary>
    /// Captured once per preparation. It chooses between reopening the zoomed view and playing the
    /// introduction flow.
    /// </summary>
    private bool alreadyExploring;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) { return; }
        base.PrepareMoment();
        alreadyExploring = PlayerKitties.Instance.AreAnyKittiesExploring();
        // Removing each handler before adding it keeps a repeated preparation from subscribing it
        // twice.
        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelShown += OnPanelShown;
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;
        // With the exploration panel already open, FTU setup, rewards and the introduction are
        // skipped, but the subscriptions stay so that hiding UnlockSpecialPanel still completes
        // the moment.
        if (PanelManager.Instance.GetActivePanel() is ExplorationPanel) { return; }
        MapManager.Instance.ZoomedLocation.FtuMode = true;
        var map = PanelManager.Instance.GetPanel<MapPanel>();

        if (alreadyExploring)
        {
            map.Show();
            // The zoomed view is forced through a coroutine on HouseController, so it runs one end
            // of frame after the map is shown.
            HouseController.Instance.StartCoroutine(DelayZoomedView(map));
        }
        else
        {
            map.ForceTapLocation(forcedLocation); //for ftu reasons master explore must not be force tapped in this way
        }

        var lures = PanelManager.Instance.GetPanel<LuresPanel>();
        lures.ForceVisit();
        RoomSelectionManager.Instance.ForceSingleRoomNextShow(forceRoomSelectionRoom);
        PrepareRewards();

        // The introduction only plays on the force-tap path, where no kitty was exploring.
        if (!alreadyExploring)
        {
            Introduction();
        }
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is LuresPanel)
        {
            var hud = PanelManager.Instance.GetPanel<HUDPanel>();
            hud.ShowOverlay(false);
            hud.UnlockButtons(hud.AllButtons());
            hud.ShowButtons();

            var map = PanelManager.Instance.GetPanel<MapPanel>();
            // The zoomed location is hidden first and then reforced a frame later by
            // DelayZoomedView.
            MapManager.Instance.ZoomedLocation.Hide();
            HouseController.Instance.StartCoroutine(DelayZoomedView(map));
        }

        if (panel is UnlockSpecialPanel)
        {
            TriggerComplete();
        }
    }
    
    private System.Collections.IEnumerator DelayZoomedView(MapPanel mp)
    {
        // After the frame ends, the forced location is zoomed, rush is forced, and the visit
        // button is locked. TriggerComplete unlocks it again.
        yield return new WaitForEndOfFrame();
        mp.ForceZoomedView(forcedLocation);
        mp.ForceRush();
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(true);
    }

    private void OnPanelShown(Panel panel)
    {
        // The hand points at the map button, so it goes once the map is shown.
        if (panel is MapPanel && tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void PrepareRewards()
    {
        // If both forcedCat and forcedFurniture are set, ForceNextRewards is called twice, first
        // with the cat and then with the furniture, and rewards ends up holding only the furniture
        // list.
        if (forcedCat)
        {
            // The cat reward is built with an amount of 1 and marked common.
            CatReward cr = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, ""));
            cr.Parent = PanelManager.Instance.ScalarParent;
            cr.IsCommon = true;
            cr.ForceAddToHouse = forceAddToHouse;
            rewards = new List<IReward<PlayerReward>> {cr};
            ExplorationManager.Instance.ForceNextRewards(rewards);
        }

        if (forcedFurniture != null)
        {
            FurnitureReward fr = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture), forcedFurniture);
            fr.Parent = PanelManager.Instance.ScalarParent;
            rewards = new List<IReward<PlayerReward>> {fr};
            ExplorationManager.Instance.ForceNextRewards(rewards);
        }
    }

    private void PrepareHudForMapForce()
    {
        var hud = PanelManager.Instance.GetPanel<HUDPanel>();
        hud.ShowOverlay();
        // Locking every button and then unlocking Map leaves the map as the only usable HUD
        // button.
        hud.LockButtons(hud.AllButtons());
        hud.UnlockButtons(new List<HUDPanel.Buttons>() {HUDPanel.Buttons.Map});
        hud.ShowButtons();
        hud.MapRegionUnlocked();
        // The hand is looped on the map button's rect; OnPanelShown removes it when the map opens.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hud.GetButtonRect(HUDPanel.Buttons.Map));
        tutorialHand.LoopDelay = 1.5f;
    }

    private void Introduction()
    {
        // PrepareHudForMapForce runs only when the introduction dialogue finishes.
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent,
            delegate { PrepareHudForMapForce(); },true);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // The base completion runs first. Then the handlers are removed, and the map, zoomed
        // location and lures are reset.
        base.TriggerComplete();
        
        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
        mapPanel.ReturnToNormal();
        mapPanel.Hide();
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(false);
        MapManager.Instance.ZoomedLocation.FtuMode = false;
        var lures = PanelManager.Instance.GetPanel<LuresPanel>();
        lures.ReturnToNormal();
    }
    
    public override void SetReminder()
    {
    }
}
