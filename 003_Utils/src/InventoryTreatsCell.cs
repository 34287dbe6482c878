/*
 * Inventory cell for a treat. It shows the treat's image, first-tier duration and multipliers, the
 * player's owned count with the treat's name, and a lock overlay when the player's level is below
 * the treat's minimum or the caller forces a lock. Selecting it calls the callback set by
 * Configure.
 */
using KittyKeeper;
using SpecialEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryTreatsCell : InventoryShopPanelCell
{
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI durationText;
    [SerializeField]
    private MultipliersCell multipliers;
    [SerializeField]
    private Transform lockedOverlay;
    [SerializeField]
    private TextMeshProUGUI lockedText;

    public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }
    }

    /// <summary>
    /// A null treat counts as unavailable; otherwise the player's level, cast to int, must reach
    /// MinimumLevelRequired.
    /// </summary>
    private bool IsTreatAvailable(TreatItem treat)
    {
        if (treat == null)
        {
            return false;
        }

        return (int)PlayerLevel.Instance.Level >= treat.MinimumLevelRequired;
    }

    /// <summary>
    /// The enlarged lock icon alone, used when no level requirement applies or the lock is forced.
    /// </summary>
    private string LockedLevel()
    {
        return string.Format("<size=100><sprite name=\"Lock\">");
    }

    private string LockedLevel(int level)
    {
        // Example: level 5 gives the lock icon, a line break, then the translated "Level" term and
        // 5.
        return string.Format("<sprite name=\"Lock\">\n{0} {1}", Translation.Get("Panels/Common/Term/Level"), level);
    }

    public void Configure(TreatItem treat, OnCellSelectedDelegate cellSelected, bool forcedLock = false)
    {
        cellSelectedDelegate = cellSelected;

        SetItemImage(ManagedSprite.GetParameterWrapper(treat));
        itemImage.preserveAspect = true;

        // Only the first tier's duration and multipliers are shown.
        TreatTier tier = treat.Tiers[0];

        // Uses the singular key for exactly 1 hour and the plural for any other value: 1 uses
        // "Time/hour", 3 uses "Time/hours".
        durationText.text = string.Format("{0} {1}", tier.duration, Translation.Get("Time/hour" + ((tier.duration == 1) ? string.Empty : "s")));

        multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier);

        titleText.text = string.Format("{0} {1}", string.Format("{0}", PlayerTreats.Instance.GetTreat(treat.TreatId).amount), treat.TreatDisplayName);

        // A forced lock always shows the icon-only overlay and skips the level check.
        if (forcedLock)
        {
            lockedOverlay.gameObject.SetActive(true);
            lockedText.text = LockedLevel();
            return;
        }
        
        if (lockedOverlay != null)
        {
            // Example: player level 4 with a minimum of 6 shows the overlay; level 6 hides it.
            lockedOverlay.gameObject.SetActive(!IsTreatAvailable(treat));
        }

        if (lockedText != null)
        {
            lockedText.text = (treat.MinimumLevelRequired == 0) ? LockedLevel() : LockedLevel(treat.MinimumLevelRequired);
        }
    }
}
