using UnityEngine;

/// <summary>
/// Defines a reward in the KiyyAdventures shop. An item the player can buy in the shop.
/// This contains two pieces of information. The cost of the show as a ShopItemCost.
/// And the item this represents which can be a Character, item, etc. We use the ScriptableObject
/// type just for conveninence.
/// 
/// New rewards can be added to the inspector as needed or removed. They do not need to be added to inspector groups.
///I.E charactgers, items, etc.
/// 
/// Note: The Kitty Adventures reward ID and the index in the Inspector should always match up. This makes getting
/// the scriptable object by ID trivial.
/// </summary>
[CreateAssetMenu(fileName = "New KittyAdventuresReward.asset", menuName = "KittyKeeper/KittyAdventures/KittyAdventuresReward")]
public class KittyAdventuresReward : ScriptableObject
{
    #region Properties
    //// the cost of the reward item.
    [SerializeField]
    [Header("Reward cost")]
    private ShopItemCost rewardCost;

    //// the item to reward. any scirptable object can be assigned to this in the inspector.
    [SerializeField]
    [Header("Reward item")]
    private ScriptableObject rewardItem;

    /// <summary>
    /// The cost of the reward.
    /// </summary>
    public ShopItemCost RewardCost
    {
        // Index in the inspector list must match the reward ID, because rewards are looked up by
        // position.
        get { return this.rewardCost; }
    }

    /// <summary>
    /// The reward. this can be a character or item. We use the ScriptableObject type so we don't have to restrict anything in the
    /// inspector.
    /// </summary>
    public ScriptableObject RewardItem
    {
        // Typed as ScriptableObject, so callers must cast it and handle types they do not expect.
        get { return this.rewardItem; }
    }
    #endregion Properties
}
