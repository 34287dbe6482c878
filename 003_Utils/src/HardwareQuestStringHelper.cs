/*
 * Builds a quest requirement line by choosing the term for the count and filling in the character
 * as {0} and the hardware's count-specific text as {1}. The count itself is passed as {2} only
 * when more than one is required.
 */
using UnityEngine;

public static class HardwareQuestStringHelper
{
    #region Methods
    public static string GetFormattedString(PluralStringTerm questRequirements, string character, MaterialItem hardware, int requiredCount)
    {
        bool merge = requiredCount > 1;
        // With a count of 1 (or less), only two arguments are supplied, so the term chosen for
        // that count must not reference {2}.
        if (merge)
        {
            return string.Format(questRequirements.GetTerm(requiredCount), character, hardware.QuestRequirementForCount(requiredCount), requiredCount);
        }
        else
        {
            return string.Format(questRequirements.GetTerm(requiredCount), character, hardware.QuestRequirementForCount(requiredCount));
        }
    }
    #endregion
}
