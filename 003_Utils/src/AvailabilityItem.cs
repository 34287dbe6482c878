/*
 * Decides whether an asset-defined item is available at a given moment. IsAvailableAt runs three
 * checks in order: the dates the type needs must pass validation, every configured condition must
 * hold, and the moment must fall inside the date window. Subclasses supply the start and end dates
 * and how each is validated. The static helpers treat a list of availabilities as an OR: a null or
 * empty list counts as available, and otherwise one available entry is enough.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AvailabilityItem : ScriptableObject
{
    /// <summary>
    /// The explicit numbers matter because Unity stores serialized enum fields as integers, so
    /// renumbering would change the type that existing assets hold.
    /// </summary>
    public enum AvailabilityType
    {
        Never = 0,
        Always = 1,
        StartDateOnly = 2,
        EndDateOnly = 3,
        LimitedTimeOnly = 4
    }

    [SerializeField]
    protected AvailabilityType type;

    [SerializeField]
    protected List<ConditionalObject> conditions = new List<ConditionalObject>();

    public AvailabilityType Type { get { return type; } }

    public abstract System.DateTime StartDate { get; }
    public abstract System.DateTime EndDate { get; }

    public abstract bool ValidateStartDate();
    public abstract bool ValidateEndDate();

    /// <summary>
    /// Any failed step returns false at once, so conditions are not checked when the dates are
    /// invalid. Virtual, so subclasses can replace the whole rule.
    /// </summary>
    public virtual bool IsAvailableAt(System.DateTime dateTime)
    {
        if (!ValidateDates())
        {
            return false;
        }

        if (!MeetsConditions())
        {
            return false;
        }

        return IsAvailableAt(Type, StartDate, EndDate, dateTime);
    }

    /// <summary>
    /// Always needs no dates; Never falls through to false.
    /// </summary>
    public bool ValidateDates()
    {
        switch (type)
        {
            case AvailabilityType.Never:
                break;
            case AvailabilityType.Always:
                return true;
            case AvailabilityType.StartDateOnly:
                return ValidateStartDate();
            case AvailabilityType.EndDateOnly:
                return ValidateEndDate();
            case AvailabilityType.LimitedTimeOnly:
                return ValidateStartDate() && ValidateEndDate();
            default:
                Debug.Log("Unable to Validate Dates: Unknown Availability Type");
                break;
        }
        return false;
    }

    /// <summary>
    /// Null entries are skipped rather than failing. The loop stops at the first failing condition,
    /// so later MeetsCondition calls are not made.
    /// </summary>
    public bool MeetsConditions()
    {
        // Have no conditions, default to true
        if (conditions == null || conditions.Count < 1)
        {
            return true;
        }

        foreach (ConditionalObject conditionalItem in conditions)
        {
            if (conditionalItem == null)
            {
                continue;
            }

            if (!conditionalItem.MeetsCondition())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns at the first available entry. For example, with an expired LimitedTimeOnly item
    /// followed by an Always item, the result is true at the second entry.
    /// </summary>
    public static bool CheckAvailablitiesAt(List<AvailabilityItem> availabilities, System.DateTime dateTime)
    {
        if (availabilities == null || availabilities.Count < 1)
        {
            return true;
        }

        foreach (AvailabilityItem availabilityItem in availabilities)
        {
            if (availabilityItem.IsAvailableAt(dateTime))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both bounds are inclusive: with a start of 10:00 and an end of 12:00, both 10:00 and 12:00
    /// count as available. An unknown type gives false without the log that ValidateDates writes.
    /// </summary>
    public static bool IsAvailableAt(AvailabilityItem.AvailabilityType type, System.DateTime startDate, System.DateTime endDate, System.DateTime dateTime)
    {
        switch (type)
        {
            case AvailabilityType.Never:
                return false;
            case AvailabilityType.Always:
                return true;
            case AvailabilityType.StartDateOnly:
                return startDate <= dateTime;
            case AvailabilityType.EndDateOnly:
                return endDate >= dateTime;
            case AvailabilityType.LimitedTimeOnly:
                return startDate <= dateTime && endDate >= dateTime;
            default:
                return false;
        }
    }

    /// <summary>
    /// Logs and returns false when either argument is null. Duplicates are not checked, so the same
    /// item can be added twice.
    /// </summary>
    public static bool AddAvailability(List<AvailabilityItem> availabilityItems, AvailabilityItem availabilityItem)
    {
        if (availabilityItems == null || availabilityItem == null)
        {
            Debug.Log("Unable to Add Availability");
            return false;
        }

        availabilityItems.Add(availabilityItem);
        return true;
    }
}
