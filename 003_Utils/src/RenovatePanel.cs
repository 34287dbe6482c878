/*
 * Shows what renovating a room costs in coins and hardware, and starts the renovation when the
 * player confirms. Configure stores the room and shows the panel. OnShow fills in the price and
 * builds one hardware cell per required material. It enables the renovate button only when all
 * hardware is available and shows any pending tutorial hand. Confirming spends the hardware and
 * coins, notifies the story system and the optional callback, records the start time and closes
 * the panel. Closing and hardware purchase can be locked for tutorial steps.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class RenovatePanel : Panel
{
    public delegate void RenovationStartedDelegate ();

    private RoomManager room = null;
    [SerializeField]
    private TextMeshProUGUI priceText = null;
    [SerializeField]
    private KittyButton renovateButton = null;
    private List<RoomUnlock.RequiredMaterial> requiredHardware = null;
    [SerializeField]
    private HardwareCell cellPrefab = null;
    [SerializeField]
    private Transform hardwareBG = null;

    [SerializeField]
    private KittyButton closeButton = null;

    /// <summary>
    /// Passed to each cell when the cell is created, so LockHardwarePurchase must be called before
    /// the panel shows to affect the cells.
    /// </summary>
    private bool lockPurchaseHardware = false;

    private TutorialHand tutorialHand = null;
    /// <summary>
    /// Pending hand target set by ShowCloseHand or ShowBuyHand. It is kept until the panel is
    /// active, so OnShow can still show it, and is cleared once shown.
    /// </summary>
    private RectTransform showHandTarget = null;

    private RenovationStartedDelegate renoStartedDelegate = null;
    public RenovationStartedDelegate RenoStartedDelegate
    {
        get
        {
            return renoStartedDelegate;
        }
        set
        {
            renoStartedDelegate = value;
        }
    }

    protected override void OnShow ()
    {
        base.OnShow();

        // The room must be set through Configure before showing. The "n0" format adds group
        // separators and no decimals, so 12500 becomes 12,500 under an English culture.
        priceText.text = "<sprite name=\"Coin\"> " + room.RoomUnlock.RenovationCost.ToString ("n0");
        requiredHardware = room.RoomUnlock.RequiredMaterials;
        AddItems ();
        SetButton ();
        TryShowHand ();

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RenovatePopupShown, false);
    }

    private void AddRequiredHardwareAmount (string key, int total)
    {
        // Adds only the shortfall: a total of 5 with 3 owned adds 2, while 6 owned adds nothing.
        int count = HardwareManager.Instance.GetHardwareCount (HardwareManager.Instance.GetHardwareItem (key));
        int needed = total - count;
        if (needed > 0)
        {
            HardwareManager.Instance.AddHardware (HardwareManager.Instance.GetHardwareItem (key), needed);
        }
    }

    protected override void OnHide()
    {
        ClearItems();
        closeButton.Pulsing = false;
        KillHand ();
        
        base.OnHide();
    }

    #region CONFIGURE

    public void Configure(RoomManager room)
    {
        this.room = room;
        
        Show();
    }
    #endregion

    #region INPUT_ACTIONS

    public void SetButton ()
    {
        renovateButton.Interactable = true;
        // Any material the player can't remove at its full cost disables the button; the button
        // pulses only when enabled.
        foreach (RoomUnlock.RequiredMaterial material in requiredHardware)
        {
            if (!HardwareManager.Instance.CanRemoveHardware (material.material, material.cost))
            {
                renovateButton.Interactable = false;
            }
        }
        renovateButton.Pulsing = renovateButton.Interactable;
    }

    public void RenovateButtomPressed ()
    {
        // Only coins are checked here; hardware availability is enforced through the interactable
        // state that SetButton gives the button.
        if (!PlayerCurrency.Instance.CanSpendCoins (room.RoomUnlock.RenovationCost))
        {
            Utils.Currency.OnCannotAfford (ShopItemCost.CostTypes.Coin, room.RoomUnlock.RenovationCost);
        }
        else
        {

            foreach (RoomUnlock.RequiredMaterial material in requiredHardware)
            {
                HardwareManager.Instance.SpendHardware(material.material, material.cost);
            }

            PlayerCurrency.Instance.SpendCoins (room.RoomUnlock.RenovationCost, PlayerCurrency.SpendTypes.Renovation, room.Name, "room");

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RoomRenovateStarted, false);

            if (renoStartedDelegate != null)
            {
                renoStartedDelegate.Invoke();
            }

            HouseController.Instance.SetRenovationStartTime (room.RoomNumber);
            Hide ();
        }
    }
    #endregion

    private void AddItems ()
    {
        int i = 0;
        foreach (RoomUnlock.RequiredMaterial material in requiredHardware)
        {
            HardwareCell cell = Instantiate(cellPrefab, hardwareBG);
            if (cell != null)
            {
                // SetButton is handed to each cell as a callback, together with the cell's index
                // and the current purchase lock.
                cell.Configure(i, material, SetButton, lockPurchaseHardware);
            }
            ++i;
        }
    }

    private void InsufficientCurrency (int index)
    {
        ShopCurrencyPanel shopPanel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
        if (shopPanel != null)
        {
            shopPanel.SelectTab (index);
        }
    }

    private void ClearItems ()
    {

            // Destroys every child of the container, not only cells; Unity defers the destruction
            // to the end of the frame.
            foreach (Transform child in hardwareBG)
            {
                Destroy (child.gameObject);
            }
    }

    public void LockClose (bool lockClose = true)
    {
        closeButton.Interactable = !lockClose;
    }

    public void LockHardwarePurchase (bool lockPurchase = true)
    {
        lockPurchaseHardware = lockPurchase;
    }

    #region TUTORIAL

    public void PulseClose ()
    {
        closeButton.Pulsing = true;
    }

    public void ShowCloseHand ()
    {
        showHandTarget = closeButton.transform as RectTransform;
        TryShowHand ();
    }

    public void ShowBuyHand ()
    {
        showHandTarget = renovateButton.transform as RectTransform;
        TryShowHand ();
    }

    private void KillHand ()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand (tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void TryShowHand ()
    {
        // While the panel is hidden or no target is set, this does nothing and keeps the target
        // for the next attempt.
        if (showHandTarget != null && gameObject.activeInHierarchy)
        {
            KillHand ();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI (showHandTarget);
            tutorialHand.LoopDelay = 1.5f;
            showHandTarget = null;
        }
    }
    #endregion

    public override void OnBackPressed()
    {
        // Back does nothing while the close button is locked.
        if (closeButton.Interactable)
        {
            Hide();
        }
    }
}
