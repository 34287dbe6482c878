/*
 * Lets the player pick a cat by tapping it in the 3D scene and reports the choice through
 * catSelectionDelegate. While shown it forces MasterCamera's LockPlayerInRoom on and keeps the HUD
 * sliding drawer hidden, restoring the earlier lock and re-showing the drawer on hide. A TouchKit
 * tap recognizer is created on each show and removed on hide. The close and change-room buttons
 * are toggled by SetCancelEnabled and AllowRoomChange, and ConfigureForFTU or ReturnToNormal
 * adjust their interactability.
 */
using UnityEngine;
using TorvaRa;

public class SelectCatPanel : Panel
{
    public delegate void CatSelectionDelegate(KittyController selected);
    public CatSelectionDelegate catSelectionDelegate;

    private bool blockConfigureTap = false;
    public bool BlockConfigureTap
    {
        get
        {
            return blockConfigureTap;
        }
        set
        {
            blockConfigureTap = value;
        }
    }

    [SerializeField] private KittyButton closeButton;
    [SerializeField] private KittyButton changeRoomButton;

    private TKTapRecognizer tapRecognizer;
    private bool wasLockingInRoomBeforeShow;

    private HUDPanel hud;
    private HUDPanel Hud
    {
        get
        {
            if (hud == null)
            {
                hud = PanelManager.Instance.GetPanel<HUDPanel>();
            }
            return hud;
        }
    }

    public delegate void HatRoomChangeDelegate();
    public HatRoomChangeDelegate hatRoomChangeDelegate;

    public void ConfigureForFTU()
    {
        closeButton.Interactable = false;
    }

    public void ReturnToNormal()
    {
        changeRoomButton.Interactable = true;
        closeButton.Interactable = true;
    }

    protected override void OnShow()
    {
        base.OnShow();

        wasLockingInRoomBeforeShow = MasterCamera.Instance.LockPlayerInRoom;
        MasterCamera.Instance.LockPlayerInRoom = true;

        ConfigureTap();

        // Reset on each show, after the recognizer is created, so a block set during an earlier
        // showing does not carry over.
        blockConfigureTap = false;
        Hud.SlidingDrawer.gameObject.SetActive(false);
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        MasterCamera.Instance.LockPlayerInRoom = wasLockingInRoomBeforeShow;
        blockConfigureTap = false;
        Hud.SlidingDrawer.gameObject.SetActive(true);

        base.OnHide();
    }

    void Update()
    {
        // Checked every frame while this component is enabled, so anything that re-activates the
        // drawer is undone by the next frame.
        if (Hud.SlidingDrawer.gameObject.activeSelf)
        {
            Hud.SlidingDrawer.gameObject.SetActive(false); //Keep dissapeared
        }
    }

    public void Cancel()
    {
        if (catSelectionDelegate != null)
        {
            // The delegate gets null on cancel, the same value it gets for a tapped node without a
            // KittyController.
            catSelectionDelegate(null);
        }

        Hide();
    }

    //Tap Logic
    void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += (r) =>
        {
            Ray ray = Camera.main.ScreenPointToRay(tapRecognizer.touchLocation());
            RaycastHit hit;
            
            // The mask is one bit at the Kitty layer's index; for layer 9 it would be 1 << 9 =
            // 512, so only colliders on that layer can be hit.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << UnityEngine.LayerMask.NameToLayer(Utils.LayerMasks.Kitty)))
            {
                if (blockConfigureTap) { return; }
                if (hit.transform.GetComponent<CameraNode>() != null)
                {
                    // The KittyController sits on the hit node's parent; when it is missing,
                    // SelectedKitty is left unchanged but the delegate is still called with null
                    // and the panel hides.
                    KittyController kittyController = hit.transform.parent.gameObject.GetComponent<KittyController>();
                    if (kittyController != null)
                    {
                        PlayerKitties.Instance.SelectedKitty = kittyController.Attributes;
                    }


                    if (catSelectionDelegate != null)
                    {
                        catSelectionDelegate(kittyController);
                    }
                    Hide();
                }
            }
        };
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    #region PublicMethods

    public void SetCancelEnabled(bool cancelEnabled)
    {
        closeButton.gameObject.SetActive(cancelEnabled);
    }

    public void SetCatSelectionDelegate(CatSelectionDelegate catSelectionDelegate = null)
    {
        this.catSelectionDelegate = catSelectionDelegate;
    }

    public void AllowRoomChange(HatRoomChangeDelegate changeRoomDelegate = null)
    {
        hatRoomChangeDelegate = changeRoomDelegate;

        changeRoomButton.gameObject.SetActive(changeRoomDelegate != null);
    }

    public void ChangeRoomPressed()
    {
        if (hatRoomChangeDelegate != null)
        {
            hatRoomChangeDelegate();
        }
    }

    public override void OnBackPressed()
    {
        // Back cancels only when the close button is active in the hierarchy, so
        // SetCancelEnabled(false) also turns back off.
        if (closeButton.gameObject.activeInHierarchy)
        {
            Cancel();
        }
    }

    #endregion
}
