/*
 * Shows one reward inside a gift box. Configure reads the PlayerReward behind the IReward and
 * keeps the IReward so the sprite lookup can test its concrete subclass. It then sets the sprite
 * and formats the amount. Sprites are chosen for ribbons, coins, gems, treats, chests and hats;
 * every other type, including cats and furniture, gets the transparent fallback.
 */
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// GiftBoxCell
/// </summary>
public class GiftBoxCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage giftImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI giftAmount;

    private IReward<PlayerReward> playerReward;

    /// <summary>
    /// It just accepts a raw type, so we convert it to a Reward object first.
    /// </summary>
    /// <param name="playerReward"></param>
    public void Configure(IReward<PlayerReward> playerReward)
    {
        this.playerReward = playerReward;
        PlayerReward reward = playerReward.GetReward();
        giftImage.SetSprite(GetSpriteParameterWrapperForType(reward.type));
        giftImage.preserveAspect = true;

        int count = reward.amount;
        // The amount uses n0 grouping, so 2500 shows as "2,500". Zero or less hides it, and a
        // single cat, furniture, hat or chest hides it too.
        giftAmount.text = count.ToString("n0");
        giftAmount.gameObject.SetActive(count > 0);
        if(IsObjectReward(reward.type) && count == 1)
        {
            giftAmount.gameObject.SetActive(false);
        }
    }

    private bool IsObjectReward(PlayerReward.Reward type)
    {
        // Chest counts as an object here, so one chest shows no amount.
        return type == PlayerReward.Reward.Cat || type == PlayerReward.Reward.Furniture || type == PlayerReward.Reward.Hat || type == PlayerReward.Reward.Chest;
    }

    private ManagedSprite.ParameterWrapper GetSpriteParameterWrapperForType(PlayerReward.Reward type, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = ManagedSprite.GetSafeFallback(fallbackSprite);

        switch (type)
        {
            case PlayerReward.Reward.Ribbon:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Ribbon"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);
            case PlayerReward.Reward.Coins:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainCoin"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);
            case PlayerReward.Reward.Gems:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainGem"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);

            case PlayerReward.Reward.Treat:
                {
                    if (this.playerReward is TreatReward reward)
                    {
                        // The treat sprite comes from the item that TreatReward.GetTreatItem
                        // resolves for this reward.
                        return ManagedSprite.GetParameterWrapper(TreatReward.GetTreatItem(reward), fallbackSprite: safeFallback);
                    }
                    break;
                }

            case PlayerReward.Reward.Chest:
                {
                    if (playerReward is ChestReward chestReward)
                    {
                        return ManagedSprite.GetParameterWrapper(chestReward.ChestType, false, fallbackSprite: safeFallback);
                    }
                    break;
                }

            case PlayerReward.Reward.Hat:
                {
                    if (playerReward is HatReward hatReward)
                    {
                        if (hatReward.HatItem != null)
                        {
                            return ManagedSprite.GetParameterWrapper(hatReward.HatItem, false, fallbackSprite: safeFallback);
                        }
                    }
                    break;
                }

        }

        // Reached for unlisted types, and when the reward is not the subclass its type implies or
        // lacks its item.
        return new ManagedSprite.ParameterWrapper(safeFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

}
