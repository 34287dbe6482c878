/*
 * Scripted tutorial moment that walks the player through giving a hat to a kitty. PrepareMoment
 * subscribes to panel, camera and hat-given events, resolves the target room and kitty, pins room
 * selection to that room and opens the inventory. The handlers then lock the inventory to the hats
 * tab, adjust the room and cat selection panels, and move a tap hand onto the target kitty. When a
 * hat is given, a second dialogue plays and TriggerComplete unsubscribes everything, restores the
 * cats and marks the moment complete. dialogueComponents needs at least two entries, since indexes
 * 0 and 1 are used.
 */
using UnityEngine;
using DG.Tweening;
using TorvaRa;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

[CreateAssetMenu( fileName = "New StoryMomentHatsFound.asset", menuName = "KittyKeeper/StoryMoments/MomentHatsFound" )]
public class StoryMomentHatsFound : StoryMoment
{
	[SerializeField]
	private string roomNumber;

    [SerializeField]
    private string kittyId;

    private KittyController worldTapTarget;
    /// <summary>
    /// The kitty is looked up lazily and cached once found; with the ANY kitty id it stays null, so
    /// no world hand is shown.
    /// </summary>
    private KittyController WorldTapTarget
    {
        get
        {
            if( worldTapTarget == null &&
                targetKittyId != IDENTIFIER_ANY)
            {
                var kittyCtrl = HouseController.Instance.FindCatInRooms( targetKittyId );
                if( kittyCtrl != null )
                {
                    worldTapTarget = kittyCtrl.GetComponent<KittyController>();
                }
            }
            return worldTapTarget;
        }
    }

    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    const string IDENTIFIER_ANY = "ANY";
    string targetKittyId;
    CustomKittyAttributes targetKitty;
    string targetRoomId;
    RoomManager targetRoom;

	public DialogueComponent[] dialogueComponents;
	private TutorialHand tutorialHand;

    public override bool IsUIMoment()
    {
        return true;
    }

    /// <summary>
    /// An empty name falls back to the house's default room and takes its number. ANY leaves the
    /// room null, which turns the cat disable and restore steps into no-ops.
    /// </summary>
    void SetTargetRoom( string roomNumber )
    {
        if (string.IsNullOrEmpty(roomNumber) == false)
        {
            targetRoomId = roomNumber;
            if( targetRoomId == IDENTIFIER_ANY )
            {
                targetRoom = null;
            }
            else
            {
                targetRoom = HouseController.Instance.GetRoom(targetRoomId);
            }
        }
        else
        {
            targetRoom = HouseController.Instance.DefaultRoom;
            targetRoomId = targetRoom.RoomNumber;
        }
    }

    /// <summary>
    /// An empty id falls back to the Jude kitty and ANY leaves the kitty null. Any other id takes
    /// the first collection entry with a matching cat id, or null if there is none.
    /// </summary>
    void SetTargetKitty( string kittyId )
    {
        if (string.IsNullOrEmpty(kittyId) == false)
        {
            targetKittyId = kittyId;
            if( targetKittyId == IDENTIFIER_ANY )
            {
                targetKitty = null;
            }
            else
            {
                targetKitty = PlayerKitties.Instance.CatCollection.FirstOrDefault((CustomKittyAttributes x) => x.catId == targetKittyId);
            }
        }
        else
        {
            targetKittyId = PlayerKitties.Instance.JudeIdentifier;
            targetKitty = PlayerKitties.Instance.Jude;
        }
    }

    //START
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
		// The prepared flag stops the setup from running twice.
		if(prepared) return;

        base.PrepareMoment(false);

        MasterCamera.Instance.EnterPanCam(true);

        // Removing each handler before adding it keeps it subscribed only once, even if
        // preparation runs again.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        KittyController.onHatGiven -= HatGiven;
        KittyController.onHatGiven += HatGiven;

        SetTargetRoom( roomNumber );
        SetTargetKitty( kittyId );

        // Set this room in the room selection panel and switch to it.  Prevents the dialogue from triggering somewhere else.
        if (targetRoomId != IDENTIFIER_ANY)
        {
            RoomSelectionManager.Instance.ForceSingleRoomID = targetRoomId;
        }

        MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
        MasterCamera.onCameraNodeTypeChanged += OnCameraNodeChange;

        //First open the inventory panel
        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Show();

	}
	
    /// <summary>
    /// Waits in unscaled real time, so a zero time scale does not hold it back, then loops a tap
    /// hand on the HUD inventory button.
    /// </summary>
    IEnumerator DelayTutorialHand( float delay )
    {
	    yield return new WaitForSecondsRealtime( delay );
	    var hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI( hud.InventoryButton.GetComponent<RectTransform>(), 0.3f );
		tutorialHand.LoopDelay = 1.5f;
    } 

    void OnPanelShown( Panel panel )
    {
        if (panel is InventoryPanel)
        {
            KillHand();

            InventoryPanel inventoryPanel = panel as InventoryPanel;
            // Locks to the hats tab and blocks closing so the player must carry on with the hat
            // flow.
            inventoryPanel.LockDown( 1, true, 0, -99, true, true, false);
            inventoryPanel.LockClose();
            // When this first dialogue closes, a guiding hand is placed on the first inventory
            // cell.
            DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0],
                () => 
            {
                inventoryPanel.ShowFTUHandOnFirstCell();
            }, true);
        }

        if (panel is RoomSelectorPanel)
        {
            RoomSelectorPanel roomSelector = panel as RoomSelectorPanel;
            roomSelector.CloseButton.gameObject.SetActive(false);
        }

        if (panel is SelectCatPanel)
        {
            SelectCatPanel select = panel as SelectCatPanel;
            select.ConfigureForFTU();
        }
    }
    void OnPanelHidden(Panel panel)
    {
        if (panel is RoomSelectorPanel)
        {
            RoomSelectorPanel roomSelector = panel as RoomSelectorPanel;
            roomSelector.CloseButton.gameObject.SetActive(true);

            // Disabling the other cats waits one frame after the room selector hides, and runs on
            // the manager's coroutine runner because this asset cannot start coroutines itself.
            StoryMomentManager.Instance.StartCoroutine(Delay(1, DisableNonTargetCats));
        }

        if (panel is SelectCatPanel)
        {
            SelectCatPanel select = panel as SelectCatPanel;
            select.ReturnToNormal();
        }
    }
    void OnCameraNodeChange(CameraNode.CameraNodeTypes camType)
    {
        // Away from the kitty camera, the hand is rebuilt on the target kitty; on the kitty camera
        // it is only removed.
        if (camType != CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();

            if( WorldTapTarget != null )
            {
                tutorialHand = PawManager.Instance.PlayTapHandInWorld(
                    WorldTapTarget.transform, 0f );
                tutorialHand.LoopDelay = 1.5f;
            }
        }

        if (camType == CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
        }
    }
    void DisableNonTargetCats()
    {
        if( targetRoom != null )
        {
            // Every other kitty in the room loses dragging, its collider and its hat menu, which
            // leaves the target as the only cat that can be tapped.
            foreach ( KittyController kitty in targetRoom.RoomKitties.KittiesInRoom )
            {
                if ( kitty == WorldTapTarget )
                    continue;

                kitty.GetComponent<DragKitty>().enabled = false;
                kitty.GetComponentInChildren<Collider>().enabled = false;
                kitty.GetComponent<KittyController>().HatMenu.gameObject.SetActive(false);
            }
        }
    }
    void RestoreAllCats()
    {
        if( targetRoom != null )
        {
            foreach( KittyController kitty in targetRoom.RoomKitties.KittiesInRoom )
            {
                // Only dragging and colliders are turned back on here.
                kitty.GetComponent<DragKitty>().enabled = true;
                kitty.GetComponentInChildren<Collider>().enabled = true;
            }
        }
    }
    IEnumerator Delay( int frames, System.Action action )
    {
        if( action != null )
        {
            // Yields one frame per count before running the action: with 1 the action runs on the
            // next frame, with 0 it runs at once. A null action ends without waiting.
            while( frames-- > 0 )
                yield return null;
            action();
        }
    }
    void KillHand()
    {
        if( tutorialHand != null )
        {
            // Clearing the field tells later calls that no hand is active.
            PawManager.Instance.CleanupHand( tutorialHand, true );
            tutorialHand = null;
        }
    }

    void HatGiven( KittyController kitty )
    {
        // Shows the second dialogue line with the kitty that received the hat; when it closes, the
        // moment completes.
        DialoguePanel.ShowDialogueWithKitty( kitty.Attributes, new DialogueComponent[]
        {
            dialogueComponents[1]
        },
            () => TriggerComplete(), true);
    }

    //UPDATE
    public override void TriggerMoment()
    {

        base.TriggerMoment();
    }

    //END
    protected override void TriggerComplete()
    {
        // Undoes every subscription made in PrepareMoment and restores the inventory close button
        // and the cats before passing completion to the manager and the base class.
        MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
        KillHand();

        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().SetCloseToNormal();

        KittyController.onHatGiven -= HatGiven;
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        RestoreAllCats();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
        // This moment sets no reminder.
        return;
    }
}
