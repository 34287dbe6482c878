/*
 * Holds the tuning values for sending cats exploring. These cover a per-location cat cap,
 * furniture find chances, and find totals, durations and counts for rare cats, common cats and
 * furniture. They also cover coin and XP reward ranges split into eight level bands, a coin reward
 * chance with repeat bonuses, candy drop ranges and a cat-count threshold. The four Get methods
 * turn a player level into the matching band's value, and all four use the same thresholds, so a
 * min and a max read for one level come from the same band.
 */
using TorvaRa.Exploration;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// As a struct this is copied on each assignment or pass by value, so changing a field on a copy
/// leaves the stored settings as they were.
/// </summary>
[Serializable]
public struct PlayerDataExploration
{
    public int MaxLimitOfCatsPerLocation;

    // We have the chance of return have furniture items here and the low medium and high chance
    [Header("Furniture find chances")]
    public float FurnitureRewardChance;

    public float FurnitureLowFindChance;
    public float FurnitureMediumFindChance;
    public float FurnitureHighFindChance;

    [Header("Rare cats")]
    public int RareCatFindTotal;

    public int RareCatFindDuration;
    public int RareCatFindCount;

    [Header("Common cats")]
    public int CommonCatFindTotal;

    public int CommonCatFindDuration;
    public int CommonCatFindCount;

    [Header("Furniture items")]
    public int FurnitureFindTotal;

    public int FurnitureFindDuration;
    public int FurnitureFindCount;

    [Header("Min coin returns")]
    public int MinCoinsLevels1To11;

    public int MinCoinsLevels12To21;
    public int MinCoinsLevels22To31;
    public int MinCoinsLevels32To41;
    public int MinCoinsLevels42To51;
    public int MinCoinsLevels52To61;
    public int MinCoinsLevels62To71;
    public int MinCoinsLevels72To80;

    [Header("Max coin returns")]
    public int MaxCoinsLevels1To11;

    public int MaxCoinsLevels12To21;
    public int MaxCoinsLevels22To31;
    public int MaxCoinsLevels32To41;
    public int MaxCoinsLevels42To51;
    public int MaxCoinsLevels52To61;
    public int MaxCoinsLevels62To71;
    public int MaxCoinsLevels72To80;

    /// <summary>
    /// Range only limits the inspector slider to 0 through 100; values set from code are not
    /// clamped here.
    /// </summary>
    [SerializeField, Range(0, 100)]
    public int CoinRewardChance;

    /// <summary>
    /// In default(PlayerDataExploration) this list is null, as with any reference field of a
    /// struct.
    /// </summary>
    [SerializeField]
    public List<ExplorationManager.RepeatExplorationCoinBonus> RandomExplorationCoinBonuses;

    [SerializeField]
    public int RandomExplorationCoinBonusMinimumWait;

    [Header("Min XP returns")]
    public int MinXPLevels1To11;

    public int MinXPLevels12To21;
    public int MinXPLevels22To31;
    public int MinXPLevels32To41;
    public int MinXPLevels42To51;
    public int MinXPLevels52To61;
    public int MinXPLevels62To71;
    public int MinXPLevels72To80;

    [Header("Max XP returns")]
    public int MaxXPLevels1To11;

    public int MaxXPLevels12To21;
    public int MaxXPLevels22To31;
    public int MaxXPLevels32To41;
    public int MaxXPLevels42To51;
    public int MaxXPLevels52To61;
    public int MaxXPLevels62To71;
    public int MaxXPLevels72To80;

    [Header("Candy drop rates")]
    public int MinSmallCandyDropRate;

    public int MaxSmallCandyDropRate;
    public int MinMediumCandyDropRate;
    public int MaxMediumCandyDropRate;
    public int MinLargeCandyDropRate;
    public int MaxLargeCandyDropRate;

    [Header("Number of cats sent exploring to start finding St. Catrick")]
    public int NumberOfCatsSentExploring;

    /// <summary>
    /// Tests bands from the highest down, each test using one less than the band's first level.
    /// Level 12 passes level &gt; 11 and returns MinCoinsLevels12To21, while level 11 falls through
    /// to MinCoinsLevels1To11. Levels above 80 get the 72-80 value, and zero or negative levels get
    /// the 1-11 value.
    /// </summary>
    public int GetMinCoinsForLevel(int level)
    {
        // Order matters: if the same tests ran in ascending order, every level above 11 would stop
        // at the level > 11 check.
        if (level > 71)
            return MinCoinsLevels72To80;
        else if (level > 61)
            return MinCoinsLevels62To71;
        else if (level > 51)
            return MinCoinsLevels52To61;
        else if (level > 41)
            return MinCoinsLevels42To51;
        else if (level > 31)
            return MinCoinsLevels32To41;
        else if (level > 21)
            return MinCoinsLevels22To31;
        else if (level > 11)
            return MinCoinsLevels12To21;
        else
            return MinCoinsLevels1To11;
    }

    /// <summary>
    /// Same thresholds as GetMinCoinsForLevel; level 71 fails &gt; 71, passes &gt; 61 and returns
    /// MaxCoinsLevels62To71.
    /// </summary>
    public int GetMaxCoinsForLevel(int level)
    {
        if (level > 71)
            return MaxCoinsLevels72To80;
        else if (level > 61)
            return MaxCoinsLevels62To71;
        else if (level > 51)
            return MaxCoinsLevels52To61;
        else if (level > 41)
            return MaxCoinsLevels42To51;
        else if (level > 31)
            return MaxCoinsLevels32To41;
        else if (level > 21)
            return MaxCoinsLevels22To31;
        else if (level > 11)
            return MaxCoinsLevels12To21;
        else
            return MaxCoinsLevels1To11;
    }

    /// <summary>
    /// Same band walk as the coin getters, reading the XP fields; level 80 returns
    /// MinXPLevels72To80, and so does level 81.
    /// </summary>
    public int GetMinXPForLevel(int level)
    {
        if (level > 71)
            return MinXPLevels72To80;
        else if (level > 61)
            return MinXPLevels62To71;
        else if (level > 51)
            return MinXPLevels52To61;
        else if (level > 41)
            return MinXPLevels42To51;
        else if (level > 31)
            return MinXPLevels32To41;
        else if (level > 21)
            return MinXPLevels22To31;
        else if (level > 11)
            return MinXPLevels12To21;
        else
            return MinXPLevels1To11;
    }

    /// <summary>
    /// Pairs with GetMinXPForLevel over identical bands, so a caller drawing XP between the two
    /// reads one band's limits.
    /// </summary>
    public int GetMaxXPForLevel(int level)
    {
        if (level > 71)
            return MaxXPLevels72To80;
        else if (level > 61)
            return MaxXPLevels62To71;
        else if (level > 51)
            return MaxXPLevels52To61;
        else if (level > 41)
            return MaxXPLevels42To51;
        else if (level > 31)
            return MaxXPLevels32To41;
        else if (level > 21)
            return MaxXPLevels22To31;
        else if (level > 11)
            return MaxXPLevels12To21;
        else
            return MaxXPLevels1To11;
    }
}
