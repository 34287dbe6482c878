/*
 * Holds the player's coin and gem balances as a singleton, each an Observable<int> built as an
 * ObservablePrefInt under its own pref key with a default of 0. Add methods raise a balance and
 * report the gain to PlayerSession with the source suffixed by _coins or _gems; spend methods
 * refuse amounts above the balance, otherwise report a currency_spent analytics event, play a
 * purchase sound and then deduct. AddCurrency and CanAffordItem route a ShopItemCost to the
 * matching balance by its cost type. Awake must run before other code reads Instance, Coins or
 * Gems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using TorvaRa;

public class PlayerCurrency : MonoBehaviour
{
    //Properties
    private const string coinsPref = @"PlayerCurrency_Coins";
    private const string gemsPref = @"PlayerCurrency_Gems";

    private Observable<int> coins;
    public Observable<int> Coins { get { return coins; } }

    private Observable<int> gems;
    public Observable<int> Gems { get { return gems; } }

    public enum SpendTypes
    {
        Renovation,
        ShedUpgrade,
        Lures,
        PlaceCat,
        Treats,
        Furniture, 
        Hats
    }

    public static PlayerCurrency Instance { get; private set; }

    public enum CurrencyTypes
    {
        Premium,
        Soft
    }

    //Messages
    private void Awake()
    {
        // A later instance returns before assigning anything, so Instance keeps pointing at the
        // first component.
        if (Instance != null) { return; }
        Instance = this;

        coins = new ObservablePrefInt(coinsPref, 0);
        gems = new ObservablePrefInt(gemsPref, 0);

        // Dereferences DebugMenu.Instance, so that singleton must already exist when this Awake
        // runs.
        DebugMenu.Instance.SetFunction("PlayerCurrency_AddOneMillionCoins", "Add 1 milion coins", () =>
        {
            AddCoins(1000000, CurrencyTypes.Soft, "Debug", string.Empty);
        });

        DebugMenu.Instance.SetFunction("PlayerCurrency_AddOneThousandGems", "Add 1 thousand gems", () =>
        {
            AddGems(1000, CurrencyTypes.Soft, "Debug", string.Empty);
        });
    }

    //Functions
    public void AddCurrency(ShopItemCost itemCost)
    {
        // Cost types other than Coin and Gem fall through the switch and add nothing.
        switch (itemCost.CostType)
        {
            case ShopItemCost.CostTypes.Coin:
                Coins.Value += itemCost.CostAmount;
                break;
            case ShopItemCost.CostTypes.Gem:
                Gems.Value += itemCost.CostAmount;
                break;
        }
    }

    /// <summary>
    /// Cost types other than Coin and Gem always count as affordable.
    /// </summary>
    public bool CanAffordItem(ShopItemCost itemCost)
    {
        switch (itemCost.CostType)
        {
            case ShopItemCost.CostTypes.Coin: //Coin cost
                if (itemCost.CostAmount > (int)Coins) { return false; }
                break;
            case ShopItemCost.CostTypes.Gem:
                if (itemCost.CostAmount > (int)Gems) { return false; }
                break;
        }
        return true;
    }

    public void AddCoins(int coinsToAdd, CurrencyTypes currencyType, string source, string purchaseId = "")
    {
        Coins.Value += coinsToAdd;

        // For example, source "Shop" with 50 coins reports "Shop_coins" with 50 to PlayerSession.
        PlayerSession.Instance.CurrencyGained(source + @"_coins", coinsToAdd);
    }

    public bool SpendCoins(int coinsToSpend, SpendTypes spendType, string itemName = "", string itemCategory = "")
    {
        // An amount above the balance returns false before any analytics, sound or change; an
        // amount equal to the balance is allowed and leaves 0.
        if (coinsToSpend > Coins.Value) { return false; }

        Dictionary<string, object> eventParameters = new Dictionary<string, object>
        {
            { "currency_name", "coins" },
            { "amount_spent", coinsToSpend },
            { "item_purchase_type", spendType.ToString() },
            { "item_purchased_name", itemName },
            { "item_purchased_category", itemCategory }
        };

        MKAnalytics.ReportKittyEvent("currency_spent", eventParameters);

        MKAudioManager.Play("buy with coin", "Sounds");

        Coins.Value -= coinsToSpend;

        return true;
    }

    public bool CanSpendCoins(int coinsToSpend)
    {
        // Uses the same comparison as the guard in SpendCoins, so it predicts whether SpendCoins
        // would succeed.
        return coinsToSpend <= Coins.Value;
    }

    public void AddGems(int gemsToAdd, CurrencyTypes currencyType, string source, string purchaseId = "")
    {
        Gems.Value += gemsToAdd;

        PlayerSession.Instance.CurrencyGained(source + @"_gems", gemsToAdd);
    }

    public bool SpendGems(int gemsToSpend, string itemName = "", string itemCategory = "")
    {
        if (gemsToSpend > Gems.Value) { return false; }

        // Unlike the coins event, this one carries no item_purchase_type entry.
        Dictionary<string, object> eventParameters = new Dictionary<string, object>
        {
            { "currency_name", "gems" },
            { "amount_spent", gemsToSpend },
            { "item_purchased_name", itemName },
            { "item_purchased_category", itemCategory }
        };

        MKAnalytics.ReportKittyEvent("currency_spent", eventParameters);

        MKAudioManager.Play("buy with gem", "Sounds");

        Gems.Value -= gemsToSpend;

        return true;
    }

    public bool CanSpendGems(int gemsToSpend)
    {
        return gemsToSpend <= Gems.Value;
    }
}
