/*
 * Shows one bonus slot for a kitty in the inventory: a hat, a treat with a live countdown, an
 * equip-hat button, or an empty transparent slot. Configure stores the kitty and bonus type, looks
 * up the hat or treat and its duration in hours, and sets the image. It then resets the cached
 * remaining time and calls UpdateTimer once. Update calls UpdateTimer every frame, and the label
 * is rewritten only when the clamped remaining time changes. OnEquipHat hands this cell's kitty to
 * the inventory panel so a hat can be picked for it.
 */
using UnityEngine;
using TMPro;
using Utils;
using System;

public class InventoryCatCollectionBonusCell : MonoBehaviour
{
    public enum BonusType
    {
        None,
        Hat,
        Treat,
        EquipHat
    };

    [SerializeField]
    private ManagedImage bonusImage;

    [SerializeField]
    private TextMeshProUGUI bonusTimerText;

    [SerializeField]
    private KittyButton equipHatButton;

    private CustomKittyAttributes   attributes;
    private BonusType               type;

    private ShopHatItem             hat;
    private TimeSpan                hatDuration;

    private TreatItem               treat;
    private TimeSpan                treatDuration;

    /// <summary>
    /// A zero span that serves as the floor for countdowns and as the reset value for durations and
    /// the cached time.
    /// </summary>
    private TimeSpan                zeroTimeRemaining = new TimeSpan();
    /// <summary>
    /// Holds the last value written to the timer label, so an unchanged time does not rewrite the
    /// text every frame.
    /// </summary>
    private TimeSpan                currentTimeRemaining = new TimeSpan();

    public void Configure(CustomKittyAttributes attributes, BonusType type = BonusType.None)
    {
        this.type = type;
        this.attributes = attributes;

        // A null kitty is handled like no bonus, so the cell clears itself instead of reading
        // fields from attributes below.
        if (type == BonusType.None || attributes == null)
        {
            ConfigureEmpty();
            return;
        }

        switch (this.type)
        {
            case BonusType.Hat:
                hat = HatManager.Instance.GetHatWithId(attributes.hatId);
                if (hat != null)
                {
                    // The item's duration is whole hours, so a duration of 24 becomes a one-day
                    // span.
                    hatDuration = new TimeSpan(hat.Duration, 0, 0);
                    bonusImage.SetSprite(ManagedSprite.GetParameterWrapper(hat, false, null));
                }
                break;
            case BonusType.Treat:
                treat = TreatsManager.Instance.GetTreatWithName(attributes.treatId);
                if (treat != null)
                {
                    treatDuration = new TimeSpan(treat.Duration, 0, 0);
                    bonusImage.SetSprite(ManagedSprite.GetParameterWrapper(treat, null));
                }
                break;
            case BonusType.EquipHat:
                //Loads button only.
                break;
        }

        // Resetting to zero makes the next UpdateTimer write the label for any nonzero time; if
        // the computed time is also zero, the label keeps whatever text it had.
        currentTimeRemaining = zeroTimeRemaining;

        UpdateTimer();
    }

    private void ConfigureEmpty()
    {
        if (bonusTimerText != null)
            bonusTimerText.text = Date.TimeFormat(zeroTimeRemaining);

        if (bonusImage != null)
            bonusImage.SetSpriteAsTransparent();

        hatDuration = zeroTimeRemaining;
        treatDuration = zeroTimeRemaining;
        hat = null;
        treat = null;
        // With attributes cleared, OnEquipHat on an empty cell sets the selected kitty to null.
        attributes = null;
    }

    private void UpdateTimer()
    {
        if (type == BonusType.None)
            return;

        // Hat cells show no countdown, so the label is blanked and the time calculation below is
        // skipped.
        if (type == BonusType.Hat)
        {
            //Hats have no display.
            if (bonusTimerText != null)
                bonusTimerText.text = string.Empty;
            return;
        }

        TimeSpan    timeRemaining = zeroTimeRemaining;

        switch (type)
        {
            case BonusType.Hat:
                timeRemaining = GetRemainingTimeSpan((DateTime)attributes.hatStart, hatDuration);
                break;
            case BonusType.Treat:
                timeRemaining = GetRemainingTimeSpan((DateTime)attributes.treatStart, treatDuration);
                break;
        }

        // An expired bonus is clamped to zero rather than shown as negative time.
        if (timeRemaining <= zeroTimeRemaining)
            timeRemaining = zeroTimeRemaining;

        if (currentTimeRemaining != timeRemaining)
        {
            currentTimeRemaining = timeRemaining;

            if (bonusTimerText != null)
                bonusTimerText.text = (type == BonusType.Hat) ? string.Empty : Date.TimeFormat(timeRemaining);
        }
    }

    private TimeSpan GetRemainingTimeSpan(DateTime startTime, TimeSpan duration)
    {
        // Remaining time is the duration minus the time elapsed since the start, in local time.
        // For example, a 2-hour treat started 30 minutes ago has 1:30 left.
        return duration - (DateTime.Now - startTime);
    }

    private void Update()
    {
        UpdateTimer();
    }

    public void OnEquipHat()
    {
        var panel = PanelManager.Instance.GetPanel<InventoryPanel>();

        if (panel == null)
            return;

        // The kitty is selected and CanEquipHat is set before ShowWithCategory, so the panel
        // already has both when it opens.
        PlayerKitties.Instance.SelectedKitty = attributes;
        panel.CanEquipHat = true;
        panel.ShowWithCategory(1);
    }

    private void OnDestroy()
    {

    }
}
