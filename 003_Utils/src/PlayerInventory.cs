/*
 * Sets up the player's keepsake, toy, location and scrapbook inventories. It copies their saved
 * string lists into serialized lists and adds the default keepsakes and locations on Start.
 * LoadItems fills the copies from prefs. UpdateItems copies the inventories' current items again
 * after they change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventory : MonoBehaviour
{
    #region Vars
    public static PlayerInventory Instance { get; private set; }
    [SerializeField]
    private List<string> keepsakes;
    [SerializeField]
    private List<string> scraps;
    [SerializeField]
    private List<string> toys;
    [SerializeField]
    private List<string> locations;
    private const string showMapCharacterDatePrefs = "PlayerInventory_ShowMapCharacterDate";
    #endregion

    #region Properties
    public List<string> Keepsakes { get { return keepsakes; } }
    public List<string> Scraps { get { return scraps; } }
    public List<string> Toys { get { return toys; } }
    public List<string> Locations { get { return locations; } }
    public ObservablePrefDateTime ShowMapCharacterDate { get; set; }
    #endregion

    #region Monobehaviour Functions
    void Awake()
    {
        // A second copy returns early and is not destroyed. Its lists are never loaded.
        if (Instance != null)
        {
            return; // this is a scene object and we only need one
        }

        Instance = this;
        // DateTime.MaxValue is passed as the starting value.
        ShowMapCharacterDate = new ObservablePrefDateTime(showMapCharacterDatePrefs, DateTime.MaxValue);

        // LoadItems below goes through each inventory's Instance, so all four are created first.
        new KeepsakeInventory();
        new ToyInventory();
        new LocationInventory();
        new ScrapbookInventory();

        LoadItems();
    }

    void Start()
    {
        AddDefaults();
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Keys are prefix plus category. With the default prefix the keepsake key is
    /// "PlayerInventory_Keepsakes".
    /// </summary>
    public void LoadItems(string prefsPrefix = "PlayerInventory_")
    {
        keepsakes = KeepsakeInventory.Instance.LoadItems(prefsPrefix + "Keepsakes");
        toys = ToyInventory.Instance.LoadItems(prefsPrefix + "Toys");
        locations = LocationInventory.Instance.LoadItems(prefsPrefix + "Locations");
        scraps = ScrapbookInventory.Instance.LoadItems(prefsPrefix + "Scraps");
    }

    public void UpdateItems()
    {
        keepsakes = KeepsakeInventory.Instance.GetItems();
        toys = ToyInventory.Instance.GetItems();
        locations = LocationInventory.Instance.GetItems();
        scraps = ScrapbookInventory.Instance.GetItems();
    }

    private void AddKeepsake(string key)
    {
        // Null or empty keys are ignored, and a key already held is not added twice.
        if (string.IsNullOrEmpty(key)) return;
        if (!KeepsakeInventory.Instance.ContainsItem(key))
        {
            KeepsakeInventory.Instance.AddItem(key);
        }
    }

    private void AddLocation(string key)
    {
        if (string.IsNullOrEmpty(key)) return;
        if (!LocationInventory.Instance.ContainsItem(key))
        {
            LocationInventory.Instance.AddItem(key);
        }
    }

    private void AddScrapbook(string key)
    {
        if (string.IsNullOrEmpty(key)) return;
        if (!ScrapbookInventory.Instance.ContainsItem(key))
        {
            ScrapbookInventory.Instance.AddItem(key);
        }
    }

    /// <summary>
    /// Runs in Start, after Awake has loaded saved items, so the ContainsItem checks see saved data
    /// and defaults are not added twice.
    /// </summary>
    private void AddDefaults()
    {
        AddKeepsake("KU001");
        AddKeepsake("KU002");
        AddKeepsake("KU003");

        AddLocation("Waverly Park");
        AddLocation("Mlem Oasis");
        AddLocation("Paw Paw Temple");
        AddLocation("High Perch");
    }
    #endregion
}
