/*
 * Asset that ties a special-event reward to how it is obtained. The type selects the source:
 * RewardGiver exposes the location item only for Exploration. ConfigureReward writes that location
 * onto the reward's furniture or hat item, so the item carries where it is found. Other sources
 * and reward kinds leave the item untouched.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Special Event Reward Giver.asset", menuName = "KittyKeeper/SpecialEvents/SpecialEventRewardGiver")]
public class SpecialEventRewardGiver : ScriptableObject
{
    [SerializeField]
    SpecialEventManager.RewardGiverType type = SpecialEventManager.RewardGiverType.None;
    /// <summary>
    /// Probability from 0 to 1, exposed through Chance for callers to roll against.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField]
    protected float chance = 0f;
    [SerializeField]
    SpecialEventReward specialEventReward;
    [SerializeField]
    LocationItem locationItem = null;

    public SpecialEventManager.RewardGiverType Type { get => type; }
    public float Chance { get => chance; }
    public SpecialEventReward SpecialEventReward { get => specialEventReward; }

    public ScriptableObject RewardGiver
    {
        get
        {
            switch (type)
            {
                case SpecialEventManager.RewardGiverType.Exploration:
                    return locationItem;
                default:
                    return null;
            }
        }
    }

    public void ConfigureReward()
    {
        // Only Exploration sets an item, so Purchase and None return early below.
        ScriptableObject specialEventRewardItem = null;

        switch (type)
        {
            case SpecialEventManager.RewardGiverType.Exploration:
                specialEventRewardItem = SpecialEventReward.RewardItem;
                break;
            case SpecialEventManager.RewardGiverType.Purchase:
                break;
            case SpecialEventManager.RewardGiverType.None:
            default:
                break;
        }

        if (specialEventRewardItem == null) return;

        switch (SpecialEventReward.Type)
        {
            case PlayerReward.Reward.Furniture:
                // This writes to the referenced reward item itself, so every holder of that
                // reference sees the new Location.
                var shopItem = (specialEventRewardItem as ShopItem);
                shopItem.Location = locationItem;
                break;
            case PlayerReward.Reward.Hat:
                var shopHatItem = (specialEventRewardItem as ShopHatItem);
                shopHatItem.Location = locationItem;
                break;

            // These reward kinds carry no location, so nothing is written.
            case PlayerReward.Reward.Cat:
            case PlayerReward.Reward.Coins:
            case PlayerReward.Reward.Gems:
            case PlayerReward.Reward.Room:
            case PlayerReward.Reward.Keepsake:
            case PlayerReward.Reward.Toy:
            case PlayerReward.Reward.Hardware:
            case PlayerReward.Reward.XP:
            case PlayerReward.Reward.scrapbook:
            case PlayerReward.Reward.Treat:
            case PlayerReward.Reward.Chest:
            default:
                break;
        }
    }
}
