/*
 * Runs a tutorial step in which the player gives a treat to one target cat. A tap hand guides them
 * from the HUD treat button, through the inventory treats tab, to the cat in its room.
 * PrepareMoment resolves the target id and tops up the first treat to at least one. It also moves
 * the camera into the cat's room and subscribes to camera, panel and kitty treat events.
 * OnCameraNodeChange, OnPanelShown and OnPanelHidden move the shared tutorialHand as the player
 * goes, and TreatGiven and TreatComplete finish the moment when the target cat, or any cat if
 * there is no target, is treated. TriggerComplete drops the handlers and re-enables the cats that
 * DisableNonTargetCats turned off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentGiveCatTreat")]
public class StoryMomentGiveCatTreat : StoryMoment
{
    /// <summary>
    /// Set in the asset; holds either a real cat id or one of the placeholders resolved in
    /// PrepareMoment.
    /// </summary>
    [SerializeField]
    string catId;

    /// <summary>
    /// Resolved copy of catId. When it is null or empty, a treat given to any cat completes the
    /// moment.
    /// </summary>
    string targetCatId;
    /// <summary>
    /// The target cat's controller. DisableNonTargetCats leaves it enabled, and OnPanelHidden uses
    /// it for the in-world tap hand.
    /// </summary>
    KittyController worldTapTarget;
    /// <summary>
    /// The hand currently tracked; KillHand releases it through PawManager and then nulls it.
    /// </summary>
    TutorialHand tutorialHand;
    /// <summary>
    /// Room holding the target cat, whose other cats are disabled and later restored. It stays null
    /// when there is no target or no room is found.
    /// </summary>
    RoomManager room;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // Stops setup from running twice, which would add TreatGiven and the camera handler a
        // second time.
        if (prepared)
        {
            return;
        }

        // Works on a copy, so the serialized placeholder in the asset stays as it is for later
        // runs.
        targetCatId = catId;

        // "LAST_COMMON" and "ADOPTED" are placeholders resolved against the player's collection.
        // With no common cat the id becomes null; with no adopted cat the FirstOrDefault result is
        // null and reading catId throws.
        if(targetCatId == "LAST_COMMON")
        {
            var commonCat = PlayerKitties.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
            targetCatId = commonCat != null ? commonCat.catId : null;
            // Points the forced quest's cat condition at the resolved cat, so the quest and the
            // tutorial target the same cat.
            if(OnStateInitialise.forceKittyQuestOnStart != null)
            {
                OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat,  targetCatId);
            }
        }

        if(targetCatId == "ADOPTED")
        {            
            var adoptedCat = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.rarity == KittyController.Rarity.Hero && x.catId != PlayerKitties.Instance.JudeIdentifier);
            targetCatId = adoptedCat.catId;
            if(OnStateInitialise.forceKittyQuestOnStart != null)
            {
                OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat,  targetCatId);
            }

        }

        base.PrepareMoment(firstMomentAfterRestart);
        SetReminderTick(false);
        //ensure we have at least one treat
        Treat tr = PlayerTreats.Instance.GetTreat(TreatsManager.Instance.Treats[0].TreatId);
        if (tr != null)
        {
            // Adds exactly one only when the stock is below one; for example 0 becomes 1 while 3
            // stays 3. The save runs either way.
            if (tr.amount < 1)
            {
                tr.amount++;
            }
            PlayerTreats.Instance.SaveTreats();
        }

        var hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowButtons();
        hudPanel.HighlightTreat();
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Treats });
        // Treat cancelation stays off for the tutorial; TreatGiven turns it back on.
        hudPanel.EnableTreatCancelation = false;

        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Treats));
        tutorialHand.LoopDelay = 1.5f;
        TreatsManager.Instance.ConfigureForFTU(targetCatId);
        KittyController.onTreatGiven +=  TreatGiven;
        // Removing before adding leaves a single TreatComplete subscription even if an earlier run
        // left one attached.
        KittyController.onTreatAnimationComplete -=  TreatComplete;
        KittyController.onTreatAnimationComplete +=  TreatComplete;

        if(!string.IsNullOrEmpty(targetCatId))
        {
            room = HouseController.Instance.FindRoomWithCat(targetCatId);

            if(room != null)
            {
                MasterCamera.Instance.EnterRoomCam(room);
                // Keeps the player in this room until TreatComplete lifts the lock.
                MasterCamera.Instance.LockPlayerInRoom = true;
            }

            if(HouseController.Instance.FindCatInRooms(targetCatId) != null)
            {
                worldTapTarget =  HouseController.Instance.FindCatInRooms(targetCatId).GetComponent<KittyController>();               
            }

            // After one frame, the other cats in the room lose drag and tap, leaving only the
            // target usable.
            StoryMomentManager.Instance.StartCoroutine(Delay(1, delegate{
                DisableNonTargetCats();
            }));       
        }

        MasterCamera.onCameraNodeTypeChanged += OnCameraNodeChange;
        // Called once directly so the hand and panel handler match the current camera without
        // waiting for a change event.
        OnCameraNodeChange(MasterCamera.Instance.CurrentCamType);



    }

    void OnPanelShown(Panel panel)
    {
        // Only the inventory panel matters here. The handler swaps itself for the hidden handler,
        // so the next close of the inventory continues the flow.
        if(panel is InventoryPanel)
        {
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;
            KillHand();
            Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().LockDown(2, false, 0, -99, true, true);

            var invPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();

            // Exact type check: the close lock, cell tap and HUD lock apply only when the
            // inventory opened on the treats tab.
            if(invPanel.CurrentInventoryCategoryContainer.GetType() == typeof(InventoryPanelTreatsContainer))
            {
                invPanel.LockClose();
                StoryMomentManager.Instance.StartCoroutine(PlayTreatTap(invPanel));
                var hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
                hud.LockButtons(hud.AllButtons());
            }

        }
    }

    IEnumerator PlayTreatTap(InventoryPanel invPanel)
    {
        // Waits half a second of real time, unaffected by time scale, before tapping the cell at
        // index 0. That is the cell the treats container leaves interactable during the first-time
        // flow.
        yield return new WaitForSecondsRealtime(0.5f);
        InventoryShopPanelCell cell = ((InventoryPanelTreatsContainer)invPanel.CurrentInventoryCategoryContainer).GetCellAtIndex(0);
        if(cell != null)
        {
            invPanel.PlayTapOnCell(cell);
        }
    }

    void OnPanelHidden(Panel panel)
    {
        if(panel is InventoryPanel)
        {
            // Unsubscribes at once so this runs for one close. OnCameraNodeChange registers
            // OnPanelShown again whenever the camera leaves kitty view.
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

            if(worldTapTarget != null)
            {
                // Moves the hand onto the target cat's camera node in the world, so the next tap
                // goes to the cat.
                tutorialHand = PawManager.Instance.PlayTapHandInWorld(worldTapTarget.GetComponentInChildren<CameraNode>().transform);
                tutorialHand.LoopDelay = 1.5f;
            }
            ((InventoryPanel)panel).SetCloseToNormal();    
        }

        // No hand is wanted in kitty view, so it is removed whichever panel closed.
        if(MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
        }

    }

    void OnCameraNodeChange(CameraNode.CameraNodeTypes camType)
    {
        // Outside kitty view the hand returns to the HUD treat button and OnPanelShown is
        // registered again. Removing it first avoids a duplicate handler.
        if(camType != CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().GetButtonRect(HUDPanel.Buttons.Treats));
            tutorialHand.LoopDelay = 1.5f;
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        }

         if(camType == CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
        }

    }



    void TreatGiven(KittyController kitty)
    {

        // Treats given to other cats are ignored unless no target was resolved.
        if(string.IsNullOrEmpty(targetCatId) || targetCatId == kitty.Attributes.catId)
        {
            // Unhooks the camera and treat-given handlers so this block runs once. It then hides
            // the HUD and locks the camera on the cat until TreatComplete.
            MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
            KillUITap();
            KittyController.onTreatGiven -=  TreatGiven;
            var hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            hudPanel.HighlightTreat(false);
            hudPanel.LockButtons(hudPanel.AllButtons());
            hudPanel.HideButtons();
            hudPanel.EnableTreatCancelation = true;
            KillHand();
            SetTick();
            // Enters kitty cam only when the camera is not already on this cat.
            if(MasterCamera.Instance.CurrentKittyCamKitty != kitty)
            {
                MasterCamera.Instance.EnterKittyCam(kitty);
            }
            MasterCamera.Instance.LockPlayerInRoom = true;
            MasterCamera.Instance.LockPlayerInKitty = true;
            MasterCamera.Instance.LockKittyDrag  = true;
            MasterCamera.Instance.LockKittyTap = true;
            TreatsManager.Instance.ReturnToNormal();
        }

    }

    void TreatComplete(KittyController kitty)
    {
        // Completion waits for the animation-complete event, not the give event. Afterwards the
        // room and kitty locks are lifted, but drag and tap stay locked.
        if(string.IsNullOrEmpty(targetCatId) || targetCatId == kitty.Attributes.catId)
        {
            UnlockAllGestures();
            TriggerComplete();
            MasterCamera.Instance.LockPlayerInRoom = false;
            MasterCamera.Instance.LockPlayerInKitty = false;
            MasterCamera.Instance.LockKittyDrag  = true;
            MasterCamera.Instance.LockKittyTap = true;
        }
    }

    //Clean up
    void KillHand()
    {
        // Nulling the reference makes later calls do nothing until a new hand is assigned.
        if (tutorialHand != null)
        {        
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    protected override void TriggerComplete()
    {
        // After the base completion, every handler this moment may have added is removed.
        // Completion can come before the panel handlers have unsubscribed themselves.
        base.TriggerComplete();

        KillHand();
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        KittyController.onTreatGiven -=  TreatGiven;
        KittyController.onTreatAnimationComplete -=  TreatComplete;
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().UnlockDetails();
        RestoreAllCats();
    }

    IEnumerator HideCatMenuIE()
    {
        // With no target it ends at once; otherwise it waits to the end of the frame, then hides
        // the target cat's menu if the cat is found.
        if(string.IsNullOrEmpty(targetCatId))
        {
            yield break;
        }
        yield return new WaitForEndOfFrame();
        GameObject targetCatGO = HouseController.Instance.FindCatInRooms(targetCatId);
        if(targetCatGO != null)
        {
            targetCatGO.GetComponent<KittyController>().HideCatMenu();
        }
    }

    void DisableNonTargetCats()
    {
        if(room != null)
        {
            foreach (KittyController kc in room.RoomKitties.KittiesInRoom)
            {
                if(kc == worldTapTarget)
                {
                    continue;
                }
                
                // Each other cat loses dragging and its first child collider, so only the target
                // can be dragged or tapped.
                kc.GetComponent<DragKitty>().enabled = false;
                kc.GetComponentInChildren<Collider>().enabled = false;
            }
        }
    }

    void RestoreAllCats()
    {
        if(room != null)
        {
            foreach (KittyController kc in room.RoomKitties.KittiesInRoom)
            {
                // Re-enables every cat listed in the room when completion runs, including the
                // target, which was never disabled.
                kc.GetComponent<DragKitty>().enabled = true;
                kc.GetComponentInChildren<Collider>().enabled = true;
            }
        }
    }

    IEnumerator Delay(int frames, System.Action action)
	{
		if(action == null)
		{
			yield break;
		}

		// Post-decrement means frames = 1 yields once and then runs the action, while 0 or less
		// runs it at once.
		while(frames-- > 0)
		{
			yield return null;
		}

		action();
	}
}
