/*
 * Lists the cats, furniture and hats a special event can award, each in its own container with a
 * title. Tapping a cell takes the player to where that reward is found. OnEnable fills the
 * containers from the current event and OnDisable destroys every cell, so the contents are rebuilt
 * each time the panel opens. The generic PopulateFindableItems creates one MapFindableCell per
 * reward, marks owned cats and furniture, and keeps an owned/total count in the section title.
 * SelectionDelegate zooms the map to the reward's exploration location or opens the event cat
 * panel for purchase rewards.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FindableItemsPanel : MonoBehaviour
{
    [SerializeField] private MapFindableCell mapFindableCellPrefab;
    [SerializeField] private Transform rareCatsContainer;
    [SerializeField] private TextMeshProUGUI rareCatsTitle;
    [SerializeField] private Transform furnitureContainer;
    [SerializeField] private TextMeshProUGUI furnitureTitle;
    [SerializeField] private Transform hatsContainer;
    [SerializeField] private TextMeshProUGUI hatsTitle;

    #region Properties
    public Transform RareCatsContainer => rareCatsContainer;
    public Transform FurnitureContainer => furnitureContainer;
    public Transform HatsContainer => hatsContainer;
    #endregion

    #region MonoBehaviour

    private void OnEnable()
    {
        // When there is no current event nothing is populated, and the containers stay empty.
        SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
        if (currentEvent != null)
        {
            PopulateFindableItems(currentEvent);
        }
    }

    private void OnDisable()
    {
        ClearItems();
    }
    #endregion

    private void ClearItems()
    {
        //clear rareCats
        foreach (Transform child in rareCatsContainer)
        {
            Destroy(child.gameObject);
        }

        //clear furniture
        foreach (Transform child in furnitureContainer)
        {
            Destroy(child.gameObject);
        }

        //clear hats
        foreach (Transform child in hatsContainer)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Which title gets updated depends on each reward's type, not on the container passed in, so
    /// the list and container should hold the same reward type.
    /// </summary>
    public void PopulateFindableItems<T>(List<T> rewards, Transform container) where T : IReward<PlayerReward>
    {
        // Counts owned rewards across the whole list; only cats and furniture increase it.
        int count = 0;
        foreach (T reward in rewards)
        {
            MapFindableCell findableCell = Instantiate(mapFindableCellPrefab, container);
            if (findableCell == null) continue;

            if (!(reward is SpecialEventReward)) break;

            SpecialEventReward specialEventReward = reward as SpecialEventReward;

            if (specialEventReward.Type == PlayerReward.Reward.Cat)
            {
                KittyItem rewardKitty = specialEventReward.RewardItem as KittyItem;

                if (rewardKitty == null) continue;

                var catId = rewardKitty.Attributes.catId;
                var owned = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null;
                
                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardKitty, true, SpriteManager.TransparentSprite), owned);
                // The lambda captures this iteration's reward, so each cell navigates to its own
                // reward's giver.
                findableCell.SetSelectionDelegate(() => SelectionDelegate(specialEventReward));

                if (owned) count++;

                // This title is rewritten for every cat, so the final text shows owned over the
                // full list size. For example, with 3 cat rewards of which 2 are owned, it reads
                // the title followed by (2/3), and the size tag renders the count 10 units
                // smaller.
                rareCatsTitle.text = string.Format("{0} <size=-10>({1}/{2})</size>", Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/RareCats/Title"), count, rewards.Count);
            }
            else if (specialEventReward.Type == PlayerReward.Reward.Furniture)
            {
                ShopItem rewardShopItem = specialEventReward.RewardItem as ShopItem;
                
                if (rewardShopItem == null) continue;

                var owned = ItemManager.Instance.GetItemOwned(rewardShopItem);

                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardShopItem, true, SpriteManager.TransparentSprite), owned);
                findableCell.SetSelectionDelegate(() => SelectionDelegate(specialEventReward));

                if (owned) count++;

                furnitureTitle.text = string.Format("{0} <size=-10>({1}/{2})</size>", Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Furniture/Title"), count, rewards.Count);
            }
            else if (specialEventReward.Type == PlayerReward.Reward.Hat)
            {
                ShopHatItem rewardHatItem = specialEventReward.RewardItem as ShopHatItem;

                if (rewardHatItem == null) continue;

                // Hats are never marked owned, and their title carries no count.
                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardHatItem, true, SpriteManager.TransparentSprite), false);
                findableCell.SetSelectionDelegate(() => SelectionDelegate(specialEventReward));

                hatsTitle.text = string.Format("{0}", Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Hats/Title"));
            }
        }
    }

    private void SelectionDelegate(SpecialEventReward specialEventReward = null)
    {
        if (specialEventReward == null) return;
        // The giver is looked up in the current event, not in the event that was passed to
        // PopulateFindableItems.
        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
        if (specialEvent != null)
        {
            SpecialEventRewardGiver rewardGiver = specialEvent.GetRewardGiver(specialEventReward);

            // Giver types other than the two handled below do nothing on tap.
            switch (rewardGiver.Type)
            {
                case SpecialEventManager.RewardGiverType.Exploration:
                    LocationItem locationItem = rewardGiver.RewardGiver as LocationItem;
                    // The giver is treated as a LocationItem and mapped to its map location, and
                    // the map then zooms there.
                    var mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(locationItem);
                    MapManager.Instance.ZoomToLocation(mapLocation, false, false);
                    break;

                case SpecialEventManager.RewardGiverType.Purchase:
                    // Every purchase reward opens the event cat panel with the same Nosfurratu
                    // kitty, whatever the reward is.
                    Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>().ShowWithKitty(KittyManager.Instance.Nosfurratu);
                    break;
            }
        }
    }

    public void PopulateFindableItems(SpecialEvent specialEvent)
    {
        if (specialEvent == null) return;
        // Each type is fetched without a giver or location filter, so rewards from all sources
        // appear, in cat, furniture, hat order.
        PopulateFindableItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat), RareCatsContainer);
        PopulateFindableItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture), FurnitureContainer);
        PopulateFindableItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat), HatsContainer);
    }

    public void OnExplore()
    {
    }
}
