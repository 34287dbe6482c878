/*
 * Sets up a scripted exploration on the map. PrepareMoment builds the forced reward list from the
 * serialized flags, locks the map buttons when forceRush is on, passes the rewards to
 * ExplorationManager, restores state after a restart, and starts RunIE, which shows dialogue two
 * seconds later. When the dialogue ends, DialogueShown forces the rush, or starts a soft rush
 * whose hint hand follows the map panel being shown or hidden, or returns the map to normal.
 * TriggerComplete clears the zoomed-location lock and delegate, the panel listeners and the hand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "KittyKeeper/StoryMoments/MomentRushExploration", fileName = "New Moment.asset")]
public class StoryMomentRushExploration : StoryMoment
{
    [SerializeField] string targetRoomNumber;
    private RoomManager targetRoom;
    private KittyController targetCat;
    [SerializeField] DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField] DialogueComponent[] dialogueComponent;
    /// <summary>
    /// Passed to ExplorationManager.ForceNextRewards. Each branch replaces the whole list, so the
    /// last branch that applies decides the rewards.
    /// </summary>
    private List<IReward<PlayerReward>> rewards;
    [SerializeField] MaterialItem rewardMaterial;
    [SerializeField] LocationItem rewardLocation;
    [SerializeField] bool forceShowMapPanelOnStart;
    [SerializeField] bool forceStandardReward;
    /// <summary>
    /// Checked before softHandHold in DialogueShown; softHandHold only matters when forceRush is
    /// off.
    /// </summary>
    [SerializeField] bool forceRush = true;
    [SerializeField] bool forceHerberbSherbert;
    /// <summary>
    /// A non-empty value is passed to ForceSingleRoomNextShow.
    /// </summary>
    [SerializeField] string forceRoomSelectionRoom = string.Empty;
    [SerializeField] bool lockHardwarePurchase = false;

    /// <summary>
    /// UI hand on the map button during a soft rush; SetSoftHand replaces or clears it.
    /// </summary>
    TutorialHand tutorialHandSoft = null;
    [SerializeField] bool softHandHold = true;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        //Don't do anything if its already prepared
        if (prepared) return;

        base.PrepareMoment();

        //Setup rewards
        rewards = new List<IReward<PlayerReward>>();

        // Standard rewards: 10 XP, 500 coins and 5 hardware tied to rewardMaterial and
        // rewardLocation.
        if (forceStandardReward)
        {
            rewards = new List<IReward<PlayerReward>>()
            {
                new XPReward(new PlayerReward(PlayerReward.Reward.XP, 10, "Exploration")),
                new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, 500, "Exploration")),
                new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, 5, "Exploration"), rewardMaterial, rewardLocation)
            };
        }

        // This list replaces the standard one, so with both flags on the rewards are the cat, 10
        // XP and 500 coins, with no hardware.
        if (forceHerberbSherbert)
        {
            RoomSelectorPanel roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
            // The room selector is locked against closing while this moment is set up.
            roomSelectorPanel.LockClose();

            if (forceRoomSelectionRoom != string.Empty)
            {
                // targetRoom is resolved here so CurrentRoom receives this moment's room.
                targetRoom = HouseController.Instance.GetRoom(targetRoomNumber);
                HouseController.Instance.CurrentRoom = targetRoom;   //let it know where we are displaying!
                RoomSelectionManager.Instance.ForceSingleRoomNextShow(forceRoomSelectionRoom);
            }

            var herbertReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 0, string.Empty), KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.SirHerbertSherbetIdentifier), Singleton<PanelManager>.Instance.ScalarParent);
            
            rewards = new List<IReward<PlayerReward>>()
            {
                herbertReward,
                new XPReward(new PlayerReward(PlayerReward.Reward.XP, 10, "Exploration")),
                new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, 500, "Exploration"))
            };
        }

        //Force open the room
        targetRoom = HouseController.Instance.GetRoom(targetRoomNumber);

        //Lock the map as soon as its opened
        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel(typeof(MapPanel)) as MapPanel;

        // Map buttons are locked here only when forceRush is set.
        if (forceRush)
        {
            //Lock the Map Buttons
            mapPanel.LockAll(false);
        }

        //Force rewards to work from story
        ExplorationManager.Instance.ForceNextRewards(rewards);

        //If this is the first story moment after a restart, we need to make sure everything is working!
        if (firstMomentAfterRestart)
        {
            //Ensure the cam is available if its needed when the map is open
            MasterCamera.Instance.EnterPanCam(true);
            // Depends on targetRoom, which is resolved above on every path.
            MasterCamera.Instance.SetPassiveCamPosition(targetRoom.RoomCameraNode.cameraPosition.position);

            //If there cats exploring, leave them alone
            if (!PlayerKitties.Instance.AreAnyKittiesExploring())
            {
                //Make the first cat available
                ExplorationManager.Instance.AddExploringCat(PlayerKitties.Instance.CatCollection[0], rewardLocation);

                //Force the reward
                var herbertReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 0, string.Empty), KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.SirHerbertSherbetIdentifier), Singleton<PanelManager>.Instance.ScalarParent);
                // Replaces any rewards forced above with the cat reward alone, and passes the new
                // list to ExplorationManager again.
                rewards = new List<IReward<PlayerReward>>()
                {
                    herbertReward,
                };
                ExplorationManager.Instance.ForceNextRewards(rewards);
            }
        }

        if (lockHardwarePurchase)
        {
            RenovatePanel renovatePanel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
            renovatePanel.LockHardwarePurchase();
        }

        //For the first tutorial, when the map is forced open (!forceShowMapPanelOnStart)
        if (forceShowMapPanelOnStart)
        {
            mapPanel.Show();
        }

        // RunIE shows the dialogue two real-time seconds later.
        StoryMomentManager.Instance.StartCoroutine(RunIE());
    }

    public override void TriggerMoment()
    {
        // Completion runs before the map is returned to normal and hidden.
        base.TriggerMoment();
        TriggerComplete();

        //Move back to normal
        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel(typeof(MapPanel)) as MapPanel;
        mapPanel.ReturnToNormal();
        mapPanel.Hide();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(false);
        MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);

        // Removing a handler that was never added has no effect, so these lines are fine on the
        // forceRush path too.
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;

        // With null, SetSoftHand only cleans up the UI hands and shows none.
        SetSoftHand(null);
    }

    IEnumerator RunIE()
    {
        yield return new WaitForSecondsRealtime(2f);

        DialoguePanel dialoguePanel = (DialoguePanel)Singleton<PanelManager>.Instance.GetPanel(typeof(DialoguePanel));
        // DialogueShown is the callback; what it does depends on forceRush and softHandHold.
        dialoguePanel.ShowDialogue(dialogueCharacter, dialogueComponent, DialogueShown, true);
    }

    void DialogueShown()
    {
        //Rush the exploration
        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel(typeof(MapPanel)) as MapPanel;

        if (forceRush)
        {
            mapPanel.ForceRush();
            MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(true);
        }
        else if (softHandHold)
        {
            MapPanel panel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            panel.SoftRush(rewardLocation);

            //Show the hand on map button
            if (!panel.gameObject.activeInHierarchy)
                OnPanelHidden(panel);
            // Removing each handler before adding it keeps it subscribed only once, even if
            // DialogueShown runs again.
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
            Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;
        }
        else
        {
            //Show the map and the rushing cat
            mapPanel.ReturnToNormal();
        }
    }

    /// <summary>
    /// When the map opens, the hand is removed, the soft rush selection is applied again, and the
    /// zoomed location view is watched.
    /// </summary>
    void OnPanelShown(Panel panel)
    {
        if (panel is MapPanel)
        {
            //Remove the hand
            SetSoftHand(null);

            //Select the soft row
            MapPanel mapPanel = panel as MapPanel;
            mapPanel.SoftRush(rewardLocation);

            //Listen for events
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomViewDelegate);
        }
    }

    void OnPanelHidden(Panel panel)
    {
        if (panel is MapPanel)
        {
            // When the map is hidden, the hand goes back onto the HUD map button.
            SetSoftHand(Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().GetButtonRect(HUDPanel.Buttons.Map));
        }
    }

    /// <summary>
    /// Closing the zoomed view drops this delegate and calls OnPanelShown again, which sets it once
    /// more, so it stays set for the next zoom while the map is open.
    /// </summary>
    void ZoomViewDelegate(bool shown)
    {
        if (!shown)
        {
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);
            OnPanelShown(Singleton<PanelManager>.Instance.GetPanel<MapPanel>());
        }
    }

    void SetSoftHand(RectTransform target)
    {
        // Every UI hand is cleaned up, not just this moment's, before an optional new one is
        // placed.
        PawManager.Instance.CleanupUIHands();
        tutorialHandSoft = null;

        if (target != null)
        {
            tutorialHandSoft = PawManager.Instance.PlayTapHandOnUI(target);
            tutorialHandSoft.LoopDelay = 2.2f;
        }
    }

    public override void SetReminder() { }
}
