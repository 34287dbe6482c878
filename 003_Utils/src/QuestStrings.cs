/*
 * Holds quest requirement strings and picks one for a quest. StringItem builds translation keys
 * the same way PluralStringTerm does, with a bool choosing singular or plural. It formats the
 * chosen text, adds "/Singular" or "/Plural", and falls back to the unsuffixed key when no
 * translation exists. QuestStrings can return a random valid index into its requirement array or
 * fetch an entry by index. Any out-of-range index, including -1, falls back to a random entry.
 */
using UnityEngine;

[System.Serializable]
public class QuestStrings
{
    [System.Serializable]
    public struct StringItem
    {
        public string singular, plural;

        public string GetTerm(bool usePlural, string termFormat = "", params object[] parameters)
        {
            string desiredString = usePlural ? plural : singular;
            if (string.IsNullOrEmpty(termFormat))
            {
                termFormat = "{0}";
            }
            string baseTerm = string.Format(termFormat, desiredString);
            // With singular "Fish" and termFormat "Quests/{0}", this tries "Quests/Fish/Singular"
            // and falls back to "Quests/Fish".
            string term = baseTerm + (usePlural ? "/Plural" : "/Singular");
            if(parameters == null || parameters.Length == 0)
            {
                return FixForLoadFromJson(term, baseTerm);
            }
            else
            {
                // The second format fills placeholders still present after the first, such as any
                // inside the singular or plural text.
                return FixForLoadFromJson(string.Format(term, parameters), baseTerm);
            }

        }

        private string FixForLoadFromJson(string newTerm, string oldTerm)
        {
            if(Translation.Has(newTerm))
            {
                return newTerm;
            }
            else
            {
                return oldTerm;
            }
        }

        public string GetString(bool usePlural, string termFormat = "", params object[] parameters)
        {
            return Translation.Get(GetTerm(usePlural, termFormat, parameters));
        }

        public bool HasBothStrings
        {
            get
            {
                // Checks only that both texts are non-empty, not that translations exist for them.
                return !string.IsNullOrEmpty(singular) && !string.IsNullOrEmpty(plural);
            }
        }

    }

    [SerializeField]
    private StringItem[] stringItems;

    [SerializeField]
    private PluralStringTerm[] questRequirements;

    public PluralStringTerm[] QuestRequirements
    {
        get
        {
            return questRequirements;
        }
    }

    public int GetRandomQuestRequirementsIndex()
    {
        // -1 signals that there is nothing to pick.
        if(questRequirements == null || questRequirements.Length == 0)
        {
            return -1;
        }
        // Integer Random.Range excludes the max, so the result is always a valid index.
        return Random.Range(0, questRequirements.Length);
    }

    public PluralStringTerm GetQuestString(int index = -1)
    {
        // An index outside the array, including the default -1, falls through to RandomItem on a
        // non-empty array.
        if(index >= 0 && index < QuestRequirements.Length)
        {
            return QuestRequirements[index];
        }
        else if(QuestRequirements.Length > 0)
        {
            return QuestRequirements.RandomItem();
        }
        // An empty array yields a new empty PluralStringTerm rather than null.
        Debug.Log("No valid quest string, returning empty quest string");
        return new PluralStringTerm();
    }
}
