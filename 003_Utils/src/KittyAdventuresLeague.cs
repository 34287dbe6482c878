using UnityEngine;

/// <summary>
/// Represent a League a user can be in for Kitty Adventures.
/// This class only has two pieces of data, the name of the league.
/// </summary>
[CreateAssetMenu(fileName = "New KittyAdventuresLeague.asset", menuName = "KittyKeeper/KittyAdventures/KittyAdventureLeague")]
public class KittyAdventuresLeague : ScriptableObject
{
    #region Properties
    [SerializeField]
    private KittyAdventuresManager.AdventureLeagues league;

    /// <summary>
    /// The AdventureLeagues Enum value. Is also the index of the array in the list.
    /// </summary>
    public KittyAdventuresManager.AdventureLeagues LeagueId
    {
        // The enum value must equal this asset's index in the league list, or lookups by id return
        // the wrong league.
        get { return this.league; }
    }

    /// <summary>
    /// Uses the enum to dynamically construct a TermID that can be looked up in the translation file to 
    /// handle names if we need to change them.
    /// </summary>
    public string LeagueName
    {
        get
        {
            // The term comes from the enum member name, so renaming a member changes the term it
            // looks up.
            return Translation.Get("KittyAdventures/League/{0}/Name", Utils.EnumTools.EnumToString(this.league));
        }
    }
    #endregion
}
