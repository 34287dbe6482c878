/*
 * Base ScriptableObject for shop catalogue entries holding inspector-set id, name, cost,
 * multipliers, level gate, quantity, event flags and date-based availability. Display names come
 * from the translation table, and sprites are loaded from resource paths built from the item id.
 * Level gating interacts with dailyRewardUnlocked: below the minimum level such an item reports
 * quantity 1 and stays unlocked while fewer copies are placed than owned. Subclasses supply the
 * category through SetCategory, which is called from Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TorvaRa;

public abstract class ShopItem : ScriptableObject, iAvailabilityItemChecking
{
    #region Member Variables

    [Header("Properties")]
    [SerializeField]
    protected string itemId;

    [SerializeField]
    protected string itemName;

    [SerializeField]
    protected ShopItemCost itemCost;

    [Header("Coin Multiplier")]
    [SerializeField]
    protected float coinMultiplier;

	[Header("XP Multiplier")]
	[SerializeField]
	protected float xpMultiplier;

	/// <summary>
	/// Not serialized; location is set through the Location property.
	/// </summary>
	protected LocationItem location;

	/// <summary>
	/// Not serialized; subclasses fill this in SetCategory.
	/// </summary>
	protected ItemManager.ItemCategories itemCategory;

    [SerializeField]
	protected int minimumLevel;

	public bool dailyRewardUnlocked;

	[SerializeField]
	protected bool priorityUnlock;

    [Header("Requirements")]
    [SerializeField]
    protected int quantity = 1;

    [SerializeField]
    private bool specialEventItem;

    [SerializeField]
    private string specialEventId;

    [SerializeField]
    private bool kittyAdventuresItem;

    #endregion

    #region properties

    public string ItemId { get { return itemId; } }

    public string ItemName
    {
        get
        {
            return Translation.Get(NameTerm);
        }
    }

    public string ItemNameAsUniqueID { get { return itemName; } }

    public virtual string NameTerm {
        // Virtual; as written, ItemName passes this template to Translation.Get with its
        // placeholders unfilled.
        get { return "ShopItems/{0}/{1}/Name"; }

    }

    public ShopItemCost ItemCost { get { return itemCost; } }

	public float CoinMultiplier { get { return coinMultiplier; } }

	public float XpMultiplier { get { return xpMultiplier; } }

	public LocationItem Location { get { return location; } set { location = value; } }

    /// <summary>
    /// Example: at level 3 with minimum level 5, dailyRewardUnlocked set and quantity 4, this
    /// yields 1; at level 5 it yields 4.
    /// </summary>
    public virtual int Quantity { get { return (PlayerLevel.Instance.Level < minimumLevel) && dailyRewardUnlocked ? 1 : quantity; } }
	
	public ItemManager.ItemCategories ItemCategory { get { return itemCategory; } }

    public int MinimumLevel { get { return minimumLevel; } }

    public bool IsNew { get; set; }

    public virtual Sprite SpriteThumbnail
    {
        get
        {
            return SpriteManager.GetResourceSprite("ShopItemImages/Thumbs/" + itemId);
        }
    }

    public virtual Sprite Sprite
    {
        get
        {
            return SpriteManager.GetResourceSprite("ShopItemImages/" + itemId);
        }
    }

	/// <summary>
	/// Example: with minimum level 10, the player at level 6 and the daily reward unlocked, placing
	/// 1 of 2 owned gives false, while placing 2 of 2 falls through to the level check and gives
	/// true.
	/// </summary>
	public bool ItemLocked {

		get
        {
            if (dailyRewardUnlocked && (PlayerLevel.Instance.Level < minimumLevel))
            {
				// Check the number placed against the number owned
				if (ItemManager.Instance.GetItemPlacedCount(this) < ItemManager.Instance.GetItemOwnedCount(this))
                {
                    // We don't yet have enough of this item placed, give away for free
					return false;
				}
			}

            return PlayerLevel.Instance.Level < minimumLevel;
        }
	}

	public bool PriorityUnlock { get { return priorityUnlock; } }

    public bool IsSpecialEventItem { get { return specialEventItem; } }

    public string SpecialEventId { get { return specialEventId; } }

    public bool IsKittyAdventuresItem { get { return kittyAdventuresItem; } }

    #endregion

    #region methods

	public void DailyRewardUnlocked()
	{
		dailyRewardUnlocked = true;
	}

	/// <summary>
	/// Counts placed copies across all rooms by item id, skipping rooms with no furniture component
	/// or no loaded items.
	/// </summary>
	public int GetCount()
    {
        // Iterate through each room and count up the number of pieces of this furniture item placed
        int count = 0;

        foreach(RoomManager room in HouseController.Instance.AllRooms())
        {
            if(room.RoomFurniture == null)
                continue;

            if(room.RoomFurniture.LoadedItems.Count == 0)
                continue;

            foreach(FurnitureItem item in room.RoomFurniture.LoadedItems)
            {
                if (item.Data.ItemId == itemId)
                    count++;
            }
        }

        return count;

    }

    #endregion

    #region MonoBehaviour

    private void Awake()
    {
        SetCategory();
    }

    #endregion


    #region ShopItem

    protected abstract void SetCategory();

    #endregion

    #region iAvailabilityItemChecking

    [SerializeField] private List<AvailabilityItem> availabilityItems;
    /// <summary>
    /// Created lazily so callers never receive null.
    /// </summary>
    public List<AvailabilityItem> AvailabilityItems
    {
        get
        {
            if (availabilityItems == null)
                availabilityItems = new List<AvailabilityItem>();
            return availabilityItems;
        }
    }

    public bool AvailableInStore()
    {
        // Uses server time rather than the device clock for the availability check.
        DateTime now = Utils.Date.GetServerTime();
        return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, now);
    }

    public bool AvailableInStoreAt(DateTime dateTime)
    {
        return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, dateTime);
    }

    public bool AddAvailability(AvailabilityItem availabilityItem)
    {
        return AvailabilityItem.AddAvailability(AvailabilityItems, availabilityItem);
    }

    #endregion
}
