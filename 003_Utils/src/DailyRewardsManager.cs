/*
 * Builds and stores one week of daily rewards, taking the kind of each day from the serialized
 * types array in order. LoadDailyRewards reuses the JSON stored under prefsKey when it exists and
 * otherwise generates a new set and saves it. UpdateDailyRewards always generates and saves a new
 * set. GenerateReward draws coin, gem and treat amounts from the ranges in PlayerDataManager's
 * daily-reward settings and takes furniture and treat identifiers from random items.
 */
using UnityEngine;
using TorvaRa;
using System.Linq;

public class DailyRewardsManager : MonoBehaviour {
    private const string prefsKey = "DailyRewards_RandomisedRewards";

    [SerializeField, Header("Randomised")] private DailyRewardsType[] types;

    public static DailyRewardsManager Instance { get; private set; }
    public DailyReward[] DailyRewardsRandomisedRewards { get; set; }

    void Awake()
    {
        // Each Awake replaces Instance, so the manager that woke most recently is the one other
        // code reaches.
        Instance = this;
    }

    public DailyReward[] LoadDailyRewards(int week = 7)
    {
        // When stored data exists this array is discarded and the stored one is returned, so week
        // only matters the first time; a stored set keeps its own length.
        DailyRewardsRandomisedRewards = new DailyReward[week];
        if (!MKPlayerPrefs.HasKey(prefsKey))
        {
            DailyRewardsRandomisedRewards = GenerateRandomisedDailyRewards(week);
            // Saving right after generating keeps the same rewards across sessions until
            // UpdateDailyRewards replaces them.
            SaveDailyRewards();
        }
        else
        {
            var jsonData = MKPlayerPrefs.GetString(prefsKey);
            DailyRewardsRandomisedRewards = JsonHelper.FromJson<DailyReward>(jsonData);
        }
        return DailyRewardsRandomisedRewards;
    }

    public void SaveDailyRewards()
    {
        var jsonData = JsonHelper.ToJson<DailyReward>(DailyRewardsRandomisedRewards);
        MKPlayerPrefs.SetString(prefsKey, jsonData);
        MKPlayerPrefs.Save(true);
    }

    public DailyReward[] UpdateDailyRewards(int week = 7)
    {
        DailyRewardsRandomisedRewards = GenerateRandomisedDailyRewards(week);
        SaveDailyRewards();
        return DailyRewardsRandomisedRewards;
    }

    public DailyReward[] GenerateRandomisedDailyRewards(int week)
    {
        // The types array sets the kind of each day, so its length must equal week; otherwise an
        // error is logged and null is returned, for example seven types with week 5.
        if (types.Length != week)
        {
            Debug.LogErrorFormat("Mismatch with types length and week count");
            return null;
        }

        var randomised = new DailyReward[week];
        for (int i = 0; i < week; i++)
        {
            randomised[i] = GenerateReward(types[i]).Value;
        }
        return randomised;
    }

    private DailyReward? GenerateReward(DailyRewardsType type)
    {
        switch (type)
        {
            case DailyRewardsType.Cat:
                return new DailyReward(PlayerReward.Reward.Cat, GetRewardIdentifier(type));
            case DailyRewardsType.Furniture:
                return new DailyReward(PlayerReward.Reward.Furniture, GetRewardIdentifier(type));
            case DailyRewardsType.Coins:
                var coins = Random.Range(PlayerDataManager.Instance.DailyRewards.MinCoins, PlayerDataManager.Instance.DailyRewards.MaxCoins);
                // Rounds the drawn amount to hundreds with Mathf.Round. For example, 1260 becomes
                // 12.6, then 13, then 1300; an exact half such as 1250 gives 12.5, which rounds to
                // the even 12 and so to 1200.
                var rounded = Mathf.Round(coins / 100f) * 100; // round off to nearest 100
                return new DailyReward(PlayerReward.Reward.Coins, (int)rounded);
            case DailyRewardsType.Gems:
                var gems = Random.Range(PlayerDataManager.Instance.DailyRewards.MinGems, PlayerDataManager.Instance.DailyRewards.MaxGems);
                return new DailyReward(PlayerReward.Reward.Gems, gems);
            case DailyRewardsType.Treats:
                var telents = Random.Range(PlayerDataManager.Instance.DailyRewards.MinTreats, PlayerDataManager.Instance.DailyRewards.MaxTreats);
                // Treat rewards carry both a random treat identifier and a drawn amount, while
                // coin and gem rewards carry only an amount.
                return new DailyReward(PlayerReward.Reward.Treat, GetRewardIdentifier(type), telents);
        }
        return null;
    }

    /// <summary>
    /// Cat rewards get no identifier, furniture gets a random item for the player's current level,
    /// treats get a random treat, and every other type gets an empty string.
    /// </summary>
    private string GetRewardIdentifier(DailyRewardsType type)
    {
        switch (type)
        {
            case DailyRewardsType.Cat:
                return null;
            case DailyRewardsType.Furniture:
                return ItemManager.Instance.GetRandomItem((int)PlayerLevel.Instance.Level).ItemId;
            case DailyRewardsType.Treats:
                return TreatsManager.Instance.GetRandomItem().TreatId;
        }
        return string.Empty;
    }

    /// <summary>
    /// Both item lookups return null for a null or empty identifier; otherwise they return the
    /// first item whose ItemId matches, or null.
    /// </summary>
    private ShopItem GetShopItem(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return null;
        return ItemManager.Instance.ShopItems.FirstOrDefault(shop => shop.ItemId == identifier);
    }

    private ShopHatItem GetHatItem(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return null;
        return HatManager.Instance.HatItems.FirstOrDefault(hat => hat.ItemId == identifier);
    }

    public enum DailyRewardsType
    {
        Special,
        Cat,
        Furniture,
        Coins,
        Gems,
        Treats,
        Hat
    }
}
