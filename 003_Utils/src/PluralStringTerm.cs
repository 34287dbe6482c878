/*
 * Builds translation term keys from the one and plural texts inherited from PluralString. It picks
 * a base text by count, formats it into termFormat and appends a suffix chosen by GetReturnType.
 * It then optionally formats in parameters. The suffixed key is kept only if Translation has it,
 * otherwise the plain base key is returned. GetString translates whichever key results.
 */
using UnityEngine;

[System.Serializable]
public class PluralStringTerm : PluralString
{
    public string GetTerm(int count, string termFormat = "", params object[] parameters)
    {
        // Only counts above 1 pick the plural text, so 0 and 1 both use one; the suffix comes
        // separately from GetReturnType.
        string desiredString = count > 1 ? plural.text : one.text;
        if (string.IsNullOrEmpty(termFormat))
        {
            termFormat = "{0}";
        }
        string baseTerm = string.Format(termFormat, desiredString);
        // For Unknown the postfix is null, and concatenating null adds nothing, so term equals
        // baseTerm.
        string term = baseTerm + GetTermPostfix(GetReturnType(count));
        if (parameters == null || parameters.Length == 0)
        {
            return FixForLoadFromJson(term, baseTerm);
        }
        else
        {
            // Parameters go into the suffixed term only; the fallback baseTerm is returned
            // unformatted.
            return FixForLoadFromJson(string.Format(term, parameters), baseTerm);
        }

    }

    private string FixForLoadFromJson(string newTerm, string oldTerm)
    {
        if (Translation.Has(newTerm))
        {
            return newTerm;
        }
        else
        {
            return oldTerm;
        }
    }

    /// <summary>
    /// Forwards with an empty format, so the base text itself is used as the term.
    /// </summary>
    public override string GetString(int count)
    {
        return GetString(count, string.Empty);
    }

    public string GetString(int count, string termFormat = "", params object[] parameters)
    {
        return Translation.Get(GetTerm(count, termFormat, parameters));
    }

    public bool HasBothStrings
    {
        get
        {
            return IsReturnTypeAvailable(PluralTypes.One) && IsReturnTypeAvailable(PluralTypes.Plural);
        }
    }

    private string GetTermPostfix(PluralTypes type)
    {
        switch (type)
        {
            case PluralTypes.One:
                // One maps to "/Singular", not "/One"; with text "Fish" and a Plural return type,
                // the term is "Fish/Plural" if translated, otherwise "Fish".
                return "/Singular";
            case PluralTypes.Plural:
                return "/" + type.ToString();
            case PluralTypes.Unknown:
            default:
                return null;
        }
    }
}
