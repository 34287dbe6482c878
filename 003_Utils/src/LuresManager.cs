/*
 * Holds a designer-set table of chest chances for each lure count. lureCount is used as a direct
 * list index, so 0 reads the first entry, and values outside 0 to Count-1 throw
 * ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using UnityEngine;

// Manages lures.
public class LuresManager : Singleton<LuresManager>
{
    [SerializeField]
    private List<Lure> lureChances;

    public List<Lure> LureChances
    {
        get { return lureChances; }
    }

    [System.Serializable]
    public struct Lure
    {
        public int lureCount;
        public float smallLureChance;
        public float mediumLureChance;
        public float largeLureChance;
    }

    /// <summary>
    /// Chest types other than Small, Medium and Large fall through and return 0.
    /// </summary>
    public float GetChanceForLure(int lureCount, KittyChestsManager.KittyChestType kittyChestType)
    {
        switch (kittyChestType)
        {
            case KittyChestsManager.KittyChestType.Small:
                return lureChances[lureCount].smallLureChance;
            case KittyChestsManager.KittyChestType.Medium:
                return lureChances[lureCount].mediumLureChance;
            case KittyChestsManager.KittyChestType.Large:
                return lureChances[lureCount].largeLureChance;
        }

        return 0.0f;
    }

    public Lure GetChancesForLure(int lureCount)
    {
        return lureChances[lureCount];
    }
}
