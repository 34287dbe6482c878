/*
 * Availability whose start and end dates are kept as strings and parsed with Convert.ToDateTime,
 * using the current culture, each time StartDate or EndDate is read. Loading or editing the asset
 * runs the inherited date check and logs the raw strings when it fails.
 */
using System;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Standard Availability Item.asset", menuName = "KittyKeeper/Availability/StandardAvailability")]
public class StandardAvailabilityItem : AvailabilityItem
{
    /// <summary>
    /// Defaults to the time the object is constructed, formatted in the current culture.
    /// </summary>
    [SerializeField] private string startDate = DateTime.Now.ToString();
    [SerializeField] private string endDate = DateTime.Now.ToString();

    public override DateTime StartDate
    {
        get
        {
            // Throws FormatException when the string isn't a date Convert.ToDateTime can parse.
            return Convert.ToDateTime(startDate);
        }
    }

    public override DateTime EndDate
    {
        get
        {
            return Convert.ToDateTime(endDate);
        }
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
    /// Mirrors the special-event version, but the messages quote the stored strings rather than
    /// parsed dates, so nothing is parsed while logging.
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
                    outputStr = string.Format("'{0}' is not a valid startDate.", startDate);
                    break;
                case AvailabilityType.EndDateOnly:
                    outputStr = string.Format("'{0}' is not a valid endDate.", endDate);
                    break;
                case AvailabilityType.LimitedTimeOnly:

                    if (!ValidateStartDate())
                    {
                        outputStr = string.Format("'{0}' is not a valid startDate.", startDate);
                    }

                    if (!ValidateEndDate())
                    {
                        if (ValidateStartDate())
                        {
                            outputStr = string.Format("'{0}' is not a valid endDate.", endDate);
                        }
                        else
                        {
                            outputStr += string.Format(" '{0}' is not a valid endDate.", endDate);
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
    /// Only checks that the string is non-empty; whether it parses is not tested here.
    /// </summary>
    public override bool ValidateStartDate()
    {
        if (string.IsNullOrEmpty(startDate))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same non-empty test for the end date.
    /// </summary>
    public override bool ValidateEndDate()
    {
        if (string.IsNullOrEmpty(endDate))
        {
            return false;
        }

        return true;
    }
}
