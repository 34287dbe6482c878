/*
 * Fills a list with one cell per exploration reward of a special event at a location, marking cats
 * and furniture the player already owns. The two-argument ConfigureWithItems gathers cat,
 * furniture and hat rewards in that order. It passes each list to the generic overload, which
 * instantiates a MapFindableCell per reward under contentParent. It then hides the whole object
 * when no cell was created. Disabling the object destroys all cells, so the next configuration
 * starts empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventItemsContainer : MonoBehaviour
{
    [SerializeField] private Transform contentParent;
    [SerializeField] private MapFindableCell findableCellPrefab;

    private void ClearItems()
    {
        foreach (Transform child in contentParent)
        {
            // Destroy is deferred to the end of the frame, so these children still count in
            // childCount until then.
            Destroy(child.gameObject);
        }
    }

    public void ConfigureWithItems<T>(List<T> rewards) where T : IReward<PlayerReward>
    {
        foreach (T reward in rewards)
        {
            MapFindableCell findableCell = Instantiate(findableCellPrefab, contentParent);
            if (findableCell == null) continue;
            
            // Processing of this list stops at the first reward that is not a SpecialEventReward.
            if (!(reward is SpecialEventReward)) break;

            SpecialEventReward specialEventReward = reward as SpecialEventReward;

            if (specialEventReward.Type == PlayerReward.Reward.Cat)
            {
                KittyItem rewardKitty = specialEventReward.RewardItem as KittyItem;

                if (rewardKitty == null) continue;

                var catId = rewardKitty.Attributes.catId;
                // A cat counts as owned when any cat in the player's collection shares its catId.
                var owned = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null;
                
                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardKitty, true, SpriteManager.TransparentSprite), owned);
            }
            else if (specialEventReward.Type == PlayerReward.Reward.Furniture)
            {
                ShopItem rewardShopItem = specialEventReward.RewardItem as ShopItem;
                
                if (rewardShopItem == null) continue;

                var owned = ItemManager.Instance.GetItemOwned(rewardShopItem);

                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardShopItem, true, SpriteManager.TransparentSprite), owned);
            }
            else if (specialEventReward.Type == PlayerReward.Reward.Hat)
            {
                ShopHatItem rewardHatItem = specialEventReward.RewardItem as ShopHatItem;

                if (rewardHatItem == null) continue;

                // Hats are always shown as not owned.
                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardHatItem, true, SpriteManager.TransparentSprite), false);
            }
        }
    }

    public void ConfigureWithItems(SpecialEvent specialEvent, LocationItem location)
    {
        if (specialEvent == null) return;
        
        ConfigureWithItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat, SpecialEventManager.RewardGiverType.Exploration, location));
        ConfigureWithItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture, SpecialEventManager.RewardGiverType.Exploration, location));
        ConfigureWithItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat, SpecialEventManager.RewardGiverType.Exploration, location));
        // Checked after all three passes, so the container shows if any reward type produced a
        // cell.
        gameObject.SetActive(contentParent.childCount > 0);
    }

    private void OnDisable()
    {
        ClearItems();
    }
}
