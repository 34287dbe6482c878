/*
 * Holds a serializable singular/plural text pair and picks one for a count. A text counts as
 * available only when its flag is set and the text is non-empty.
 */
using System;
using UnityEngine;


[Serializable]
public class PluralString
{
    #region Fields
    [SerializeField]
    protected StringAvailable plural;
    [SerializeField]
    protected StringAvailable one;
    #endregion

    #region Structs
    [Serializable]
    public struct StringAvailable
    {
        #region Fields
        [SerializeField]
        private bool available;
        public string text;
        #endregion

        #region Properties
        public bool Available
        {
            // Setting true is not enough on its own: an empty text still reads as unavailable.
            get => available && !string.IsNullOrEmpty(text);
            set => available = value;
        }
        #endregion
    }
    #endregion

    public enum PluralTypes
    {
        Plural,
        Zero,
        One,
        Two,
        Four,
        Many,
        Unknown,
    }

    #region Methods
    /// <summary>
    /// The absolute value is used, so -1 picks the singular text. If the singular text is
    /// unavailable, count 1 falls back to the plural text. The result is null when neither text is
    /// available.
    /// </summary>
    public virtual string GetString(int count)
    {
        int absCount = Mathf.Abs(count);
        if (absCount == 1 && one.Available) { return one.text; }
        if (plural.Available) { return plural.text; }
        return null;
    }

    /// <summary>
    /// Makes the same choice as GetString but reports which text won. When neither is available it
    /// logs an error and returns Unknown.
    /// </summary>
    public PluralTypes GetReturnType(int count)
    {
        int absCount = Mathf.Abs(count);
        if (absCount == 1 && one.Available) { return PluralTypes.One; }
        else if (plural.Available) { return PluralTypes.Plural; }
        else
        {
            Debug.LogError("Invalid Plural Type. Check Data");
        }
        return PluralTypes.Unknown;
    }

    public bool IsReturnTypeAvailable(PluralTypes type)
    {
        // Only Plural and One can ever report true. Every other type returns false.
        switch (type)
        {
            case PluralTypes.Plural:
                return plural.Available;
            case PluralTypes.One:
                return one.Available;
            default: return false;
        }
    }
    #endregion
}
