using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lucky spin wheel's rewards and the player's spins. The first spin of a day stamps
/// LastSpinDate; a day later the spin count, and with it the free spin, resets.
/// </summary>
public class LuckySpinManager : MonoBehaviour
{
    private const string spinCountPrefsKey = "LuckySpinManager_SpinCount";
    private const string lastSpinDatePrefsKey = "LuckySpinManager_LastSpinDate";

    public enum LuckySpinRewardType
    {
        Gift,
        Cat,
        Furniture,
        Coins,
        Gems,
        Hardware,
        Treats
    }

    /// <summary>
    /// The identifier is a shop item id for gifts and furniture, a material key for hardware and a
    /// treat id for treats; cats have none.
    /// </summary>
    [Serializable]
    public struct LuckySpinReward
    {
        public LuckySpinRewardType type;
        public string identifier;
        public int amount;
    }

    [Header("Wheel")]
    [SerializeField, Tooltip("One entry per wheel segment, in order. Identifiers left empty are picked at random each time the wheel is filled.")]
    private List<LuckySpinReward> wheelSegments = new List<LuckySpinReward>();

    [Header("Audio")]
    [SerializeField] private string spinSlowClip = string.Empty;
    [SerializeField] private string spinLoopClip = string.Empty;
    [SerializeField] private string rewardRevealClip = string.Empty;
    [SerializeField] private string catRewardClip = string.Empty;
    [SerializeField] private string furnitureRewardClip = string.Empty;
    [SerializeField] private string coinRewardClip = string.Empty;
    [SerializeField] private string gemRewardClip = string.Empty;
    [SerializeField] private string hardwareRewardClip = string.Empty;
    [SerializeField] private string treatRewardClip = string.Empty;

    private List<LuckySpinReward> rewards = new List<LuckySpinReward>();

    public static LuckySpinManager Instance { get; private set; }

    public List<LuckySpinReward> Rewards { get { return rewards; } }
    public ObservablePrefInt SpinCount { get; private set; }
    public ObservablePrefDateTime LastSpinDate { get; private set; }
    public float AnglePerItem { get { return wheelSegments.Count > 0 ? 360.0f / wheelSegments.Count : 0.0f; } }

    public string SpinSlowClip { get { return spinSlowClip; } }
    public string SpinLoopClip { get { return spinLoopClip; } }
    public string RewardRevealClip { get { return rewardRevealClip; } }
    public string CatRewardClip { get { return catRewardClip; } }
    public string FurnitureRewardClip { get { return furnitureRewardClip; } }
    public string CoinRewardClip { get { return coinRewardClip; } }
    public string GemRewardClip { get { return gemRewardClip; } }
    public string HardwareRewardClip { get { return hardwareRewardClip; } }
    public string TreatRewardClip { get { return treatRewardClip; } }

    void Awake()
    {
        // A second instance leaves the first in place.
        if (Instance != null)
        {
            return;
        }

        Instance = this;

        SpinCount = new ObservablePrefInt(spinCountPrefsKey, 0);
        LastSpinDate = new ObservablePrefDateTime(lastSpinDatePrefsKey, DateTime.MinValue);
    }

    /// <summary>
    /// Called every frame by the game state, so it only writes when the reset is due.
    /// </summary>
    public void CheckForFreeSpin()
    {
        if (SpinCount.Value > 0 && (DateTime.Now - LastSpinDate.Value).TotalDays >= 1.0)
        {
            SpinCount.Value = 0;
        }
    }

    /// <summary>
    /// Refills Rewards from the wheel segments, picking a shop item, material or treat for each
    /// segment that names none.
    /// </summary>
    public void GenerateRewardTypes()
    {
        rewards.Clear();
        foreach (LuckySpinReward segment in wheelSegments)
        {
            LuckySpinReward reward = segment;
            if (string.IsNullOrEmpty(reward.identifier))
            {
                switch (reward.type)
                {
                    case LuckySpinRewardType.Gift:
                    case LuckySpinRewardType.Furniture:
                        List<ShopItem> items = ItemManager.Instance.AllPurchasableItems(false, true);
                        reward.identifier = items.Count > 0 ? items.SelectRandom().ItemId : string.Empty;
                        break;
                    case LuckySpinRewardType.Hardware:
                        reward.identifier = HardwareManager.Instance.GetRandomItem().MaterialKey;
                        break;
                    case LuckySpinRewardType.Treats:
                        reward.identifier = TreatsManager.Instance.GetRandomItem().TreatId;
                        break;
                }
            }
            rewards.Add(reward);
        }
    }

    public LuckySpinReward? GetReward(int index)
    {
        if (index < 0 || index >= rewards.Count)
        {
            return null;
        }
        return rewards[index];
    }

    /// <summary>
    /// Single items (gift, cat, furniture) show no amount.
    /// </summary>
    public string GetItemAmount(LuckySpinReward reward)
    {
        switch (reward.type)
        {
            case LuckySpinRewardType.Gift:
            case LuckySpinRewardType.Cat:
            case LuckySpinRewardType.Furniture:
                return string.Empty;
            default:
                return reward.amount.ToString("n0");
        }
    }
}
