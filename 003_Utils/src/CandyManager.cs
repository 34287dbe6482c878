/*
 * Keeps the player's candy balance and a count of items bought, each stored under its own prefs
 * key, along with a table of candy lures indexed by count. Awake replaces the serialized balance
 * with an ObservablePrefInt on the candy key and then reloads the bought count. Every write to
 * ItemsBoughtCount saves prefs at once.
 */
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;

public class CandyManager : Singleton<CandyManager>
{
    [SerializeField]
    [Header("Candy lures")]
    private List<LuresManager.Lure> candyLures;

    [SerializeField]
    [Header("Candy amount")]
    private Observable<int> candyAmount;

    public Observable<int> CandyAmount
    {
        get { return candyAmount; }
        set { candyAmount = value; }
    }

    private const string prefsKey = "CandyManager_CandyAmount";

    [SerializeField]
    private int itemsBoughtCount;
    public int ItemsBoughtCount
    {
        get { return itemsBoughtCount; }
        set
        {
            itemsBoughtCount = value;
            SaveItemsBoughtCount();
        }
    }

    private const string itemsBoughtCountPrefsKey = "CandyManager_ItemsBoughtCount";

    protected override void Awake()
    {
        base.Awake();
        // Whatever balance the Inspector set is discarded here, so the game sees the value stored
        // under prefsKey, or 0.
        candyAmount = new ObservablePrefInt(prefsKey, 0);
        LoadItemsBoughtCount();
    }

    public LuresManager.Lure GetChancesForCandyLure(int lureCount)
    {
        // Indexes the list directly, so lureCount must be between 0 and Count-1; any other value
        // throws ArgumentOutOfRangeException.
        return candyLures[lureCount];
    }

    public bool CanSpendCandy(int amount)
    {
        // Example: with a balance of 5, an amount of 5 gives 0 and true, and an amount of 6 gives
        // -1 and false.
        return ((int)CandyAmount - amount) >= 0;
    }

    public int ConvertCandyToCoins(int candyAmount)
    {
        // Uses the parameter, which hides the balance field of the same name: 3 candy at a rate of
        // 10 gives 30. PlayerDataManager.Instance must already be set.
        return candyAmount * PlayerDataManager.Instance.Candy.CoinConversionRate;
    }

    public void LoadItemsBoughtCount()
    {
        // Both branches go through the setter, which saves, so loading also writes the value back
        // to prefs.
        if (!MKPlayerPrefs.HasKey(itemsBoughtCountPrefsKey))
        {
            ItemsBoughtCount = 0;
        }
        else
        {
            ItemsBoughtCount = MKPlayerPrefs.GetInt(itemsBoughtCountPrefsKey, 0);
        }
    }

    public void SaveItemsBoughtCount()
    {
        MKPlayerPrefs.SetInt(itemsBoughtCountPrefsKey, ItemsBoughtCount);
        MKPlayerPrefs.Save(true);
    }

    public void ResetCandyAmount()
    {
        // Handles a call made before Awake has built the balance.
        if (candyAmount == null)
        {
            candyAmount = new ObservablePrefInt(prefsKey, 0);
        }
        candyAmount.Value = 0;
    }

    public void ResetItemsBoughtCount()
    {
        ItemsBoughtCount = 0;
        this.SaveItemsBoughtCount();
    }
}
