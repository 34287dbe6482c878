/*
 * Walks the player through taking a photo of a cat. PrepareMoment shows the HUD camera button,
 * moves the camera to the cat's room, picks the cat as the world tap target and subscribes to
 * panel and camera-type events. It then calls OnCameraNodeChange once to place the first hand. In
 * room view the hand taps the cat; in kitty view on that cat the player is locked in and the hand
 * taps the HUD camera button; once the photo panel shows, the hand taps that panel's button.
 * TriggerMoment completes at once, and TriggerComplete removes the hand, lifts the room and kitty
 * locks and unsubscribes.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Force Photo.asset", menuName = "KittyKeeper/StoryMoments/MomentForcePhoto")]
public class StoryMomentForcePhoto : StoryMoment
{
 #region Extras
    [Header("Extras")]
    [SerializeField] private string catId;
    #endregion

    private Transform worldTapTarget;
    private TutorialHand tutorialHand;
    /// <summary>
    /// Starts as Placement, so the first OnCameraNodeChange call acts for any other camera type. If
    /// the camera is already in Placement view, no hand is placed until the type changes.
    /// </summary>
    private CameraNode.CameraNodeTypes prevCam = CameraNode.CameraNodeTypes.Placement;

    #region Required Functions
    public override bool IsUIMoment()
    {
        //  HACK: WORKAROUND FOR DEATH CHECK
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) //  Causes issues if we are restarting a moment as opposed to progressing past it
        {
            return;
        }

        base.PrepareMoment(false);

        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowCameraButton(true);
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().LockDetails();

        if (!string.IsNullOrEmpty(catId))
        {
            RoomManager catRoom = HouseController.Instance.FindRoomWithCat(catId);

            if (catRoom != null)
            {
                // When the camera is already on a kitty, it only goes back to room view. The room
                // lock and the tap unlock below apply only when entering catRoom from another
                // view.
                if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
                {
                    MasterCamera.Instance.ReturnToRoom(false);
                }
                else
                {
                    MasterCamera.Instance.EnterRoomCam(catRoom, false);
                    MasterCamera.Instance.LockPlayerInRoom = true;
                    MasterCamera.Instance.LockKittyTap = false;
                }
            }

            if (string.IsNullOrEmpty(catId))
            {
                worldTapTarget = catRoom.RoomKitties.Instance.KittiesInRoom[0].transform;
            }
            else
            {
                // The tap target is the transform of the cat with catId, looked up across all
                // rooms.
                worldTapTarget = HouseController.Instance.FindCatInRooms(catId).transform;
            }

        }
        else
        {
            // An empty catId points the hand at the first cat in the room on view.
            worldTapTarget = HouseController.Instance.CurrentRoom.RoomKitties.Instance.KittiesInRoom[0].transform;
        }

        Singleton<PanelManager>.Instance.GetPanel<TakePhotoPanel>().SetLockOnNextShow();

        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;
        MasterCamera.onCameraNodeTypeChanged += OnCameraNodeChange;

        // Runs the handler for the current view so that the right hand appears without waiting for
        // a change.
        OnCameraNodeChange(MasterCamera.Instance.CurrentCamType);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;

        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        KillHand();

        MasterCamera.Instance.LockPlayerInKitty = false;
        MasterCamera.Instance.LockPlayerInRoom = false;

        MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        base.TriggerComplete();
    }

    #endregion

    #region LocalRoutines

    /// <summary>
    /// Waits to the end of the frame, then hides the cat menu of the kitty on view, if there is
    /// one.
    /// </summary>
    private IEnumerator HideCatMenuIE()    //  Delay it while the cam pans
    {
        yield return new WaitForEndOfFrame();

        if (MasterCamera.Instance.CurrentKittyCamKitty != null)
        {
            MasterCamera.Instance.CurrentKittyCamKitty.HideCatMenu();
        }
    }

#endregion 

    #region Local Functions


    /// <summary>
    /// Acts only when the camera type differs from the last one seen. Kitty view counts only for
    /// the cat with catId, or for any cat when catId is empty. Every other type puts the tap hand
    /// back on worldTapTarget. Example: going from Room to Kitty on the right cat removes the world
    /// hand, locks gestures, taps, drags and both views, and points the hand at the HUD camera
    /// button.
    /// </summary>
    private void OnCameraNodeChange(CameraNode.CameraNodeTypes camType)
    {
        if (camType != prevCam)
        {
            if (camType == CameraNode.CameraNodeTypes.Kitty)
            {
                if (MasterCamera.Instance.CurrentKittyCamKitty != null)
                {
                    if (string.IsNullOrEmpty(catId) || MasterCamera.Instance.CurrentKittyCamKitty.Attributes.catId == catId)
                    {
                        KillHand();

                        MasterCamera.Instance.LockGestures(true);
                        MasterCamera.Instance.LockKittyTap = true;
                        MasterCamera.Instance.LockPlayerInRoom = true;
                        MasterCamera.Instance.LockPlayerInKitty = true;
                        MasterCamera.Instance.LockKittyDrag = true;

                        StoryMomentManager.Instance.StartCoroutine(HideCatMenuIE());

                        tutorialHand = PawManager.Instance.PlayTapHandOnUI(
                            (RectTransform)(Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().CameraButton as Component).transform,
                            0.3f
                            );

                        tutorialHand.LoopDelay = 1.5f;
                    }
                }
            }
            else
            {
                KillHand();

                tutorialHand = PawManager.Instance.PlayTapHandInWorld(worldTapTarget, 0.0f);
                tutorialHand.LoopDelay = 1.5f;
            }
            prevCam = camType;
        }
    }

    /// <summary>
    /// Removes only this moment's hand.
    /// </summary>
    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// When the photo panel shows, the hand moves to that panel's camera button.
    /// </summary>
    private void OnPanelShown(Panel panel)
    {
        if (panel is TakePhotoPanel)
        {
            KillHand();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(
                (RectTransform)(((TakePhotoPanel)panel).CameraButton as Component).transform,
                0.3f
                );

            tutorialHand.LoopDelay = 1.5f;
        }
    }

    /// <summary>
    /// Unsubscribes itself after the first photo panel hide. onPanelShown stays subscribed until
    /// TriggerComplete.
    /// </summary>
    private void OnPanelHidden(Panel panel)
    {
        if (panel is TakePhotoPanel)
        {
            KillHand();
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        }
    }

    #endregion
}
