/*
 * An inventory row for a treat. Configure shows its sprite, name, first-tier duration and
 * multipliers, and the player's owned amount. OnEnable re-runs Configure once a treat is known, so
 * the amount is current whenever the row reappears. OnDisable swaps the image for a transparent
 * sprite. OnSelect forwards the cell and the treat to the assigned delegate, and UpdateTreatAmount
 * refreshes just the count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TreatsCell : MonoBehaviour
{
    public delegate void SelectionDelegate(TreatsCell cell, TreatItem treat);

    [SerializeField]
    private Sprite unselectedBackground = null;
    [SerializeField]
    private Sprite selectedBackground = null;

    [SerializeField]
    private ManagedImage treatImage = null;
    [SerializeField]
    private TextMeshProUGUI treatName = null;
    [SerializeField]
    private TextMeshProUGUI duration = null;
    [SerializeField]
    private MultipliersCell multipliers = null;
    [SerializeField]
    private TextMeshProUGUI packAmount = null;

    private TreatItem treat;

    public SelectionDelegate selectionDelegate;

    public void Configure(TreatItem treat)
    {
        this.treat = treat;

        treatImage.SetSprite(ManagedSprite.GetParameterWrapper(treat));
        treatImage.preserveAspect = true;

        treatName.text = treat.TreatDisplayName;

        var tier = treat.Tiers[0];
        // Uses the key "Time/hour" when the duration is exactly 1 and "Time/hours" otherwise. For
        // example, 3 gives "3" followed by the hours text.
        duration.text = string.Format("{0} {1}", tier.duration, Translation.Get("Time/hour" + (tier.duration == 1 ? string.Empty : "s")));

        // Passes false and a spacing of 0, where the shop cell passes true and its two-multiplier
        // spacing.
        multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier, false, 0, true);
        packAmount.text = GetTreatAmount();
    }

    public void SetActiveBackground(bool active = true)
    {

    }

    private string GetTreatAmount()
    {
        // Reads the amount from the player's stored treat, which must exist for this TreatId.
        return string.Format("{0}", PlayerTreats.Instance.GetTreat(treat.TreatId).amount);
    }

    public void UpdateTreatAmount()
    {
        packAmount.text = GetTreatAmount();
    }

    public void SetSelectionDelegate(SelectionDelegate selectionDelegate)
    {
        this.selectionDelegate = selectionDelegate;
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(this, treat);
        }
    }

    /// <summary>
    /// Skipped before the first Configure, while treat is still null.
    /// </summary>
    private void OnEnable()
    {
        if (treat != null)
        {
            Configure(treat);
        }
    }

    private void OnDisable()
    {
        treatImage.SetSpriteAsTransparent();
    }
}
