/*
 * Tutorial story moment that leads the player through dragging a kitty onto furniture, entering
 * Jude's kitty camera, giving a treat and adopting Jude, and then out of the camera. TriggerMoment
 * finds the TutorialRoom and hooks callbacks on Jude and on the hero cats Boots, Custard and Taco.
 * Those callbacks move interactionStage through Drag, EnterKittyCam, GiveTreat and ExitKittyCam,
 * and the drop, camera-enter and camera-exit handlers check it before acting. Timed steps run as
 * coroutines on StoryMomentManager, HouseController or CoroutineHelper. When Jude leaves the kitty
 * camera in the last stage, every hooked callback is cleared and the moment completes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentDragKitty")]
public class StoryMomentKittyInteraction : StoryMoment
{
    [SerializeField] private DialogueComponent[] dialogueDrag;
    [SerializeField] private DialogueComponent[] dialogueEnterKittyCam;
    [SerializeField] private DialogueComponent[] dialogueTreatGiven;
    
    /// <summary>
    /// Found in TriggerMoment; every stage handler relies on it being set.
    /// </summary>
    private TutorialRoom tutorialRoom;
    /// <summary>
    /// Id of the kitty dropped on furniture in the drag stage; it decides which cat gets the forced
    /// XP reward.
    /// </summary>
    private string catId;
    
    /// <summary>
    /// The current step. The drop and camera handlers compare against it, so a callback arriving in
    /// the wrong step is ignored.
    /// </summary>
    private InteractionStage interactionStage;
    
    /// <summary>
    /// Kept so that entering the kitty camera can stop the drag follow-up, and exiting it can stop
    /// the pending treat step.
    /// </summary>
    private Coroutine dropOnFurnitureCoroutine;
    private Coroutine enterKittyCamCoroutine;

    private TutorialHand tutorialHand;
    
    private enum InteractionStage
    {
        Drag,
        EnterKittyCam,
        GiveTreat,
        ExitKittyCam
    }
    
    public override bool IsUIMoment()
    {
        return false;
    }

    /// <summary>
    /// Overridden empty so the base reminder does not run; this moment ticks its reminder itself
    /// through SetReminderTick as stages finish.
    /// </summary>
    public override void SetReminder()
    {
        // Do nothing, until all interaction actions are complete.
    }

    public override void SetTick()
    {
        // Do nothing, until all interaction actions are complete.
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        tutorialRoom = FindObjectOfType<TutorialRoom>();

        // Without a TutorialRoom the tutorial is skipped and the moment completes at once.
        if (tutorialRoom == null)
        {
            TriggerComplete();
            return;
        }
        
        HouseController.Instance.StartCoroutine(StartTutorial());
    }

    private IEnumerator StartTutorial()
    {
        // Wait for the 3D world node to be initialised
        yield return new WaitForEndOfFrame();
        
        // Only Jude gets camera and treat callbacks. The hero cats get only pick-up and drop
        // callbacks, so a drop of any of the four can finish the drag stage.
        tutorialRoom.Jude.pickedUpDelegate = PickedUp;
        tutorialRoom.Jude.droppedOnFurnitureDelegate = DroppedOnFurniture;
        tutorialRoom.Jude.droppedOnGroundDelegate = DroppedOnGround;

        tutorialRoom.Jude.kittyCamEnterDelegate = EnteredKittyCam;
        tutorialRoom.Jude.kittyCamExitDelegate = ExitedKittyCam;

        tutorialRoom.Jude.kittyReceivedTreatDelegate = TreatGiven;
        tutorialRoom.Jude.kittyTreatCompleteDelegate = TreatComplete;

        SetHeroCatTriggers();
        
        // Reminder text 0 covers dragging; texts 1 and 2 are set when the tap-Jude and treat steps
        // start.
        SetReminderText(GetReminderText(0));
        
        RunDragTutorial();
    }

    private void SetHeroCatTriggers()
    {
        tutorialRoom.Boots.pickedUpDelegate = PickedUp;
        tutorialRoom.Boots.droppedOnFurnitureDelegate = DroppedOnFurniture;
        tutorialRoom.Boots.droppedOnGroundDelegate = DroppedOnGround;
        
        tutorialRoom.Custard.pickedUpDelegate = PickedUp;
        tutorialRoom.Custard.droppedOnFurnitureDelegate = DroppedOnFurniture;
        tutorialRoom.Custard.droppedOnGroundDelegate = DroppedOnGround;
        
        tutorialRoom.Taco.pickedUpDelegate = PickedUp;
        tutorialRoom.Taco.droppedOnFurnitureDelegate = DroppedOnFurniture;
        tutorialRoom.Taco.droppedOnGroundDelegate = DroppedOnGround;
    }
    
    private void RunDragTutorial()
    {
        interactionStage = InteractionStage.Drag;
        tutorialRoom.DragFromJudeToFurniture();
    }

    private void RunEnterKittyCamTutorial()
    {
        tutorialRoom.TapOnJude();
        SetReminderText(GetReminderText(1));
    }

    private void RunTreatTutorial()
    {
        // Give 1 treat
        Treat treat = PlayerTreats.Instance.GetTreat(TreatsManager.Instance.Treats[0].TreatId);
        if (treat != null)
        {
            if (treat.amount < 1)
            {
                treat.amount++;
            }

            PlayerTreats.Instance.SaveTreats();
        }

        // Highlight treat menu button
        
        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowButtons(true);
        // Map, MyStuff and Shop are locked. Treats is not in the list, and it gets the highlight
        // and the tap hand.
        hudPanel.LockButtons(new List<HUDPanel.Buttons>(){HUDPanel.Buttons.Map, HUDPanel.Buttons.MyStuff, HUDPanel.Buttons.Shop});
        hudPanel.HighlightTreat(true);
        
        // OnPanelShown removes itself the first time an InventoryPanel appears.
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        // Tap hand on the treats button.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Treats), 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
        // The treat flow stays set for Jude's cat id until ReturnToNormal is called when the
        // camera is exited.
        TreatsManager.Instance.ConfigureForFTU(tutorialRoom.Jude.Attributes.catId, true);
        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().onShowDelegate = InventoryPanelShown;
        
        SetReminderText(GetReminderText(2));
    }
    
    private void InventoryPanelShown()
    {
        // The LockDown arguments are passed as they stand. The tap goes on the first cell only
        // when the current category container is exactly InventoryPanelTreatsContainer, since the
        // GetType comparison does not match subclasses.
        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().LockDown(2, true, 0, -99, true, true, false);
        
        InventoryPanel inventoryPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();

        if (inventoryPanel.CurrentInventoryCategoryContainer.GetType() == typeof(InventoryPanelTreatsContainer))
        {
            InventoryShopPanelCell targetCell = ((InventoryPanelTreatsContainer)inventoryPanel.CurrentInventoryCategoryContainer).GetCellAtIndex(0);
            if (targetCell != null)
            {
                inventoryPanel.PlayTapOnCell(targetCell);
            }
        }
    }
    
    // Treat given
    private void TreatGiven()
    {
        // Runs from Jude's kittyReceivedTreatDelegate. The flow goes on to the adopt step only
        // when feeding ends in TreatComplete.
        SetReminderTick(true);
        
        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.HighlightTreat(false);
        hudPanel.LockButtons(hudPanel.AllButtons());
        hudPanel.HideButtons(false);

        PawManager.Instance.CleanupAllHands(true);
    }

    // Feeding complete
    private void TreatComplete()
    {
        // Unlocks the gestures that were locked on entering the camera; RunExitKittyCamTutorial
        // unlocks them again before the adopt step.
        UnlockAllGestures();
        RunExitKittyCamTutorial();
    }

    private void RunExitKittyCamTutorial()
    {
        // The stage must be ExitKittyCam before Jude leaves the camera, or ExitedKittyCam would
        // ignore the exit.
        interactionStage = InteractionStage.ExitKittyCam;

        UnlockAllGestures();
        RunAdoptJudeTutorial();
    }

    private void RunAdoptJudeTutorial()
    {
        ChooseCatPanel chooseCatPanel = Singleton<PanelManager>.Instance.GetPanel<ChooseCatPanel>();
        // Chained callbacks: closing the choose panel shows AdoptedKittyPanel for the same kitty.
        // Closing that one resets the camera node and makes Jude exit the kitty camera, which
        // fires ExitedKittyCam and finishes the moment.
        chooseCatPanel.ConfigureWithCat(PlayerDataManager.Instance.ChooseCats.FirstAdoptedKitty, () =>
        {
            AdoptedKittyPanel adoptPanel = Singleton<PanelManager>.Instance.GetPanel<AdoptedKittyPanel>();
            adoptPanel.ShowWithKitty(PlayerDataManager.Instance.ChooseCats.FirstAdoptedKitty, () =>
            {
                MasterCamera.Instance.ResetDefaultCamNodePosition();
                tutorialRoom.Jude.KittyCamExit();
            });
        });
        
        // Started on CoroutineHelper and delayed 0.5 real seconds; the hand needs the panel's
        // first cell, which ConfigureWithCat has already created.
        CoroutineHelper.Instance.StartCoroutine(ShowChoosePanelFTUHand(chooseCatPanel, 0.5f));
    }

    private IEnumerator ShowChoosePanelFTUHand(ChooseCatPanel panel, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        
        panel.ShowFTUHandOnAdoptButton();
    }

    private void AdoptJudeComplete()
    {
        SetReminderText(GetReminderText(3));
    }

    // PICKED UP
    private void PickedUp()
    {
        // A pick-up of any hooked kitty calls Interrupt on the tutorial room, whatever the stage.
        tutorialRoom.Interrupt();
    }

    // DROPPED ON FURNITURE
    private void DroppedOnFurniture(string catId)
    {
        // Only the first furniture drop counts. DroppedOnFurnitureComplete switches the stage to
        // EnterKittyCam at once, so later drops fall through.
        if (interactionStage == InteractionStage.Drag)
        {
            this.catId = catId;
            
            tutorialRoom.CancelDelayedHand();
            SetReminderTick(true);
            
            if (interactionStage == InteractionStage.Drag)
            {
                dropOnFurnitureCoroutine = StoryMomentManager.Instance.StartCoroutine(DroppedOnFurnitureComplete());
            }
        }
    }

    // DROPPED ON GROUND
    private void DroppedOnGround()
    {
        // Dropping a kitty on the ground locks tapping only while the drag stage is still current.
        if (interactionStage == InteractionStage.Drag)
        {
            // Lock tap functionality from the player.
            LockTap();
        }
    }

    /// <summary>
    /// These waits use scaled time, unlike the real-time waits elsewhere. The sequence is 8 s, then
    /// 10 forced XP for the dropped cat if its id matches one of the four, 1 s, the drag dialogue,
    /// 0.3 s and the tap-Jude prompt. An id that matches none of the four gets no reward.
    /// </summary>
    private IEnumerator DroppedOnFurnitureComplete()
    {
        interactionStage = InteractionStage.EnterKittyCam;
        yield return new WaitForSeconds(8);

        if (catId == PlayerKitties.Instance.JudeIdentifier)
        {
            tutorialRoom.Jude.ForceXPReward(10);
        }
        else if (catId == PlayerKitties.Instance.BootsIdentifier)
        {
            tutorialRoom.Boots.ForceXPReward(10);
        }
        else if (catId == PlayerKitties.Instance.CustardIdentifier)
        {
            tutorialRoom.Custard.ForceXPReward(10);
        }
        else if (catId == PlayerKitties.Instance.TacoIdentifier)
        {
            tutorialRoom.Taco.ForceXPReward(10);
        }
        
        yield return new WaitForSeconds(1);
        
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>()
            .ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueDrag, null, false);
        
        yield return new WaitForSeconds(0.3f);
        
        RunEnterKittyCamTutorial();
    }

    // ENTERED KITTY CAM
    private void EnteredKittyCam()
    {
        // Stops the drag follow-up if it is still running, so entering the camera early skips its
        // XP reward, dialogue and tap prompt.
        if (dropOnFurnitureCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(dropOnFurnitureCoroutine);
        }
        
        if (interactionStage == InteractionStage.EnterKittyCam)
        {
            // Only set the reminder if we are currently in the 'enter kitty cam' stage.
            SetReminderTick(true);

            // Idle Jude      
            tutorialRoom.Jude.ForceIdle(0);
            tutorialRoom.Jude.transform.LookAt(MasterCamera.Instance.WorldSpaceUICam.transform);
            // The treat step starts after 5 seconds of scaled time through EnterKittyCamComplete,
            // which first moves the stage to GiveTreat.
            enterKittyCamCoroutine = StoryMomentManager.Instance.StartCoroutine(EnterKittyCamComplete());

            tutorialRoom.CancelDelayedHand();
            
            LockAllGestures();
        }
    }
    
    private IEnumerator EnterKittyCamComplete()
    {
        interactionStage = InteractionStage.GiveTreat;
        yield return new WaitForSeconds(5);
        EnterKittyCamDialogueComplete();
    }

    private void EnterKittyCamDialogueComplete()
    {
        RunTreatTutorial();
    }

    // EXITED KITTY CAM
    private void ExitedKittyCam()
    {
        // Exits before the final stage are ignored, so leaving the camera early does not finish
        // the tutorial.
        if (interactionStage != InteractionStage.ExitKittyCam)
        {
            return;
        }
        
        // Stops the pending treat step if it is still waiting.
        if (enterKittyCamCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(enterKittyCamCoroutine);
        }
        
        LockAllGestures();
        SetReminderTick(true);

        AllStagesComplete();
        tutorialRoom.CancelDelayedHand();
        // Undoes the treat setup made in RunTreatTutorial.
        TreatsManager.Instance.ReturnToNormal();
    }

    private void AllStagesComplete()
    {
        // Set all registered triggers to null.
        tutorialRoom.Jude.pickedUpDelegate = null;
        tutorialRoom.Jude.droppedOnFurnitureDelegate = null;
        tutorialRoom.Jude.droppedOnGroundDelegate = null;
        
        tutorialRoom.Jude.kittyCamEnterDelegate = null;
        tutorialRoom.Jude.kittyCamExitDelegate = null;

        tutorialRoom.Jude.kittyReceivedTreatDelegate = null;
        tutorialRoom.Jude.kittyTreatCompleteDelegate = null;

        tutorialRoom.Boots.pickedUpDelegate = null;
        tutorialRoom.Boots.droppedOnFurnitureDelegate = null;
        tutorialRoom.Boots.droppedOnGroundDelegate = null;
        
        tutorialRoom.Custard.pickedUpDelegate = null;
        tutorialRoom.Custard.droppedOnFurnitureDelegate = null;
        tutorialRoom.Custard.droppedOnGroundDelegate = null;
        
        tutorialRoom.Taco.pickedUpDelegate = null;
        tutorialRoom.Taco.droppedOnFurnitureDelegate = null;
        tutorialRoom.Taco.droppedOnGroundDelegate = null;

        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().onShowDelegate = null;

        tutorialRoom.CancelDelayedHand();
        LockAllGestures();
        
        TriggerComplete();
    }

    void OnPanelShown(Panel panel)
    {
        // Runs on the first InventoryPanel shown after the treat step starts. It removes the
        // treats-button hand and the UI tap, then unsubscribes so it runs only once.
        if (panel is InventoryPanel)
        {
            // Cleanup for last hand
            if (tutorialHand != null)
            {
                PawManager.Instance.CleanupHand(tutorialHand, true);
                tutorialHand = null;
            }
            KillUITap();
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        }
    }
}
