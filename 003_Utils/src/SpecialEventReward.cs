/*
 * Asset that defines one special-event reward. Its PlayerReward type selects which serialized item
 * field is the actual reward. Applying the reward, with or without particles, goes to
 * SpecialEventManager. Static helpers build a sprite wrapper for the reward's item and find its
 * drop chance in the current special event.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Special Event Reward.asset", menuName = "KittyKeeper/SpecialEvents/SpecialEventReward")]
public class SpecialEventReward : ScriptableObject, IReward<PlayerReward>
{
    [SerializeField] private PlayerReward reward;
    [SerializeField] private KittyItem kittyItemReward;
    [SerializeField] private ShopHatItem shopHatItemReward;
    [SerializeField] private ShopItem furnitureItemReward;
    [SerializeField, Header("Candy amount")] private int candyAmount;

    public PlayerReward.Reward Type{
        get{
            return reward.type;
        }
    }

    public int CandyAmount{
        get{
            return candyAmount;
        }
    }

    /// <summary>
    /// Cat, Furniture and Hat each map to their own field; any other type, such as candy, has no
    /// item and returns null.
    /// </summary>
    public ScriptableObject RewardItem{
        get{
            switch(reward.type)
            {
                case PlayerReward.Reward.Cat: return kittyItemReward;

                case PlayerReward.Reward.Furniture: return furnitureItemReward;

                case PlayerReward.Reward.Hat: return shopHatItemReward;

                default: return null;
            }
        }
    }

    public PlayerReward GetReward()
    {
        return reward;
    }

    public void ApplyReward()
    {
        SpecialEventManager.ApplyReward(this);
    }

    public void ApplyWithParticles(Vector3 originScreenPos)
    {
        SpecialEventManager.ApplyWithParticles(this, originScreenPos);
    }

    /// <summary>
    /// Only Furniture and Hat rewards give an item sprite. Any other type, a null reward, or an
    /// item that fails the cast ends in a wrapper around the safe fallback, marked Preloaded.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetSpriteParameterWrapperForReward (SpecialEventReward specialEventReward, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = ManagedSprite.GetSafeFallback(fallbackSprite);
        if (specialEventReward != null)
        {
            switch(specialEventReward.Type)
            {
                case PlayerReward.Reward.Furniture:

                var shopItem = specialEventReward.RewardItem as ShopItem;
                if(shopItem != null) return ManagedSprite.GetParameterWrapper (shopItem, thumbnail, safeFallback);

                // A failed cast breaks out of the switch, so it reaches the fallback below.
                break;

                case PlayerReward.Reward.Hat:

                var shopHatItem = specialEventReward.RewardItem as ShopHatItem;
                if(shopHatItem != null) return ManagedSprite.GetParameterWrapper (shopHatItem, thumbnail, safeFallback);

                break;
                
                default:

                    Debug.Log("Sprite getter not implemented for item");
                break;
            }
        }

        Debug.Log("using Sprite fallback");

        return new ManagedSprite.ParameterWrapper(safeFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
    
    public float Chance{
        get{
            return GetChance(this);
        }
    }

    /// <summary>
    /// The chance comes from the first giver in the current special event that holds this reward.
    /// It is 0 when there is no current event or the reward is not part of it. For example, a giver
    /// with Chance 0.25 yields 0.25.
    /// </summary>
    public static float GetChance(SpecialEventReward specialEventReward)
    {
        float chance = 0;

        var event_ = SpecialEventManager.CurrentSpecialEvent;

        if(event_ != null)
        {
            var rewardGiver = event_.GetRewardGiver(specialEventReward);

            if(rewardGiver != null)
            {
                chance = rewardGiver.Chance;
            }
            else
            {
                Debug.Log("reward giver not found special event reward giver");
            }
        }
        else
        {
            Debug.Log("reward not connected to a current special event");
        }

        return chance;
    }
}
