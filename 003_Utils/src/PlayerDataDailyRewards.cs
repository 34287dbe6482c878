/*
 * Defines the reward descriptors and a six-week table of daily reward arrays, and picks which
 * array applies to a given day. Below TotalDays, each block of seven days maps to the next weekly
 * array, and week six covers every day from 35 up to TotalDays. From TotalDays onward the choice
 * passes to DailyRewardsManager in seven-day cycles.
 */
using System;
using UnityEngine;


 [Serializable]
 public struct DailyReward
 {
     public PlayerReward.Reward reward;
     public string identifier;
     public int amount;
     public bool isRandom;

     /// <summary>
     /// Amount defaults to 0 and isRandom to false when left out.
     /// </summary>
     public DailyReward(PlayerReward.Reward reward, string identifier, int amount = 0, bool random = false)
     {
         this.reward = reward;
         this.identifier = identifier;
         this.amount = amount;
         this.isRandom = random;
     }

     /// <summary>
     /// Same as the other constructor but leaves identifier empty, for rewards that need no
     /// identifier.
     /// </summary>
     public DailyReward(PlayerReward.Reward reward, int amount = 0, bool random = false)
     {
         this.reward = reward;
         this.identifier = string.Empty;
         this.amount = amount;
         this.isRandom = random;
     }
 }

[Serializable]
public struct PlayerReward
{

    public enum Reward
    {
        /// <summary>
        /// The coins amount we should recive.
        /// </summary>
        Coins,
        /// <summary>
        /// The gems amount we should receive.
        /// </summary>
        Gems,
        /// <summary>
        /// The cat that we need to unblock.
        /// </summary>
        Cat,
        /// <summary>
        /// Special furnitures.
        /// </summary>
        Furniture,
        /// <summary>
        /// Special rooms.
        /// </summary>
        Room,
        Keepsake,
        Toy,
        Hardware,
        /// <summary>
        /// More experience ;)
        /// </summary>
        XP,
        scrapbook,
        Treat,
        Hat,
        Chest,
        Candy,
        Ribbon,
        ChallengeItem,
        Location,
    }

    /// <summary>
    /// Reward type.
    /// </summary>
    public Reward type;
    /// <summary>
    /// generic value used to conntain amounts for coins and gems comparisons.
    /// </summary>
    public int amount;
    public string source;
    /// <summary>
    /// Excluded from serialization, so after data is loaded this is unset and must be assigned
    /// again at runtime.
    /// </summary>
    [NonSerialized] public BaseReward triggerObject;


    public PlayerReward(Reward type, int amount = 0, string source = "")
    {
        this.type = type;
        this.amount = amount;
        this.source = source;
    }

    public override string ToString()
    {
        return string.Format("[PlayerReward]: type = {0}, amount = {1}, source = {2}", type, amount, source);
    }


}

[Serializable]
public struct PlayerDataDailyRewards
{
    /// <summary>
    /// Days from this value onward skip the weekly arrays below and use the endless path in
    /// GetRewardsForDay.
    /// </summary>
    public int TotalDays;

    [Header("Rewards")]
    public DailyReward[] weekOneRewards;
    public DailyReward[] weekTwoRewards;
    public DailyReward[] weekThreeRewards;
    public DailyReward[] weekFourRewards;
    public DailyReward[] weekFiveRewards;
    public DailyReward[] weekSixRewards;

    [Header("Randomised rewards: min and max coin amounts")]
    public int MinCoins;
    public int MaxCoins;
    [Header("Randomised rewards: min and max gem amounts")]
    public int MinGems;
    public int MaxGems;
    [Header("Randomised rewards: min and max treat amounts")]
    public int MinTreats;
    public int MaxTreats;

    public DailyReward[] GetRewardsForDay(int day)
    {
        // Day is zero-based here: day 0 through 6 fall through to weekOneRewards.
        if (day >= TotalDays)
        {
            // Endless rewards
            if (day % 7 == 0)
            {
                // Only days divisible by seven request a fresh set; with TotalDays 42, day 42
                // updates while days 43 to 48 load the stored set.
                return DailyRewardsManager.Instance.UpdateDailyRewards(7);
            }

            return DailyRewardsManager.Instance.LoadDailyRewards(7);
        }

        int daysInWeek = 7;
        // Checked from the highest week down so the first match wins; for example day 16 fails 35,
        // 28 and 21, then passes 14 and returns weekThreeRewards.
        if (day >= daysInWeek * 5)
        {
            return weekSixRewards;
        }
        else if (day >= daysInWeek * 4)
        {
            return weekFiveRewards;
        }
        else if (day >= daysInWeek * 3)
        {
            return weekFourRewards;
        }
        else if (day >= daysInWeek * 2)
        {
            return weekThreeRewards;
        }
        else if (day >= daysInWeek)
        {
            return weekTwoRewards;
        }

        return weekOneRewards;
    }
}
