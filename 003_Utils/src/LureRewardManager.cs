/*
 * Turns a chance modifier into a min/max range of challenge items to award.
 * GetChallengeItemDropRates maps the modifier through a delegate to an index into the serialized
 * LureRewardChance list. The chosen entry then rolls a number in 0..1 to pick the small, medium or
 * large range, which ChallengeItemRewardRates reads from PlayerDataManager. An index outside the
 * list logs and yields a default pair. Registration as the single instance comes from
 * BetterSingleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LureRewardManager : BetterSingleton<LureRewardManager>
{
    public delegate int CalculateChanceIndexDelegate(float chanceModifier);

    /// <summary>
    /// The three chances form cumulative bands; e.g. 0.5, 0.3 and 0.2 mean small below 0.5, medium
    /// below 0.8 and large below 1.0.
    /// </summary>
    [Serializable]
    public class LureRewardChance
    {
        [SerializeField]
        private int lureCount;
        [SerializeField]
        private float smallLureChance;
        [SerializeField]
        private float mediumLureChance;
        [SerializeField]
        private float largeLureChance;

        public float SmallLureChance
        {
            get { return smallLureChance; }
        }

        public float MediumLureChance
        {
            get { return mediumLureChance; }
        }

        public float LargeLureChance
        {
            get { return largeLureChance; }
        }

        public bool IsSmallReward(float rand)
        {
            return rand < smallLureChance;
        }

        public bool IsMediumReward(float rand)
        {
            return rand < (smallLureChance + mediumLureChance);
        }

        public bool IsLargeReward(float rand)
        {
            return rand < (smallLureChance + mediumLureChance + largeLureChance);
        }

        /// <summary>
        /// Bands are checked in order, so a roll past all three still gets the large range.
        /// Random.Range(0f, 1f) can return 1, which lands there when the chances sum to 1.
        /// </summary>
        private MinMaxPair<int> GetRewardRateFromRand(RewardRates rewardRates, float rand)
        {
            if (IsSmallReward(rand))                                
                return rewardRates.SmallRewardRate;

            if (IsMediumReward(rand))
                return rewardRates.MediumRewardRate;

            if (IsLargeReward(rand))
                return rewardRates.LargeRewardRate;

            return rewardRates.LargeRewardRate;
        }

        public MinMaxPair<int> GetRewardRange(RewardRates rewardRates)
        {
            return GetRewardRateFromRand(rewardRates, UnityEngine.Random.Range(0f, 1f));
        }
    }

    public abstract class RewardRates
    {
        public abstract MinMaxPair<int> SmallRewardRate { get; }
        public abstract MinMaxPair<int> MediumRewardRate { get; }
        public abstract MinMaxPair<int> LargeRewardRate { get; }
    }

    public class ChallengeItemRewardRates : RewardRates
    {
        public override MinMaxPair<int> LargeRewardRate
        {
            get { return PlayerDataManager.Instance.RewardRateMinMax.ChallengeItems.LargeRewardRateRange; }
        }
        public override MinMaxPair<int> MediumRewardRate
        {
            get { return PlayerDataManager.Instance.RewardRateMinMax.ChallengeItems.MediumRewardRateRange; }
        }
        public override MinMaxPair<int> SmallRewardRate
        {
            get { return PlayerDataManager.Instance.RewardRateMinMax.ChallengeItems.SmallRewardRateRange; }
        }
    }

    [Header("Kitty Adventures Lure Rewards")]
    [SerializeField]
    private List<LureRewardChance> challengeItemLureRewardChances;

    /// <summary>
    /// Index calculation used for challenge items; it is passed through GetDropRates to
    /// GetChanceUsingChanceModifier.
    /// </summary>
    private static CalculateChanceIndexDelegate calculateChallengeItemChanceIndexDelegate = CalculateChallengeItemChanceIndex;

    private static LureRewardChance GetChance(List<LureRewardChance> lureRewardChances, int index)
    {
        // A negative or too-large index logs and returns null, which GetDropRates turns into a
        // default pair.
        if (index < 0 || index >= lureRewardChances.Count)
        {
            Debug.Log("Chance Index Out Of Range");
            return null;
        }
            
        return lureRewardChances[index];
    }

    private static LureRewardChance GetChanceUsingChanceModifier(List<LureRewardChance> lureRewardChances, 
                                                                 float chanceModifier,
                                                                 CalculateChanceIndexDelegate calculateChanceIndexDelegate = null)
    {
        if (calculateChanceIndexDelegate == null)
        {
            Debug.Log("Using fall back calc");
            GetChance(lureRewardChances, (int)chanceModifier);
        }

        return GetChance(lureRewardChances, calculateChanceIndexDelegate(chanceModifier));
    }

    private static MinMaxPair<int> GetDropRates(List<LureRewardChance> lureRewardChances, 
                                                RewardRates rewardRates, 
                                                float chanceModifer, 
                                                CalculateChanceIndexDelegate calculateChanceIndexDelegate = null)
    {
        LureRewardChance lureRewardChance = GetChanceUsingChanceModifier(lureRewardChances, chanceModifer, calculateChanceIndexDelegate);

        if (lureRewardChance == null)
        {
            Debug.LogError("Returning Default min max values as LureRewardChance not found");
            // A default MinMaxPair<int> has min and max both 0.
            return new MinMaxPair<int>();
        }

        return lureRewardChance.GetRewardRange(rewardRates);
    }

    public MinMaxPair<int> GetChallengeItemDropRates(float chanceModifier)
    {
        return GetDropRates(
            challengeItemLureRewardChances, 
            new ChallengeItemRewardRates(), 
            chanceModifier,
            calculateChallengeItemChanceIndexDelegate
        );
    }

    /// <summary>
    /// Integer steps: 1.25 gives (int)25 = 25, then 25 / 8 = 3, so each further 0.08 or so moves
    /// one row. Division truncates toward zero, so 0.95 gives -5 / 8 = 0 and only about 0.92 or
    /// less goes negative.
    /// </summary>
    private static int CalculateChallengeItemChanceIndex(float chanceModifier)
    {
        return (int)((chanceModifier - 1f) * 100f) / 8;
    }
}
