/*
 * Tracks how many copies of each shop item the player owns and has placed, as a list of Item
 * records saved as one JSON string under prefsKey. Awake builds that list, from the JSON if
 * present or else from older per-item preference keys, and adds any items those keys show as owned
 * but the list lacks. Start then recounts placed furniture in the renovated rooms, corrects the
 * counts and saves. The Set and Remove methods change counts, save straight away, stamp purchase
 * dates and raise the ownership events. The query methods filter the serialized shopItems list by
 * category, level, findability and ownership.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using TorvaRa;

public class ItemManager : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Signature of onItemOwned, raised by SetItemOwned when countChange is false.
    /// </summary>
    public delegate void ItemOwnedDelegate( ShopItem item );
    /// <summary>
    /// Signature of onItemOwnedCountChange; count is the owned count after the change.
    /// </summary>
    public delegate void ItemCountDelegate( ShopItem item, int count );

    [SerializeField]
    protected List<ShopItem> shopItems;

    /// <summary>
    /// These four dictionaries are read only while building or patching furnitureItems in Awake.
    /// Ownership is otherwise kept in furnitureItems.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefBool, bool> ownedItems = new ObservablePrefDictionary<ObservablePrefBool, bool>( "ItemManager_Owned_Items_" );
    private readonly ObservablePrefDictionary<ObservablePrefBool, bool> placedItems = new ObservablePrefDictionary<ObservablePrefBool, bool>( "ItemManager_Placed_Items_" );
    private readonly ObservablePrefDictionary<ObservablePrefInt, int> itemsPlaced = new ObservablePrefDictionary<ObservablePrefInt, int>( "ItemManager_Placed_" );
    private readonly ObservablePrefDictionary<ObservablePrefInt, int> itemsOwned = new ObservablePrefDictionary<ObservablePrefInt, int>( "ItemManager_Owned_" );
    /// <summary>
    /// Entries with no stored date read as DateTime.MinValue, so an item never stamped counts as
    /// bought long ago in the 60-hour test in AllPurchasableItems.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefDateTime, DateTime> purchasedDates = new ObservablePrefDictionary<ObservablePrefDateTime, DateTime>( "ItemManager_Purchase_Dates_", DateTime.MinValue );

    public event ItemOwnedDelegate onItemOwned;
    public event ItemCountDelegate onItemOwnedCountChange;
    #endregion

    #region Properties
    /// <summary>
    /// Assigned in Awake with no guard, so if more than one ItemManager wakes, the last one becomes
    /// the instance.
    /// </summary>
    public static ItemManager Instance
    {
        get;
        private set;
    }

    public List<ShopItem> ShopItems
    {
        get
        {
            return shopItems;
        }
    }

    /// <summary>
    /// Static lookup that returns null when there is no instance or the list is empty. Otherwise it
    /// returns the first item whose ItemId matches, by a linear scan.
    /// </summary>
    public static ShopItem GetShopItem( string identifier )
    {
        if ( Instance == null || Instance.ShopItems == null || Instance.ShopItems.Count < 1 )
        {
            return null;
        }

        return Instance.ShopItems.FirstOrDefault( x => x.ItemId == identifier );
    }

    public List<Item> FurnitureItems
    {
        get
        {
            return furnitureItems;
        }
    }

    private const string specialItemAddedToCollectionText = "You can find your new special furniture item, {name}, in your inventory.";
    /// <summary>
    /// Text is fetched through Translation on every access, so it follows the current language.
    /// </summary>
    string SpecialItemAddedToCollectionTerm { get { return "IAP/PlayerKitties/SpecialItemAddedToCollection"; } }
    string SpecialItemAddedToCollectionText { get { return Translation.Get(SpecialItemAddedToCollectionTerm); } }

    #endregion

    #region Unity
    /// <summary>
    /// Instance is set first so other objects' Start code can reach this manager.
    /// LoadFurnitureItems must run before CheckForItemMismatch, because it creates the
    /// furnitureItems list that the check searches and appends to. The check does not save; its
    /// additions are written when Start calls CompareFurnitureCollectionWithPlacedItems.
    /// </summary>
    void Awake()
    {
        Instance = this;

        // Load furniture objects
        LoadFurnitureItems();
        CheckForItemMismatch();
    }

    /// <summary>
    /// Room contents are read here rather than in Awake. Unity runs Start only after the Awake
    /// calls of the objects loaded with the scene.
    /// </summary>
    void Start()
    {
        CompareFurnitureCollectionWithPlacedItems();
    }
    #endregion

    #region Item Management
    public enum ItemCategories
    {
        Currency,
        Furniture,
        Clothes,
        House,
        Hat
    }

    public enum FurnitureSubCategories
    {
        Findable,
        CatItems,
        Electrical,
        Greenery,
        Miscellaneous,
        Outdoor,
        Seating,
        Shelving,
        Tables,
        WallItems,
        /// <summary>
        /// Sub-category filters compare with ==, so passing Any matches only items whose own
        /// sub-category is Any.
        /// </summary>
        Any,
    }

    public enum ClothingSubCategories
    {
        Hats,
        Shirts,
        Miscellaneous
    }

    public enum HouseSubCategories
    {
        Flooring,
        Wallpaper,
        Woodwork,
    }

    public ShopItem SelectedItem { get; set; }

    /// <summary>
    /// Each of these resolves a fixed identifier on every access and yields null if no shop item
    /// has it.
    /// </summary>
    public ShopItem PumpkinPatch { get { return GetShopItem("00111a"); } }
    public ShopItem CoffinBed { get { return GetShopItem("00112a"); } }
    public ShopItem GhostCouch { get { return GetShopItem("00110a"); } }
    public ShopItem SeanceTable { get { return GetShopItem("00109a"); } }
    public ShopItem SantaSleigh { get { return GetShopItem("00117a"); } }

    /// <summary>
    /// True when at least one owned copy is not placed, e.g. owned 2 and placed 1. Null, or an item
    /// with no record (0 &lt; 0), gives false.
    /// </summary>
    public bool IsFreeItem( ShopItem item )
    {
        if ( item == null )
        {
            return false;
        }

        return GetItemPlacedCount( item ) < GetItemOwnedCount( item );
    }

    /// <summary>
    /// Null returns true. Otherwise true if any of these holds: Quantity is 1, the item is findable
    /// furniture, the story check IsFreePlayMomentOrCompletedFTU is false, the player level is
    /// below MinimumLevel, dailyRewardUnlocked is set, or the item is a special-event item.
    /// </summary>
    public bool OneItemAllowed( ShopItem item )
    {
        if ( item == null )
        {
            return true;
        }

        var furn = item as ShopFurnitureItem;
        return (item.Quantity == 1 || (furn != null && furn.IsFindable)) || (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() || (int)PlayerLevel.Instance.Level < item.MinimumLevel || item.dailyRewardUnlocked) || item.IsSpecialEventItem;
    }

    /// <summary>
    /// With common set, items whose cost amount is 0 are left out. Only items at or below the given
    /// level are kept. omitList entries are matched by ItemId, and one match is removed per entry.
    /// </summary>
    public ShopItem GetRandomItem( int minumumLevel, bool common = false, List<ShopItem> omitList = null )
    {
        List<ShopItem> keys = new List<ShopItem>();

        foreach ( var item in shopItems )
        {
            if ( item == null )
            {
                continue;
            }

            if ( common && item.ItemCost.CostAmount == 0 )
            {
                continue;
            }

            if ( item.MinimumLevel > minumumLevel )
            {
                continue;
            }

            keys.Add( item );
        }

        if ( omitList != null )
        {
            foreach ( var omitItem in omitList )
            {
                if ( omitItem == null )
                {
                    continue;
                }

                var itemToRemove = keys.FirstOrDefault( x => x != null && x.ItemId == omitItem.ItemId );
                if ( itemToRemove != null )
                {
                    keys.Remove( itemToRemove );
                }
            }
        }

        // Random.Range with int arguments excludes the upper bound, so every remaining item is
        // equally likely. At least one item must survive the filters, since an empty list has no
        // index 0.
        return keys[UnityEngine.Random.Range( 0, keys.Count )];
    }
    #endregion

    #region Furniture Objects
    // Furniture objects
    public const string prefsKey = "ItemManager_FurnitureItems";

    // Owned items
    private const string ownedItemsPref = "ItemManager_Owned_Items_";

    // Placed items
    private const string placedItemsPref = "ItemManager_Placed_Items_";

    // Placed items
    private const string itemsPlacedPref = "ItemManager_Placed_";

    // Owned count
    private const string ownedItemsCountPref = "ItemManager_Owned_";

    /// <summary>
    /// Same text as the prefix given to purchasedDates.
    /// </summary>
    private const string purchasedDatesPref = "ItemManager_Purchase_Dates_";

    [SerializeField]
    private List<Item> furnitureItems;

    /// <summary>
    /// Without the JSON key, it makes one Item per shop item that has an owned-count key, copying
    /// its owned and placed counts. For example, owned 2 and placed 1 gives Item(id, 2, 1). It then
    /// saves, so later runs take the JSON branch.
    /// </summary>
    public void LoadFurnitureItems()
    {
        furnitureItems = new List<Item>();
        if ( !MKPlayerPrefs.HasKey( prefsKey ) )
        {
            foreach ( var item in shopItems )
            {
                if ( item == null )
                {
                    continue;
                }

                var key = item.ItemId;
                if ( MKPlayerPrefs.HasKey( string.Format( "{0}{1}", ownedItemsCountPref, key ) ) )
                {
                    furnitureItems.Add( new Item( key, itemsOwned[key], itemsPlaced[key] ) );
                }
            }

            SaveFurnitureItems();
        }
        else
        {
            // An empty default is handed to JsonHelper when the key has no string value.
            var json = MKPlayerPrefs.GetString( prefsKey, string.Empty );
            furnitureItems = new List<Item>( JsonHelper.FromJson<Item>( json ) );
        }
    }

    /// <summary>
    /// Adds records for items that older keys show as owned but the list lacks. A bool owned key
    /// gives counts of 1 or 0. A stored purchase date gives owned 1, and placed 1 if the item is
    /// findable and already sits in a renovated room.
    /// </summary>
    private void CheckForItemMismatch()
    {
        foreach ( var item in shopItems )
        {
            if ( item == null )
            {
                continue;
            }

            var key = item.ItemId;
            if ( MKPlayerPrefs.HasKey( string.Format( "{0}{1}", ownedItemsPref, key ) ) )
            {
                var obj = GetFurnitureItem( key );
                if ( obj == null )
                {
                    furnitureItems.Add( new Item( key, ownedItems[key] ? 1 : 0, placedItems[key] ? 1 : 0 ) );
                }
            }

            if ( MKPlayerPrefs.HasKey( string.Format( "{0}{1}", purchasedDatesPref, key ) ) )
            {
                // Looked up again because the first branch may have just added this item; this
                // keeps one record per identifier.
                var obj = GetFurnitureItem( key );
                if ( obj == null )
                {
                    furnitureItems.Add( new Item( key, 1, CheckForPlacedFindableItem( item ) ? 1 : 0 ) );
                }
            }
        }
    }

    /// <summary>
    /// Only findable furniture can return true. It scans the loaded furniture of every renovated
    /// room for the same ItemId.
    /// </summary>
    private bool CheckForPlacedFindableItem( ShopItem shopItem )
    {
        if ( shopItem == null )
        {
            return false;
        }

        var furnObj = shopItem as ShopFurnitureItem;
        if ( furnObj == null )
        {
            return false;
        }

        if ( !furnObj.IsFindable )
        {
            return false;
        }

        foreach ( var room in HouseController.Instance.RoomsRenovated )
        {
            if ( room == null )
            {
                continue;
            }

            foreach ( var item in room.RoomFurniture.LoadedItems )
            {
                if ( item != null && item.Data.ItemId == shopItem.ItemId )
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Counts the placed copies of each item across the renovated rooms and makes the saved counts
    /// match. For example, a record with owned 1 and placed 0 and three copies in rooms becomes
    /// placed 3 and owned 3. A count of 0 leaves the record untouched, and a missing record becomes
    /// owned = placed = count.
    /// </summary>
    private void CompareFurnitureCollectionWithPlacedItems()
    {
        foreach ( var item in shopItems )
        {
            if ( item == null )
            {
                continue;
            }

            var obj = GetFurnitureItem( item.ItemId );
            var count = 0;
            foreach ( var room in HouseController.Instance.RoomsRenovated )
            {
                if ( room == null )
                {
                    continue;
                }

                foreach ( var furn in room.RoomFurniture.LoadedItems )
                {
                    if ( furn != null && furn.Data.ItemId == item.ItemId )
                    {
                        count++;
                    }
                }
            }

            if ( count != 0 )
            {
                if ( obj == null )
                {
                    furnitureItems.Add( new Item( item.ItemId, count, count ) );
                }
                else
                {
                    if ( obj.placedCount != count )
                    {
                        obj.placedCount = count;
                    }

                    // Keeps the rule that owned is never below placed.
                    if ( obj.ownedCount < obj.placedCount )
                    {
                        obj.ownedCount = obj.placedCount;
                    }
                }
            }
        }

        SaveFurnitureItems();
    }

    /// <summary>
    /// Keeps the caller's list object itself, so later changes through either reference affect the
    /// same data. Saving happens at once.
    /// </summary>
    public void UpdateFurnitureItems( List<Item> furnitureItems )
    {
        this.furnitureItems = furnitureItems;
        SaveFurnitureItems();
    }

    /// <summary>
    /// Serializes the whole list each call and flushes preferences with Save(true). Every change
    /// method calls this, so counts survive a crash straight after the change.
    /// </summary>
    public void SaveFurnitureItems()
    {
        var json = JsonHelper.ToJson<Item>( furnitureItems.ToArray() );
        MKPlayerPrefs.SetString( prefsKey, json );
        MKPlayerPrefs.Save( true );
    }

    /// <summary>
    /// A linear search by identifier. Null or empty identifiers return null without searching.
    /// </summary>
    private Item GetFurnitureItem( string identifier )
    {
        if ( string.IsNullOrEmpty( identifier ) )
        {
            return null;
        }

        return furnitureItems.FirstOrDefault( x => x.identifier == identifier );
    }

    /// <summary>
    /// Owned means a record exists with ownedCount above zero. An unknown id counts as not owned.
    /// </summary>
    public bool GetItemOwned( string itemID )
    {
        if ( string.IsNullOrEmpty( itemID ) )
        {
            return false;
        }

        var furnObj = GetFurnitureItem( itemID );
        if ( furnObj == null )
        {
            return false;
        }

        return furnObj.ownedCount > 0;
    }

    public bool GetItemOwned( ShopItem shopItem )
    {
        if ( shopItem == null )
        {
            return false;
        }

        return GetItemOwned( shopItem.ItemId );
    }

    /// <summary>
    /// True when a record exists with at least one placed copy.
    /// </summary>
    public bool GetItemPlaced( ShopItem shopItem )
    {
        if ( shopItem == null )
        {
            return false;
        }

        var furnObj = GetFurnitureItem( shopItem.ItemId );
        if ( furnObj == null )
        {
            return false;
        }

        return furnObj.placedCount > 0;
    }

    /// <summary>
    /// Null returns DateTime.MaxValue. An item that was never stamped returns the dictionary's
    /// default, DateTime.MinValue.
    /// </summary>
    public DateTime GetItemPurchaseDate( ShopItem item )
    {
        if ( item == null )
        {
            return DateTime.MaxValue;
        }

        return purchasedDates[item.ItemId];
    }

    public int GetItemPlacedCount( ShopItem shopItem )
    {
        if ( shopItem == null )
        {
            return 0;
        }

        var furnObj = GetFurnitureItem( shopItem.ItemId );
        if ( furnObj == null )
        {
            return 0;
        }

        return furnObj.placedCount;
    }

    public int GetItemOwnedCount( ShopItem shopItem )
    {
        if ( shopItem == null )
        {
            return 0;
        }

        var furnObj = GetFurnitureItem( shopItem.ItemId );
        if ( furnObj == null )
        {
            return 0;
        }

        return furnObj.ownedCount;
    }

    /// <summary>
    /// Adds increment to the owned count, creating a record with placed 0 if none exists. It then
    /// saves and stamps the purchase date with DateTime.Now. countChange picks which event fires.
    /// For example, owned 2 with increment 1 saves 3, and onItemOwnedCountChange receives 3.
    /// </summary>
    public void SetItemOwned( ShopItem shopItem, int increment = 1, bool countChange = false )
    {
        if ( shopItem == null )
        {
            return;
        }

        var furnObj = GetFurnitureItem( shopItem.ItemId );
        if ( furnObj != null )
        {
            furnObj.ownedCount += increment;
        }
        else
        {
            furnObj = new Item( shopItem.ItemId, increment, 0 );
            furnitureItems.Add( furnObj );
        }

        SaveFurnitureItems();
        SetItemPurchaseDate( shopItem );

        if ( countChange )
        {
            if ( onItemOwnedCountChange != null )
            {
                onItemOwnedCountChange( shopItem, furnObj.ownedCount );
            }
        }
        else
        {
            if ( onItemOwned != null )
            {
                onItemOwned( shopItem );
            }
        }
    }

    /// <summary>
    /// Placing adds one, and unplacing subtracts one but not below zero. Owned is then raised to at
    /// least placed. If no record exists, placing creates owned 1 and placed 1, while unplacing
    /// changes nothing but still saves.
    /// </summary>
    public void SetItemPlaced( ShopItem shopItem, bool placed )
    {
        if ( shopItem == null )
        {
            return;
        }

        var furnObj = GetFurnitureItem( shopItem.ItemId );
        if ( furnObj != null )
        {
            if ( placed )
            {
                furnObj.placedCount++;
            }
            else
            {
                furnObj.placedCount = Mathf.Max( 0, furnObj.placedCount - 1 );
            }

            if ( furnObj.ownedCount < furnObj.placedCount )
            {
                furnObj.ownedCount = furnObj.placedCount;
            }
        }
        else if ( placed )
        {
            furnitureItems.Add( new Item( shopItem.ItemId, 1, 1 ) );
        }

        SaveFurnitureItems();
        // Placing stamps the purchase date now; unplacing resets it to DateTime.MinValue.
        SetItemPurchaseDate( shopItem, !placed );
    }

    /// <summary>
    /// clear writes DateTime.MinValue, the same value the dictionary reports for items with no
    /// date.
    /// </summary>
    public void SetItemPurchaseDate( ShopItem shopItem, bool clear = false )
    {
        if ( shopItem == null )
        {
            return;
        }

        purchasedDates[shopItem.ItemId].Value = clear ? DateTime.MinValue : DateTime.Now;
    }

    public void SetItemPurchaseDate( ShopItem shopItem, DateTime purchaseDate )
    {
        if ( shopItem == null )
        {
            return;
        }

        purchasedDates[shopItem.ItemId].Value = purchaseDate;
    }

    /// <summary>
    /// Lowers the owned count by count, removing placed copies from rooms first when too few
    /// unplaced copies exist.
    /// </summary>
    public void RemoveItemOwned( ShopItem shopItem, int count )
    {
        if ( shopItem == null )
        {
            return;
        }

        var furnObj = GetFurnitureItem( shopItem.ItemId );
        if ( furnObj == null )
        {
            return;
        }

        var originalOwned = furnObj.ownedCount;
        var originalPlaced = GetItemPlacedCount( shopItem );

        // This is the number of placed copies that exceed what will remain owned. For example,
        // owned 3, placed 2 and count 2 gives max(0, 2 - (3 - 2)) = 1 copy to take out of rooms.
        var removePlaced = Mathf.Max( 0, originalPlaced - (originalOwned - count) );

        if ( removePlaced > 0 )
        {
            var rooms = HouseController.Instance.AllRooms();
            for ( int i = 0; i < rooms.Count; i++ )
            {
                var r = rooms[i];
                if ( r == null )
                {
                    continue;
                }

                var obj = r.GetFurnitureWithId( shopItem.ItemId );
                if ( obj != null )
                {
                    // Each hit is taken out of the room's furniture and its GameObject is
                    // destroyed.
                    r.RoomFurniture.RemoveItemFromRoom( obj, false );
                    Destroy( obj.gameObject );
                    removePlaced--;
                    if ( removePlaced <= 0 )
                    {
                        break;
                    }
                    // Check the same room again
                    i--;
                }
            }
        }

        // Clamped at zero, so asking to remove more than is owned leaves 0. The event then reports
        // the resulting count.
        furnObj.ownedCount = Mathf.Max( 0, furnObj.ownedCount - count );
        SaveFurnitureItems();

        if ( furnObj.ownedCount <= 0 )
        {
            // With nothing owned, the date goes back to the value that counts as never bought.
            purchasedDates[shopItem.ItemId].Value = DateTime.MinValue; // Default
        }

        if ( onItemOwnedCountChange != null )
        {
            onItemOwnedCountChange( shopItem, furnObj.ownedCount );
        }
    }

    /// <summary>
    /// Find location between locations for item.
    /// </summary>
    /// <param name="item">Item to look for.</param>
    /// <returns>Location object where this item is located.</returns>
    public LocationItem FindLocationForItem( ShopItem item )
    {
        if ( item == null )
        {
            return null;
        }

        // The search order follows LocationsWithoutMysteryIslandAreas, and the first location
        // listing the item wins.
        foreach ( var location in LocationManager.Instance.LocationsWithoutMysteryIslandAreas )
        {
            if ( location == null )
            {
                continue;
            }

            foreach ( var reward in location.LocationFurniture )
            {
                if ( reward != null && item.ItemId == reward.ShopItem.ItemId )
                {
                    return location;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Findable furniture is always left out. With buyQuest, items stamped within the last 60 hours
    /// and items owned at or above their Quantity are also dropped. The level gate applies in every
    /// case.
    /// </summary>
    public List<ShopItem> AllPurchasableItems( bool buyQuest = true, bool ignoreSpecialEventItems = false )
    {
        var list = new List<ShopItem>();
        foreach ( var item in shopItems )
        {
            if ( item is ShopFurnitureItem && (item as ShopFurnitureItem).IsFindable )
            {
                continue;
            }

            if ( ignoreSpecialEventItems && item.IsSpecialEventItem )
            {
                continue;
            }

            if ( buyQuest )
            {
                var purchaseDate = GetItemPurchaseDate( item );
                // Never-bought items have DateTime.MinValue, so the span is huge and they pass.
                // For example, an item stamped 30 hours ago is skipped.
                if ( (DateTime.Now - purchaseDate).TotalHours < 60d )
                {
                    continue;
                }

                if ( GetItemOwnedCount( item ) >= item.Quantity )
                {
                    continue;
                }
            }

            if ( item.MinimumLevel <= PlayerLevel.Instance.Level )
            {
                list.Add( item );
            }
        }

        return list;
    }

    /// <summary>
    /// Any non-furniture item passes the findable and story tests.
    /// </summary>
    public List<ShopItem> AllFindableItems( bool locationCheck = true, bool ignoreFoundItems = true, bool ignoreStoryItems = true, bool ownedOnly = false, bool ignoreSpecialEventItems = false )
    {
        var list = new List<ShopItem>();
        foreach ( var item in shopItems )
        {
            if ( item == null )
            {
                continue;
            }

            // Furniture must be findable to pass. Story-quest findables are dropped when
            // ignoreStoryItems is set.
            if ( item is ShopFurnitureItem && !(item as ShopFurnitureItem).IsFindable )
            {
                continue;
            }

            if ( ignoreStoryItems && item is ShopFurnitureItem && (item as ShopFurnitureItem).StoryQuestFindable )
            {
                continue;
            }

            if ( ignoreFoundItems && GetItemOwned( item ) )
            {
                continue;
            }

            if ( ignoreSpecialEventItems && item.IsSpecialEventItem )
            {
                continue;
            }

            // ownedOnly keeps only items with an unplaced copy. Such an item has ownedCount above
            // zero, so it is already dropped by ignoreFoundItems; ownedOnly can only return items
            // when ignoreFoundItems is false.
            if ( ownedOnly && GetItemPlacedCount( item ) >= GetItemOwnedCount( item ) )
            {
                continue;
            }

            if ( locationCheck )
            {
                // Items with no Location are logged as errors and left out, rather than passing
                // the check.
                if ( item.Location == null )
                {
                    Debug.LogError( string.Format( "Item has no location setting: {0}", item.name ) );
                    continue;
                }

                // The item's location Id must be among LocationInventory's items.
                if ( !LocationInventory.Instance.GetItems().Contains( item.Location.Id ) )
                {
                    continue;
                }
            }

            list.Add( item );
        }

        return list;
    }

    /// <summary>
    /// Returns the items of one category in shopItems order; null entries are skipped.
    /// </summary>
    public List<ShopItem> AllItemsForCategory( ItemCategories category )
    {
        var list = new List<ShopItem>();
        foreach ( var item in shopItems )
        {
            if ( item == null )
            {
                continue;
            }

            if ( item.ItemCategory == category )
            {
                list.Add( item );
            }
        }

        return list;
    }

    /// <summary>
    /// As AllItemsForCategory, but also drops items whose ItemLocked is set.
    /// </summary>
    public List<ShopItem> AllUnlockedItemsForCategory( ItemCategories category )
    {
        var list = new List<ShopItem>();
        foreach ( var item in shopItems )
        {
            if ( item != null && item.ItemCategory == category && !item.ItemLocked )
            {
                list.Add( item );
            }
        }

        return list;
    }

    public List<ShopItem> AllItemsForSubCategory( ClothingSubCategories subCategory )
    {
        var list = new List<ShopItem>();
        // The foreach casts each element explicitly, so every Clothes item must be a
        // ShopClothesItem or an InvalidCastException is thrown.
        foreach ( ShopClothesItem item in AllItemsForCategory( ItemCategories.Clothes ) )
        {
            if ( item != null && item.SubCategory == subCategory )
            {
                list.Add( item );
            }
        }

        return list;
    }

    public List<ShopItem> AllItemsForSubCategory( FurnitureSubCategories subCategory, bool ownedOnly = false, bool showFindable = false )
    {
        var list = new List<ShopItem>();
        // Every Furniture item must be a ShopFurnitureItem for this cast to succeed. Findable
        // items are hidden unless showFindable is set. ownedOnly keeps items with an unplaced
        // copy, as in IsFreeItem.
        foreach ( ShopFurnitureItem item in AllItemsForCategory( ItemCategories.Furniture ) )
        {
            if ( item == null )
            {
                continue;
            }

            if ( !showFindable && item.IsFindable )
            {
                continue;
            }

            if ( item.SubCategory == subCategory )
            {
                if ( ownedOnly )
                {
                    if ( GetItemPlacedCount( item ) < GetItemOwnedCount( item ) )
                    {
                        list.Add( item );
                    }
                }
                else
                {
                    list.Add( item );
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Matches MinimumLevel exactly, not at-or-below. Server time is fetched once, so every item is
    /// checked against the same moment.
    /// </summary>
    public List<ShopItem> AllItemsForMinimumLevel( int level, bool available = false )
    {
        var list = new List<ShopItem>();
        var items = shopItems.Where( x => x != null && x.MinimumLevel == level );
        var serverTime = Utils.Date.GetServerTime();

        foreach ( var item in items )
        {
            if ( available && !item.AvailableInStoreAt( serverTime ) )
            {
                continue;
            }

            if ( item != null )
            {
                list.Add( item );
            }
        }

        return list;
    }

    /// <summary>
    /// Sums owned counts over shopItems only, so records whose identifier matches no shop item are
    /// not counted.
    /// </summary>
    public int TotalItemsOwned()
    {
        var count = 0;
        foreach ( var item in shopItems )
        {
            if ( item != null )
            {
                count += GetItemOwnedCount( item );
            }
        }

        return count;
    }

    /// <summary>
    /// Opens the candy store with the item selected. During a Halloween event Jude shows the coffin
    /// text, and during a Christmas event SantaPaws shows the sleigh text. kitty is only checked
    /// for null.
    /// </summary>
    public void IntroduceShopItem( KittyItem kitty, ShopItem shopItem )
    {
        if ( kitty == null || shopItem == null )
        {
            return;
        }

        var currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;

        // Open catalog to the new item
        var candyStorePanel = PanelManager.Instance.GetPanel<CandyStorePanel>();
        candyStorePanel.ShowWithSelectedItem( shopItem );

        if ( currentSpecialEvent != null && currentSpecialEvent.EventCategory == SpecialEventManager.EventCategory.Halloween )
        {
            var dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
            var character = DialoguePanel.DialogueCharacters.Jude;
            var dialogueComponent = new DialogueComponent
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = Translation.Get( "IAP/PurchasedCoffinBed/Description" )
            };
            dialoguePanel.ShowDialogue( character, dialogueComponent, delegate () { } );
        }

        if ( currentSpecialEvent != null && currentSpecialEvent.EventCategory == SpecialEventManager.EventCategory.Christmas )
        {
            var dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
            var character = DialoguePanel.DialogueCharacters.SantaPaws;
            var dialogueComponent = new DialogueComponent
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = Translation.Get( "IAP/PurchasedSantaSleigh/Description" )
            };
            dialoguePanel.ShowDialogue( character, dialogueComponent, delegate () { } );
        }
    }

    /// <summary>
    /// With showUnlockPanel, a new copy of the UnlockSpecialPanel is created under ScalarParent and
    /// set up for CoffinBed. Otherwise, a non-null itemName opens the furniture placement panel.
    /// The analytics event is sent either way.
    /// </summary>
    public void AddCoffin( string iapStoreName, string itemName, bool showUnlockPanel = false )
    {
        // Show the unlock panel or place the furniture object
        if ( showUnlockPanel )
        {
            var panel = Instantiate( PanelManager.Instance.GetPanel<UnlockSpecialPanel>(), PanelManager.Instance.ScalarParent );
            if ( panel != null )
            {
                panel.ConfigureShopItem( CoffinBed, StoryMomentManager.Instance.AllTutorialGroupsCompleted(), false, false, true, false );
                panel.Show();
            }
        }
        else if ( itemName != null )
        {
            var furnPanel = PanelManager.Instance.GetPanel<ExplorationFurniturePanel>();
            furnPanel.Show( CoffinBed as ShopFurnitureItem, () => { MKLog.Log( "Furniture Placement Complete." ); } );
        }

        Dictionary<string, object> routerParameters = new Dictionary<string, object>
        {
            { "type", "Furniture" },
            { "Furniture_name", "Coffin" },
            { "iapStoreName", iapStoreName }, //Name of the IAP (eg "SlothSeasonPack")
			{ "itemName", itemName } // This is the name of the item in the store
		};

        MKAnalytics.ReportKittyEvent( "special_offer_coffin_acquired", routerParameters );
    }

    /// <summary>
    /// Sends the same coffin analytics event as AddCoffin and, unless told not to, shows Jude's
    /// dialogue. It changes no ownership counts itself.
    /// </summary>
    public void AddCoffinToInventory( string iapStoreName, string itemName, bool ignoreDialogues = false )
    {
        Dictionary<string, object> routerParameters = new Dictionary<string, object>
        {
            { "type", "Furniture" },
            { "Furniture_name", "Coffin" },
            { "iapStoreName", iapStoreName }, //Name of the IAP (eg "SlothSeasonPack")
			{ "itemName", itemName } // This is the name of the item in the store
		};

        MKAnalytics.ReportKittyEvent( "special_offer_coffin_acquired", routerParameters );

        if ( !ignoreDialogues )
        {
            var dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
            dialoguePanel.ShowDialogue( DialoguePanel.DialogueCharacters.Jude, new DialogueComponent
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = SpecialItemAddedToCollectionText,
                term = SpecialItemAddedToCollectionTerm,
                keywords = new Translation.KeyWordReplacement[]
                {
                            new Translation.KeyWordReplacement
                            {
                                // Fills the {name} placeholder in the translated text with the
                                // fixed word Coffin; {catButtonSprite} becomes a rich-text sprite
                                // tag.
                                key = "{name}",
                                value = "Coffin"
                            },
                            new Translation.KeyWordReplacement
                            {
                                key = "{catButtonSprite}",
                                value = "\n<size=100><sprite name=\"CatButton\"></size>"
                            }
                }
            } );
        }
    }

    /// <summary>
    /// Add the Christmas furniture item (for special events)
    /// </summary>
    /// <param name="source"></param>
    /// <param name="itemName"></param>
    /// <param name="ignoreDialogues"></param>
    public void AddChristmasFurniture( string source, string itemName, bool ignoreDialogues = false )
    {
        // Unlike AddCoffin, the unlock panel shows when ignoreDialogues is false. When it is true
        // and itemName is non-null, the placement panel opens instead. The sleigh analytics event
        // is always sent.
        if ( !ignoreDialogues )
        {
            var panel = Instantiate( PanelManager.Instance.GetPanel<UnlockSpecialPanel>(), PanelManager.Instance.ScalarParent );
            if ( panel != null )
            {
                panel.ConfigureShopItem( SantaSleigh, StoryMomentManager.Instance.AllTutorialGroupsCompleted(), false, false, true, false );
                panel.Show();
            }
        }
        else if ( itemName != null )
        {
            var furnPanel = PanelManager.Instance.GetPanel<ExplorationFurniturePanel>();
            furnPanel.Show( SantaSleigh as ShopFurnitureItem, () => { MKLog.Log( "Furniture Placement Complete." ); } );
        }

        Dictionary<string, object> routerParameters = new Dictionary<string, object>
        {
            { "type", "Furniture" },
            { "Furniture_name", "Sleigh" },
            { "iapStoreName", source }, //Name of the IAP (eg "SlothSeasonPack")
			{ "itemName", itemName } // This is the name of the item in the store
		};

        MKAnalytics.ReportKittyEvent( "special_offer_sleigh_acquired", routerParameters );
    }
    #endregion
}
