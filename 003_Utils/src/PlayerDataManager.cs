/*
 * Gathers the game's tuning sections, such as currency, timers, costs and rewards, as public
 * fields on one MonoBehaviour and exposes that MonoBehaviour through a static Instance. The
 * RequireComponent list makes Unity add most section types next to it, while Lures, Map and
 * StoryData have no such entry. Other code, such as CandyManager's coin conversion, reads a
 * section through Instance, so those reads need this Awake to have run first.
 */
using UnityEngine;

/// <summary>
/// Unity adds each listed type to the GameObject when this component is attached in the editor, and
/// blocks their removal while it stays.
/// </summary>
[RequireComponent(typeof(PlayerDataLeaderboardRanges))]
[RequireComponent(typeof(PlayerDataFacebook))]
[RequireComponent(typeof(KittyAdventuresRewardRateMinMax))]
[RequireComponent(typeof(MkServerDetails))]
[RequireComponent(typeof(PlayerDataQuests))]
[RequireComponent(typeof(PlayerDataKittyAdventures))]
[RequireComponent(typeof(PlayerDataCurrency))]
[RequireComponent(typeof(PlayerDataKittySpawner))]
[RequireComponent(typeof(PlayerDataPassiveRewards))]
[RequireComponent(typeof(PlayerDataFurniture))]
[RequireComponent(typeof(PlayerDataHouse))]
[RequireComponent(typeof(PlayerDataKitties))]
[RequireComponent(typeof(PlayerDataExploration))]
[RequireComponent(typeof(PlayerDataYardRewards))]
[RequireComponent(typeof(PlayerDataShop))]
[RequireComponent(typeof(PlayerDataHardware))]
[RequireComponent(typeof(PlayerDataTreats))]
[RequireComponent(typeof(PlayerDataLuckySpin))]
[RequireComponent(typeof(PlayerDataDailyRewards))]
[RequireComponent(typeof(PlayerDataChooseCats))]
[RequireComponent(typeof(PlayerDataIAP))]
[RequireComponent(typeof(PlayerDataNameManager))]
[RequireComponent(typeof(PlayerDataAdditionalCats))]
[RequireComponent(typeof(PlayerDataAds))]
[RequireComponent(typeof(PlayerKittyChests))]
[RequireComponent(typeof(PlayerDataMysteryIsland))]
[RequireComponent(typeof(PlayerDataFTU))]
[RequireComponent(typeof(PlayerDataInventory))]
[RequireComponent(typeof(PlayerDataCandy))]
[RequireComponent(typeof(PlayerDataRibbon))]

public class PlayerDataManager : MonoBehaviour
{
    /// <summary>
    /// Each field holds one section's settings, and the headers only group them in the Inspector.
    /// </summary>
    [Header("Currency (coins and gems)")]
    public PlayerDataCurrency Currency;

    [Header("Kitty spawner (timers)")]
    public PlayerDataKittySpawner KittySpawner;

    [Header("Passive rewards (min and max)")]
    public PlayerDataPassiveRewards PassiveRewards;

    [Header("Furniture items (interactions)")]
    public PlayerDataFurniture Furniture;

    [Header("House (costs)")]
    public PlayerDataHouse House;

    [Header("Kitty details")]
    public PlayerDataKitties Kitties;

    [Header("Exploration (amounts and costs)")]
    public PlayerDataExploration Exploration;

    [Header("Lures (cost and limits)")]
    public PlayerDataLures Lures;

    [Header("Map (zoom scale)")]
    public PlayerDataMap Map;

    [Header("Yard rewards")]
    public PlayerDataYardRewards YardRewards;

    [Header("Shop (timers)")]
    public PlayerDataShop Shop;

    [Header("Hardware (costs)")]
    public PlayerDataHardware Hardware;

    [Header("Quests (timers)")]
    public PlayerDataQuests Quests;

    [Header("Treats (costs and amounts)")]
    public PlayerDataTreats Treats;

    [Header("Lucky spin (costs)")]
    public PlayerDataLuckySpin LuckySpin;

    [Header("Daily rewards (types and amounts)")]
    public PlayerDataDailyRewards DailyRewards;

    [Header("Choose cats")]
    public PlayerDataChooseCats ChooseCats;

    [Header("Story Stuff")]
    public PlayerDatStories StoryData;

    [Header("IAP")]
    public PlayerDataIAP IAP;


    [Header("Name manager")]
    public PlayerDataNameManager NameManager;

    [Header("Additional cats for rooms")]
    public PlayerDataAdditionalCats AdditionalCats;

    [Header("Ads")]
    public PlayerDataAds Ads;

    [Header("Kitty chests")]
    public PlayerKittyChests KittyChests;

    [Header("Mystery island")]
    public PlayerDataMysteryIsland MysteryIsland;

    [Header("FTU story moments")]
    public PlayerDataFTU FTU;

    [Header("Inventory")]
    public PlayerDataInventory Inventory;

    [Header("Candy details")]
    public PlayerDataCandy Candy;

    [Header("Ribbon details")]
    public PlayerDataRibbon Ribbon;

    [Header("KittyAdventures")]
    public PlayerDataKittyAdventures kittyAdventures;
    /// <summary>
    /// These two fields have no Header of their own, so the Inspector lists them under the
    /// KittyAdventures heading.
    /// </summary>
    public PlayerDataLeaderboardRanges LeaderboardRanges;
    public KittyAdventuresRewardRateMinMax RewardRateMinMax;

    [Header("Facebook")]
    public PlayerDataFacebook Facebook;

    [Header("Server Details")]
    public MkServerDetails ServerDetails;

    /// <summary>
    /// Stays null until the first Awake runs, so code that reads it earlier gets null.
    /// </summary>
    public static PlayerDataManager Instance { get; private set; }
    void Awake()
    {
        // The first instance to wake keeps the slot. A later one returns here, stays in the scene
        // and never becomes Instance.
        if (Instance != null)
            return;

        Instance = this;
    }
}
