/*
 * Shows the icon for a quest reward. Setting QuestReward stores it, copies its type and redraws.
 * Setting RewardType redraws with the new type but keeps the stored reward, whose itemId the
 * Hardware and Furniture cases still read. Currencies use preloaded sprites, items are looked up
 * by id, and any other type shows a transparent image.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class QuestRewardCell : MonoBehaviour
{

    private Reward.QuestReward reward;
    private Reward.CurrencyTypes rewardType;

    [SerializeField]
    private ManagedImage rewardImage;
    [SerializeField]
    private TextMeshProUGUI amount;

    public Reward.QuestReward QuestReward
    {
        get
        {
            return reward;
        }
        set
        {
            reward = value;
            rewardType = reward.type;
            UpdateRewardType();
        }
    }

    public Reward.CurrencyTypes RewardType
    {
        get
        {
            return rewardType;
        }
        set
        {
            rewardType = value;
            UpdateRewardType();
        }
    }

    public TextMeshProUGUI Amount { get { return amount; } }

    /// <summary>
    /// Does nothing when no image is assigned.
    /// </summary>
    public void UpdateRewardType()
    {
        if (rewardImage == null)
        {
            return;
        }
        switch (rewardType)
        {
            case Reward.CurrencyTypes.Coin:
                rewardImage.SetSprite(SpriteManager.GetPreloadedSprite("Coin_Shadow"), ManagedSprite.LoadOrigins.Preloaded, null);
                break;
            case Reward.CurrencyTypes.Gem:
                rewardImage.SetSprite(SpriteManager.GetPreloadedSprite("Gem_Shadow"), ManagedSprite.LoadOrigins.Preloaded, null);
                break;
            case Reward.CurrencyTypes.XP:
                rewardImage.SetSprite(SpriteManager.GetPreloadedSprite("Star_Shadow"), ManagedSprite.LoadOrigins.Preloaded, null);
                break;
            case Reward.CurrencyTypes.Hardware:
                // Both item cases read reward.itemId, so they need a QuestReward set first;
                // setting RewardType alone keeps the old or default reward.
                MaterialItem materialItem = HardwareManager.Instance.GetHardwareItem(reward.itemId);
                rewardImage.SetSprite(ManagedSprite.GetParameterWrapper(materialItem, SpriteManager.TransparentSprite));
                break;
            case Reward.CurrencyTypes.Furniture:
                // Takes the first shop item with a matching id; if none matches, null is passed
                // and the transparent sprite is the fallback.
                ShopItem furnitureItem = ItemManager.Instance.ShopItems.FirstOrDefault(item => item != null && item.ItemId == reward.itemId);
                rewardImage.SetSprite(ManagedSprite.GetParameterWrapper(furnitureItem, true, SpriteManager.TransparentSprite));
                break;
            default:
                rewardImage.SetSpriteAsTransparent();
                break;
        }
        rewardImage.preserveAspect = true;
    }
}
