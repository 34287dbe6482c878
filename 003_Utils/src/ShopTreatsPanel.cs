/*
 * A shop panel that lists treats. On show it adds one ShopTreatCell to the scroll content for each
 * treat in TreatsManager, each set up with the first pack amount. On hide it destroys those
 * children and clears the list. UpdateAmounts shows the player's current count for each treat.
 * When given one treat, it updates only that label and plays its pulse animation.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ShopTreatsPanel : Panel
{
    #region Vars

    [SerializeField,Header("Scroll-view")]
    private Transform scrollContent;

    [SerializeField]
    private ShopTreatCell shopTreatCellPrefab;

    // Treats on hand
    [SerializeField, Header("Treats")]
    private Transform  cookie;
    [SerializeField]
    private TextMeshProUGUI  cookieAmount;
    [SerializeField]
    private Transform  cupcake;
    [SerializeField]
    private TextMeshProUGUI  cupcakeAmount;
    [SerializeField]
    private Transform  jellyMice;
    [SerializeField]
    private TextMeshProUGUI  jellyMiceAmount;

    // Store Data
    private List<ShopTreatCell> cells;
    private TreatItem selectedTreat;
    private int selectedTreatAmount;
    private int selectedTreatIndex;

    #endregion

    #region Monobehaviour Functions

    protected override void OnShow()
    {
        base.OnShow();

        FillItems();
    }

    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();
    }

    #endregion

    #region Public Functions
    #endregion

    #region Private Functions

    private void ClearItems()
    {
        // With no scroll content nothing is cleared, including the cells list.
        if (scrollContent == null) { return; }

        foreach (Transform child in scrollContent)
        {
            // Destroy takes effect later in the frame, so the children can be looped over while
            // they are removed.
            Destroy(child.gameObject);
        }
        cells?.Clear();
    }

    private void FillItems()
    {
        if (cells == null) { cells = new List<ShopTreatCell>(); }

        ShopTreatCell treatCell;
        foreach (TreatItem item in TreatsManager.Instance.Treats)
        {
            treatCell = Instantiate(shopTreatCellPrefab, scrollContent);
            // If instantiation fails, that treat gets no cell.
            if (treatCell == null) { continue; }

            // Every cell starts from the first entry of PackAmounts.
            treatCell.Configure(item, PlayerDataManager.Instance.Treats.PackAmounts[0]);
            // Refreshes all three labels each time through the loop.
            UpdateAmounts();
            cells.Add(treatCell);
        }
    }

    private int GetTreatPackCost()
    {
        return PlayerDataManager.Instance.Treats.GetTreatCostWithPack(selectedTreat, selectedTreatAmount);
    }

    private string GetTreatAmount(string treatName)
    {
        // Looks the treat up by its exact display name. Example: an amount of 5 gives "5".
        return string.Format("{0}", PlayerTreats.Instance.GetTreat(treatName).amount);
    }

    private void SetTrigger(ref Transform transform)
    {
        // Needs an Animator on that transform with a "TreatPulse" trigger.
        transform.GetComponent<Animator>().SetTrigger("TreatPulse");
    }

    public void UpdateAmounts(Treat treat = null)
    {
        if (treat == null)
        {
            cookieAmount.text = GetTreatAmount("Cookie");
            cupcakeAmount.text = GetTreatAmount("Cupcake");
            jellyMiceAmount.text = GetTreatAmount("Jelly Mice");

            return;
        }

        // An unknown treat name changes nothing.
        switch (treat.name)
        {
            case "Cookie":
                cookieAmount.text = GetTreatAmount(treat.name);
                SetTrigger(ref cookie);
                break;
            case "Cupcake":
                cupcakeAmount.text = GetTreatAmount(treat.name);
                SetTrigger(ref cupcake);
                break;
            case "Jelly Mice":
                jellyMiceAmount.text = GetTreatAmount(treat.name);
                SetTrigger(ref jellyMice);
                break;
        }
    }

    /// <summary>
    /// Returns the position of pack in PackAmounts, or -1 if it is not there. Example: with {1, 5,
    /// 10}, a pack of 5 gives 1.
    /// </summary>
    private int GetPackIndex(int pack)
    {
        int index = 0;
        foreach(int packAmount in PlayerDataManager.Instance.Treats.PackAmounts)
        {
            if(pack == packAmount) { return index; }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// Matches by TreatId instead of reference. Returns -1 if no treat matches.
    /// </summary>
    private int GetTreatIndex(TreatItem treat)
    {
        int index = 0;
        foreach(TreatItem item in TreatsManager.Instance.Treats)
        {
            if(treat.TreatId == item.TreatId)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    public void OnInfo()
    {
        PanelManager.Instance.ShowPanel(typeof(TreatsInfoPanel));
    }

    #endregion
}
