/*
 * Decides availability from special events, either a whole event category or one single event
 * chosen in the selector. Start and end dates come from the earliest and latest event in the
 * category, or from the single event. IsAvailableAt checks the dates and inherited conditions
 * first. For a category it handles only the During suffix; for a single event, the inherited type
 * and the suffix choose a helper that builds a date window for the static
 * AvailabilityItem.IsAvailableAt. Loading or editing the asset logs invalid dates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SpecialEvent Availability Item.asset", menuName = "KittyKeeper/Availability/SpecialEventAvailability")]
public class SpecialEventAvailabilityItem : AvailabilityItem
{
    /// <summary>
    /// Chooses the window relative to the event: Before runs from the earliest date to the event
    /// start, During from start to end, After from the event end to the latest date.
    /// </summary>
    public enum Suffix { Before, During, After }

    [SerializeField] private SpecialEventSelector specialEventSelector;
    [SerializeField] private Suffix eventSuffix = Suffix.During;

    /// <summary>
    /// Falls back to DateTime.MaxValue when no event is found, while EndDate falls back to
    /// DateTime.MinValue, so the fallback start lies after the fallback end.
    /// </summary>
    public override DateTime StartDate
    {
        get
        {
            SpecialEvent eventForCategory = GetEvent(SpecialEventManager.EventCategorySearchCategory.Earliest);

            if (eventForCategory != null)
            {
                return eventForCategory.StartDate;
            }

            return DateTime.MaxValue;
        }
    }

    public override DateTime EndDate
    {
        get
        {
            SpecialEvent eventForCategory = GetEvent(SpecialEventManager.EventCategorySearchCategory.Latest);

            if (eventForCategory != null)
            {
                return eventForCategory.EndDate;
            }

            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// For a category the manager searches with the given Earliest or Latest rule; a single event
    /// is returned whatever the rule; a selector that is neither yields null.
    /// </summary>
    private SpecialEvent GetEvent(SpecialEventManager.EventCategorySearchCategory searchCategory)
    {
        SpecialEvent se = null;

        if (specialEventSelector.IsEventCategory)
        {
            switch (searchCategory)
            {
                case SpecialEventManager.EventCategorySearchCategory.Earliest:
                case SpecialEventManager.EventCategorySearchCategory.Latest:
                    se = SpecialEventManager.Instance.GetEventForCategory(specialEventSelector.EventCategory, searchCategory);
                    break;
            }
        }
        else if (specialEventSelector.IsSingleEvent)
        {
            se = specialEventSelector.OneTimeSpecialEvent;
        }
        return se;
    }

    private void OnEnable()
    {
        ValidateTypeAgainstDateTimes(true);
    }

    private void OnValidate()
    {
        ValidateTypeAgainstDateTimes(true);
    }

    /// <summary>
    /// Builds a message only when logging is requested and the inherited ValidateDates check fails.
    /// For LimitedTimeOnly with both dates invalid, the parts are joined, e.g. "'A' is not a valid
    /// startDate. 'B' is not a valid endDate. for availability type: LimitedTimeOnly"; other types
    /// leave the message empty and log nothing.
    /// </summary>
    public bool ValidateTypeAgainstDateTimes(bool debugLogForNullOrEmpty = false)
    {
        bool isValid = ValidateDates();

        if (debugLogForNullOrEmpty && !isValid)
        {
            string outputStr = string.Empty;

            switch (type)
            {
                case AvailabilityType.StartDateOnly:
                    // StartDate here is the derived property, so when no event is found the
                    // message shows DateTime.MaxValue.
                    outputStr = string.Format("'{0}' is not a valid startDate.", StartDate);
                    break;
                case AvailabilityType.EndDateOnly:
                    outputStr = string.Format("'{0}' is not a valid endDate.", EndDate);
                    break;
                case AvailabilityType.LimitedTimeOnly:

                    if (!ValidateStartDate())
                    {
                        outputStr = string.Format("'{0}' is not a valid startDate.", StartDate);
                    }

                    if (!ValidateEndDate())
                    {
                        if (ValidateStartDate())
                        {
                            outputStr = string.Format("'{0}' is not a valid endDate.", EndDate);
                        }
                        else
                        {
                            outputStr += string.Format(" '{0}' is not a valid endDate.", EndDate);
                        }
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(outputStr))
            {
                Debug.Log(outputStr + string.Format(" for availability type: {0}", type.ToString()));
            }
        }

        return isValid;
    }

    /// <summary>
    /// Valid only when the selector returns a non-null, non-empty event list; ValidateEndDate
    /// applies the same test, so start and end pass or fail together.
    /// </summary>
    public override bool ValidateStartDate()
    {
        List<SpecialEvent> events = specialEventSelector.GetEventsInCategory();

        if (events == null || events.Count == 0)
        {
            return false;
        }

        return true;
    }

    public override bool ValidateEndDate()
    {
        List<SpecialEvent> events = specialEventSelector.GetEventsInCategory();

        if (events == null || events.Count == 0)
        {
            return false;
        }

        return true;
    }

    public override bool IsAvailableAt(DateTime dateTime)
    {
        if (!ValidateDates())
        {
            return false;
        }

        // Checked after the dates, so an item with invalid dates returns false without logging the
        // condition message.
        if (!MeetsConditions())
        {
            Debug.Log(string.Format("Conditions Not Met For {0}", name));
            return false;
        }

        if (specialEventSelector.IsEventCategory)
        {
            List<SpecialEvent> events = specialEventSelector.GetEventsInCategory();

            // For a category only During is evaluated: true as soon as one event is active at the
            // given time; Before and After log and fall through to false.
            switch (eventSuffix)
            {
                case Suffix.During:

                    foreach (SpecialEvent e in events)
                    {
                        if (e.IsActiveAt(dateTime))
                        {
                            return true;
                        }
                    }
                    break;
                default:
                    Debug.Log("Not Yet Implmented");
                    break;
            }
        }
        else if (specialEventSelector.IsSingleEvent)
        {
            // Guards the helpers below, which all read the single event's dates.
            if (specialEventSelector.OneTimeSpecialEvent == null)
            {
                return false;
            }

            switch (type)
            {
                case AvailabilityType.Never:
                case AvailabilityType.Always:
                    // Never and Always get the event's own window passed through with their type
                    // unchanged.
                    return AvailabilityItem.IsAvailableAt(type, specialEventSelector.OneTimeSpecialEvent.StartDate, specialEventSelector.OneTimeSpecialEvent.EndDate, dateTime);
                case AvailabilityType.StartDateOnly:
                    return EvaluateStartOnly(dateTime);
                case AvailabilityType.EndDateOnly:
                    return EvalulateEndOnly(dateTime);
                case AvailabilityType.LimitedTimeOnly:
                    return EvaluateLimitedTimeOnly(dateTime);
                default:
                    Debug.Log("Not Yet Implmented");
                    break;
            }
        }

        return false;
    }

    private bool EvaluateStartOnly(DateTime dateTime)
    {
        switch (eventSuffix)
        {
            case Suffix.Before:
                // Before is evaluated as EndDateOnly with the event start as its end: for an event
                // running S to E the window is DateTime.MinValue to S. During and After keep the
                // StartDateOnly type.
                return AvailabilityItem.IsAvailableAt(AvailabilityType.EndDateOnly, DateTime.MinValue, specialEventSelector.OneTimeSpecialEvent.StartDate, dateTime);
            case Suffix.During:
                return AvailabilityItem.IsAvailableAt(type, specialEventSelector.OneTimeSpecialEvent.StartDate, specialEventSelector.OneTimeSpecialEvent.EndDate, dateTime);
            case Suffix.After:
                return AvailabilityItem.IsAvailableAt(type, specialEventSelector.OneTimeSpecialEvent.EndDate, DateTime.MaxValue, dateTime);
            default:
                Debug.Log("Not Yet Implmented");
                break;
        }

        return false;
    }

    /// <summary>
    /// Here Before runs up to the event start. After is checked as StartDateOnly from the event end.
    /// </summary>
    private bool EvalulateEndOnly(DateTime dateTime)
    {
        switch (eventSuffix)
        {
            case Suffix.Before:
                return AvailabilityItem.IsAvailableAt(type, DateTime.MinValue, specialEventSelector.OneTimeSpecialEvent.StartDate, dateTime);
            // During uses the event's start and end as the window, keeping the EndDateOnly type.
            case Suffix.During:
                return AvailabilityItem.IsAvailableAt(type, specialEventSelector.OneTimeSpecialEvent.StartDate, specialEventSelector.OneTimeSpecialEvent.EndDate, dateTime);
            case Suffix.After:
                return AvailabilityItem.IsAvailableAt(AvailabilityType.StartDateOnly, specialEventSelector.OneTimeSpecialEvent.EndDate, DateTime.MaxValue, dateTime);
            default:
                Debug.Log("Not Yet Implmented");
                break;
        }

        return false;
    }

    private bool EvaluateLimitedTimeOnly(DateTime dateTime)
    {
        switch (eventSuffix)
        {
            // All three cases keep LimitedTimeOnly and differ only in the window: open-ended
            // before the start, the event itself, or open-ended after the end.
            case Suffix.Before:
                return AvailabilityItem.IsAvailableAt(type, DateTime.MinValue, specialEventSelector.OneTimeSpecialEvent.StartDate, dateTime);
            case Suffix.During:
                return AvailabilityItem.IsAvailableAt(type, specialEventSelector.OneTimeSpecialEvent.StartDate, specialEventSelector.OneTimeSpecialEvent.EndDate, dateTime);
            case Suffix.After:
                return AvailabilityItem.IsAvailableAt(type, specialEventSelector.OneTimeSpecialEvent.EndDate, DateTime.MaxValue, dateTime);
            default:
                Debug.Log("Not Yet Implmented");
                break;
        }

        return false;

    }
}
