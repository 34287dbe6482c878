/*
 * Shows what the player gains at the next level: XP progress, coin and gem rewards in one scroll
 * row, and furniture, room and location unlocks in another. NextLevel is capped at the max level,
 * and NextLevelData looks up that level's table entry; when the entry is null, no reward cells are
 * built. Each show clears both content transforms, then creates one ResultCell per reward; hiding
 * destroys them again. Back closes the panel only while the close button allows it.
 */
using System.Collections.Generic;
using System.Linq;
using MKAssets;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Parse;
using MKClasses;
using TMPro;

public class LevelUnlocksPanel : Panel
{
	[SerializeField]
    KittyButton closeButton;

    [SerializeField]
    ResultCell currencyCellPrefab;

    [SerializeField]
    ResultCell categoryCellPrefab;

    [SerializeField]
    ScrollRect currencyScrollRect;

    [SerializeField]
    Transform currencyContent;

    [SerializeField]
    ScrollRect categoryScrollRect;

    [SerializeField]
    Transform categoryContent;

    [SerializeField]
    TextMeshProUGUI description;

    [Header("Level progress")]
    [SerializeField]
    LevelBar levelProgress;

    [SerializeField]
    TextMeshProUGUI levelProgressAmount;

    [SerializeField]
    TextMeshProUGUI nextLevel;

    [SerializeField]
    TextMeshProUGUI nextLevelStar;

    RoomManager room = null;
    /// <summary>
    /// Both fields are overwritten by every CategoryRewards call.
    /// </summary>
    LocationItem location = null;

    /// <summary>
    /// For example, level 7 with max 20 gives 8, while level 20 stays 20.
    /// </summary>
    public int NextLevel
    {
        get
        {
            if (PlayerLevel.Instance.Level >= PlayerLevel.Instance.MaxLevel)
            {
                return PlayerLevel.Instance.MaxLevel;
            }

            return PlayerLevel.Instance.Level + 1;
        }
    }

    /// <summary>
    /// Entry i of the level table is level i + 1; null when DataForLevel has no entry.
    /// </summary>
    public PlayerLevel.LevelData? NextLevelData
    {
        get
        {
            // For example, NextLevel 8 reads DataForLevel(7).
            return PlayerLevel.Instance.DataForLevel(NextLevel - 1);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();

        if (description != null)
            description.text = string.Format(Translation.Get("Panels/LevelUnlocksPanel/Description"), NextLevel);

        UpdateLevelProgress();
        FillItems();
    }

    void UpdateLevelProgress()
    {
        if (nextLevel != null)

        {
            nextLevel.text = string.Format("{0}", NextLevel);
        }

        if (nextLevelStar != null)
        {
            nextLevelStar.text = string.Format("{0}", NextLevel);
        }

        int currentPoints = PlayerLevel.Instance.XP.Value;
        // Below max level this is the same entry NextLevelData uses: at level 7 it reads
        // DataForLevel(7), the entry for next level 8.
        int currentLevelPoints = PlayerLevel.Instance.DataForLevel(PlayerLevel.Instance.Level).Value.pointsNeeded;

        if (levelProgressAmount != null)
        {
            // The "n0" format adds group separators and drops decimals, such as 12,500 / 20,000
            // depending on culture.
            levelProgressAmount.text = string.Format("{0} / {1}", currentPoints.ToString("n0"), currentLevelPoints.ToString("n0"));
        }

        // At max level the bar is not animated; otherwise it animates from 0 up to the current XP.
        if (PlayerLevel.Instance.Level.Value < PlayerLevel.Instance.MaxLevel && levelProgress != null)
        {
            levelProgress.Animate(0, PlayerLevel.Instance.XP.Value);
        }
    }

    protected override void OnHide()
    {
        ClearItems();

        base.OnHide();
    }

    void ClearItems()
    {
        foreach (Transform child in currencyContent)
        {
            if (child != null)
                Destroy(child.gameObject);
        }

        foreach (Transform child in categoryContent)
        {
            if (child != null)
                Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Coins come first and gems second, with amounts read from NextLevelData and tagged
    /// "NextLevelUp".
    /// </summary>
    List<BaseReward> CurrencyRewards(int level)
    {
        List<BaseReward> rewards = new List<BaseReward>();

        if (NextLevelData == null)
        {
            return rewards;
        }        

		rewards.Add ( new CoinReward (new PlayerReward (PlayerReward.Reward.Coins, NextLevelData.Value.coinReward, "NextLevelUp")));
		rewards.Add ( new GemReward (new PlayerReward (PlayerReward.Reward.Gems, NextLevelData.Value.gemReward, "NextLevelUp")));

        return rewards;
    }

    List<BaseReward> CategoryRewards(int level)
    {
        List<BaseReward> rewards = new List<BaseReward>();

        if (NextLevelData == null)
        {
            return rewards;
        }



		List<ShopItem> sortedItems = new List<ShopItem> ();

		ShopFurnitureItem item;

		// Findable furniture is left out of the list.
		foreach (ShopItem sortShopItem in ItemManager.Instance.AllItemsForMinimumLevel (level, true))
		{
			item = sortShopItem as ShopFurnitureItem;

			if (item != null  && item.IsFindable)
				continue;
			
			// Priority unlocks are inserted at the front, so they end up in reverse discovery
			// order: A (normal), B (priority), C (priority) becomes C, B, A.
			if (sortShopItem.PriorityUnlock == false)
				sortedItems.Add (sortShopItem);
			else
				sortedItems.Insert (0, sortShopItem);
		}
			

		foreach (var shopItem in sortedItems)
		{
			// Showing the panel marks each listed item as new on the shared item objects.
			shopItem.IsNew = true;

			rewards.Add(new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "NextLevelUp"), shopItem));
		}

		// The room reward goes after the furniture rewards, and the location reward goes last;
		// both use amount 0 and an empty source.
		room = HouseController.Instance.GetRoom(NextLevelData.Value.roomUnlock);

		if (room != null)
		{
			rewards.Add(new RoomReward(new PlayerReward(PlayerReward.Reward.Room, 0, string.Empty), room));
		}

		location = NextLevelData.Value.exploreLocation;

		if (location != null)
		{
			rewards.Add(new LocationReward(new PlayerReward(PlayerReward.Reward.Location, 0, string.Empty), location));
		}

        return rewards;
    }

    /// <summary>
    /// Returns null for a null reward or a failed instantiation. Rooms and locations use their own
    /// configure methods; every other reward uses the generic one.
    /// </summary>
    ResultCell CreateCell(ResultCell prefab, Transform parent, ScrollRect scrollRect, BaseReward reward, float delay = -1f)
    {
        if (reward == null)
        {
            return null;
        }

        var cell = Instantiate(prefab, parent);
        if (cell == null)
        {
            return null;
        }

        if (reward is RoomReward)
        {
            cell.ConfigureCellWithRoom((reward as RoomReward).Room, delay);
        }
        else if (reward is LocationReward)
        {
            cell.ConfigureCellWithLocation((reward as LocationReward).Location, delay);
        }
        else
        {
            cell.ConfigureCell(reward, delay);
        }

        if (scrollRect != null)
        {
            // Every created cell schedules its own scroll reset.
            StartCoroutine(Reposition(scrollRect));
        }

        return cell;
    }

    System.Collections.IEnumerator Reposition(ScrollRect scrollRect)
    {
        // Waits for the frame's layout to include the new cells, then snaps the row to its left
        // edge.
        yield return new WaitForEndOfFrame();

        if (scrollRect != null)
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }
    }

    /// <summary>
    /// Matches MinimumLevel exactly and skips null items.
    /// </summary>
    List<ShopItem> GetAllShopItemsWithLevel(int level)
    {
        return (from item in ItemManager.Instance.ShopItems
               where item != null && item.MinimumLevel == level
               select item).ToList();
    }

    void FillItems()
    {
        ClearItems();

        //Currency
        if (NextLevelData == null)
        {
            return;
        }

        // Every cell gets delay 0 rather than CreateCell's default of -1.
        float delay = 0;

        foreach (var currencyReward in CurrencyRewards(NextLevel))
        {
            CreateCell(currencyCellPrefab, currencyContent, currencyScrollRect, currencyReward, delay);
        }

        foreach (var categoryReward in CategoryRewards(NextLevel))
        {
            CreateCell(categoryCellPrefab, categoryContent, categoryScrollRect, categoryReward, delay);
        }
    }

    ///<summary>
    /// When back button is pressed, hide the panel
    /// </summary>
    public override void OnBackPressed()
    {
        // Back is ignored when the close button is missing or not interactable.
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }
}
