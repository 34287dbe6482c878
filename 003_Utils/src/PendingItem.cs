using UnityEngine;

/// <summary>
/// A reward granted but not yet applied, saved by PendingManager. Each Get...Reward rebuilds the
/// reward under the same pending identifier, so applying it removes this item from the list.
/// Each returns null when the identifier no longer matches an item.
/// </summary>
[System.Serializable]
public class PendingItem
{
    public string pendingIdentifier;
    public string identifier;
    public PendingManager.PendingType rewardSource;
    public PlayerReward.Reward rewardType;
    public int amount;

    public PendingItem(string pendingIdentifier, string identifier, PendingManager.PendingType rewardSource, PlayerReward.Reward rewardType, int amount)
    {
        this.pendingIdentifier = pendingIdentifier;
        this.identifier = identifier;
        this.rewardSource = rewardSource;
        this.rewardType = rewardType;
        this.amount = amount;
    }

    public CoinReward GetCoinReward()
    {
        return Rebuild(new CoinReward(GetPlayerReward()));
    }

    public GemReward GetGemReward()
    {
        return Rebuild(new GemReward(GetPlayerReward()));
    }

    public XPReward GetXPReward()
    {
        return Rebuild(new XPReward(GetPlayerReward()));
    }

    public HardwareReward GetHardwareReward()
    {
        MaterialItem hardware = HardwareManager.Instance.GetHardwareItem(identifier);
        return hardware == null ? null : Rebuild(new HardwareReward(GetPlayerReward(), hardware));
    }

    /// <summary>
    /// A special cat is found by its id; any other id was a common cat, and a new one is made when
    /// the reward is applied.
    /// </summary>
    public CatReward GetCatReward()
    {
        Transform parent = Singleton<PanelManager>.Instance.ScalarParent;
        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(identifier);
        if (kittyItem != null)
        {
            return Rebuild(new CatReward(GetPlayerReward(), kittyItem, parent));
        }

        CatReward catReward = new CatReward(GetPlayerReward(), parent);
        catReward.IsCommon = true;
        return Rebuild(catReward);
    }

    public FurnitureReward GetFurnitureReward()
    {
        ShopItem shopItem = ItemManager.GetShopItem(identifier);
        if (shopItem == null)
        {
            return null;
        }

        FurnitureReward furnitureReward = new FurnitureReward(GetPlayerReward(), shopItem, true);
        furnitureReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        return Rebuild(furnitureReward);
    }

    public HatReward GetHatReward()
    {
        ShopHatItem hatItem = HatManager.Instance.GetHatWithId(identifier);
        if (hatItem == null)
        {
            return null;
        }

        HatReward hatReward = new HatReward(GetPlayerReward(), hatItem, true);
        hatReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        return Rebuild(hatReward);
    }

    public TreatReward GetTreatReward()
    {
        Treat treat = PlayerTreats.Instance.GetTreat(identifier);
        return treat == null ? null : Rebuild(new TreatReward(GetPlayerReward(), treat));
    }

    private PlayerReward GetPlayerReward()
    {
        return new PlayerReward(rewardType, amount, rewardSource.ToString());
    }

    private T Rebuild<T>(T reward) where T : BaseReward
    {
        reward.UniqueIdentifier = pendingIdentifier;
        reward.SetPendingRewardInfo(identifier, amount);
        return reward;
    }
}
