/*
 * Serves per-level cat data from a list filled in the inspector, where a cat's level is its list
 * position plus one, and derives XP thresholds, bonuses and unlock lookups from it. IsLevelValid
 * guards the level-based queries, and an invalid level gets a neutral result (null, 0, false or
 * the unchanged amount) instead of an exception. Each level's XP requirement comes from one base
 * formula scaled by rarity, and the cumulative total adds those requirements up in list order.
 */
using TorvaRa;
using System.Collections.Generic;
using UnityEngine;

public class CatLevelManager : Singleton<CatLevelManager>
{
    [SerializeField]
    [Header("Cat levels (min = 1, max = 20)")]
    private List<CatLevel> catLevels;
    public List<CatLevel> CatLevels
    {
        get
        {
            return catLevels;
        }
    }

    /// <summary>
    /// Level 1 maps to index 0, so the valid levels run from 1 to the list count.
    /// </summary>
    private bool IsLevelValid(int level)
    {
        int index = level - 1;
        return index >= 0 && index < catLevels.Count;
    }

    public CatLevel? GetCatLevel(int level)
    {
        if (!IsLevelValid(level))
        {
            return null;
        }

        CatLevel catLevel = catLevels[level - 1];
        return catLevel;
    }

    /// <summary>
    /// True only for the last entry of the list; an out-of-range level, including one above the
    /// list, reports false.
    /// </summary>
    public bool HasReachedMaxLevel(int level)
    {
        if (!IsLevelValid(level))
        {
            return false;
        }

        int levelIndex = level - 1;

        return levelIndex >= catLevels.Count - 1;
    }

    private int BaseXPLevel(int level)
    {
        // Grows by 15 XP per level: level 1 gives 10, level 2 gives 25, level 3 gives 40.
        return (level * 10) + ((level - 1) * 5);
    }

    public int CalculateXPRequiredForLevel(int level, KittyController.Rarity rarity)
    {
        if (!IsLevelValid(level))
        {
            return 0;
        }

        // Every rarity except Common adds 50 percent and rounds up, so level 3 needs 40 XP as
        // Common and ceil(40 + 20) = 60 otherwise. A rarity with no case returns -1.
        switch (rarity)
        {
            case KittyController.Rarity.Common:
                {
                    return BaseXPLevel(level);
                }
            case KittyController.Rarity.Rare:
                {
                    return Mathf.CeilToInt(BaseXPLevel(level) + (BaseXPLevel(level) * 0.50f));
                }
            case KittyController.Rarity.UltraRare:
                {
                    return Mathf.CeilToInt(BaseXPLevel(level) + (BaseXPLevel(level) * 0.50f));
                }
            case KittyController.Rarity.LimitedEdition:
                {
                    return Mathf.CeilToInt(BaseXPLevel(level) + (BaseXPLevel(level) * 0.50f));
                }
            case KittyController.Rarity.Special:
                {
                    return Mathf.CeilToInt(BaseXPLevel(level) + (BaseXPLevel(level) * 0.50f));
                }
            case KittyController.Rarity.Hero:
                {
                    // While the inventory panel is in its first-time mode, a Hero cat at level 1
                    // needs only 3 XP.
                    bool ftuMode = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>().FtuMode;
                    if(ftuMode && level < 2)
                    {
                        return 3;
                    }
                    return Mathf.CeilToInt(BaseXPLevel(level) + (BaseXPLevel(level) * 0.50f));
                }
            case KittyController.Rarity.KittyAdventures:
            {
                return Mathf.CeilToInt(BaseXPLevel(level) + (BaseXPLevel(level) * 0.50f));
            }

        }

        return -1;
    }

    public int CalculateAccumulativeXPForLevel(int level, KittyController.Rarity rarity)
    {
        if (!IsLevelValid(level))
        {
            return 0;
        }

        int cumulativeXP = 0;

        // Relies on the list being ordered by its level field, because the loop stops at the first
        // entry above the target. For a Common cat at level 3 this gives 10 + 25 + 40 = 75.
        foreach (CatLevel catLevel in catLevels)
        {
            if (catLevel.level > level)
            {
                break;
            }

            cumulativeXP += CalculateXPRequiredForLevel(catLevel.level, rarity);
        }

        return cumulativeXP;
    }

    public int GetAdjustedBonus(int level, int amount)
    {
        if (!IsLevelValid(level))
        {
            return amount;
        }

        // The level's bonus is a fraction added on top: amount 100 with a bonus of 0.25 gives 125,
        // rounded to the nearest integer.
        return Mathf.RoundToInt(amount + (amount * catLevels[level - 1].xpAndCoinBonus));
    }

    public List<CustomKittyAttributes> CatsAtOrAboveLevel(int level)
    {
        List<CustomKittyAttributes> filteredCatList = new List<CustomKittyAttributes>();

        foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollection)
        {
            if (kitty.level >= level)
            {
                filteredCatList.Add(kitty);
            }
        }

        return filteredCatList;
    }

    public UnlockLevel GetUnlocksForLevel(int level)
    {
        CatLevel? data = GetCatLevel(level);

        if (data != null)
        {
            return data.Value.unlockLevels;
        }

        return null;
    }

    public List<ShopItem> GetAllUnlockableShopItems()
    {
        // Walks levels 1 through 20 in order and keeps only the tiers whose unlock item is
        // furniture.
        int level = 1;

        UnlockLevel unlockLevel;

        List<ShopItem> returnList = new List<ShopItem>();

        do
        {
            unlockLevel = GetUnlocksForLevel(level);
            foreach (UnlockTier tier in unlockLevel.unlockTiers)
            {
                if (tier.unlockItem is ShopFurnitureItem)
                {
                    returnList.Add(tier.unlockItem as ShopFurnitureItem);
                }
            }

            level++;
        }
        while (level <= 20);

        return returnList;
    }
}
