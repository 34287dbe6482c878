/*
 * Lets the player choose up to three extra cat slots for a room and pay gems for the ones not yet
 * owned. Showing the panel preselects the next unbought slot. The three toggle handlers keep the
 * active slots a contiguous run that starts at the first, and each change recomputes the gem
 * total. OnAddCatSlot spends that cached total and writes the new slot count to the room, then
 * runs the callback; if the spend fails it opens the currency shop instead.
 */
using UnityEngine;
using TMPro;

public class AdditionalCatsPanel : Panel
{
    public delegate void CompletionDelegate ();

    [SerializeField]
    private TextMeshProUGUI titleBack = null;
    [SerializeField]
    private TextMeshProUGUI titleFront = null;

    [Header ("Slots")]
    [SerializeField]
    private CatSlotButton firstSlot = null;
    [SerializeField]
    private CatSlotButton secondSlot = null;
    [SerializeField]
    private CatSlotButton thirdSlot = null;

    [Header ("Adding slots")]
    [SerializeField]
    private KittyButton addCatsButton = null;
    [SerializeField]
    private TextMeshProUGUI addCatGemCost = null;

    private RoomManager room = null;
    /// <summary>
    /// Set by each UpdateGemCost call and spent unchanged by OnAddCatSlot, so the charge matches
    /// the price last shown.
    /// </summary>
    private int totalGemCost;

    private CompletionDelegate completionDelegate = null;

    protected override void OnShow ()
    {
        base.OnShow ();
        CheckRoomSlots ();
    }

    protected override void OnHide ()
    {
        base.OnHide ();
    }

    #region CONFIGURE
    /// <summary>
    /// The room has to be stored before Show, because showing runs CheckRoomSlots, which reads it.
    /// With a null room the titles keep their old text and no slots are set.
    /// </summary>
    public void ShowForRoom (RoomManager room, CompletionDelegate completionDelegate = null)
    {
        this.room = room;
        this.completionDelegate = completionDelegate;

        if (room != null)
        {
            string name = room.Name;
            titleFront.text = name;
            titleBack.text = name;
        }

        Show ();
    }

    private void CheckRoomSlots ()
    {
        if (room == null)
        {
            return;
        }

        int additional = room.RoomKitties.AdditionalNumberOfCats;

        // Clears all slots, then turns on the owned ones and toggles the next one on, so the panel
        // opens offering one more slot. With three or more owned, no case matches and every slot
        // stays off at zero cost.
        firstSlot.IsActive = thirdSlot.IsActive = secondSlot.IsActive = false;
        switch (additional)
        {
            case 0:
                OnFirstAction ();
                break;
            case 1:
                firstSlot.IsActive = true;
                OnSecondAction ();
                break;
            case 2:
                firstSlot.IsActive = true;
                secondSlot.IsActive = true;
                OnThirdAction ();
                break;
        }
        UpdateGemCost ();
    }
    #endregion

    #region INPUT_ACTIONS
    /// <summary>
    /// Turning the first slot off also turns off the later ones.
    /// </summary>
    public void OnFirstAction ()
    {
        firstSlot.IsActive = !firstSlot.IsActive;
        if (!firstSlot.IsActive)
        {
            secondSlot.IsActive = false;
            thirdSlot.IsActive = false;
        }
        UpdateGemCost ();
    }

    /// <summary>
    /// Turning the second slot on forces the first on; turning it off drops the third.
    /// </summary>
    public void OnSecondAction ()
    {
        secondSlot.IsActive = !secondSlot.IsActive;
        if (secondSlot.IsActive)
        {
            firstSlot.IsActive = true;
        }
        else
        {
            thirdSlot.IsActive = false;
        }
        UpdateGemCost ();
    }

    /// <summary>
    /// Turning the third slot on forces the first two on; turning it off leaves them as they are.
    /// </summary>
    public void OnThirdAction ()
    {
        thirdSlot.IsActive = !thirdSlot.IsActive;
        if (thirdSlot.IsActive)
        {
            firstSlot.IsActive = true;
            secondSlot.IsActive = true;
        }
        UpdateGemCost ();
    }
    #endregion

    #region UPDATE_DATA
    private void UpdateGemCost ()
    {
        if (room == null)
        {
            return;
        }

        int additional = room.RoomKitties.AdditionalNumberOfCats;

        // Owned slots are free: the first is charged only when none are owned and the second only
        // when fewer than two are. The third is charged whenever it is active. Example: with one
        // owned and the first two active, the total is SecondCatCost alone.
        int totalCost = 0;
        if (firstSlot.IsActive && additional < 1)
        {
            totalCost += PlayerDataManager.Instance.AdditionalCats.FirstCatCost;
        }
        if (secondSlot.IsActive && additional < 2)
        {
            totalCost += PlayerDataManager.Instance.AdditionalCats.SecondCatCost;
        }
        if (thirdSlot.IsActive)
        {
            totalCost += PlayerDataManager.Instance.AdditionalCats.ThirdCatCost;
        }
        totalGemCost = totalCost;
        addCatGemCost.text = string.Format ("<sprite name=\"Gem\"> {0}", totalCost);

        // A zero total, such as when only owned slots are selected, disables the button and stops
        // its pulse.
        addCatsButton.Interactable = totalGemCost > 0;
        addCatsButton.Pulsing = totalGemCost > 0;
    }

    public void OnAddCatSlot ()
    {
        if (room == null)
        {
            return;
        }

        // Attempt to spend gems
        if (PlayerCurrency.Instance.SpendGems (totalGemCost, string.Empty, "additionCatSlot"))
        {
            // Counts every active slot, owned ones included, so SetAdditionalCats receives the new
            // total rather than the number bought.
            int count = (firstSlot.IsActive ? 1 : 0) + (secondSlot.IsActive ? 1 : 0) + (thirdSlot.IsActive ? 1 : 0);
            room.RoomKitties.SetAdditionalCats (count);

            // Success! Call the completion delegate to spawn the new cats
            if (completionDelegate != null)
            {
                completionDelegate ();
            }
        }
        else
        {
            // Insufficient gems, so go to the shop and select the premium currency tab
            ShopCurrencyPanel shopPanel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel> ();
            if (shopPanel != null)
            {
                shopPanel.SelectTab (1);
            }
        }

        // Reached after both a purchase and a shop redirect, so the panel closes whenever a room
        // is set.
        Hide ();
    }
    #endregion
}
