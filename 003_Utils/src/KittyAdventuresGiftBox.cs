using TorvaRa;
using UnityEngine;

/// <summary>
/// Defines a single Gift box option for Kitty Adventures.
/// </summary>
[CreateAssetMenu(fileName = "New GiftBox.asset", menuName = "KittyKeeper/KittyAdventures/GiftBox")]
public class KittyAdventuresGiftBox : ScriptableObject
{
    /// <summary>
    /// Defines which kind of Kitty Chest to Give as a reward.
    /// </summary>
    public enum KittyChest
    {
        None,
        Large,
        Medium,
        Small
    }

    #region Kitty Adventure Gift Box
    [SerializeField]
    private int ribbons;

    [SerializeField]
    private KittyChest kittyChest;

    [SerializeField]
    private int coins;

    [SerializeField]
    private int gems;

    [SerializeField]
    private int treats;

    [SerializeField]
    private int hats;

    [SerializeField]
    private string spriteName;
    #endregion Kitty Adventure Gift Box

    public int Ribbons 
    { 
        get { return ribbons; } 
    }

    public KittyChest KittyChestType 
    { 
        get { return kittyChest; } 
    }

    public int Coins 
    { 
        get { return coins; } 
    }

    public int Gems
    { 
        get { return gems; } 
    }

    public int Treats 
    { 
        get { return treats; } 
    }

    public int Hats 
    { 
        get { return hats; }
    }

    public string SpriteResourcePath
    {
        get
        {
            // Falls back to the default present sprite when none is set; the path is relative to a
            // Resources folder under "KittyAdventures".
            return string.Format("KittyAdventures/{0}", string.IsNullOrEmpty(this.spriteName) ? "Present_KA_P" : this.spriteName);
        }
    }

    public bool HasTreats
    {
        get
        {
            return treats > 0;
        }
    }

    public bool HasHats
    {
        get
        {
            return hats > 0;
        }
    }

    /// <summary>
    /// Define the reward type for the chest based on what it returns.
    /// </summary>
    /// <returns>A chest reward presumably to cusomize the reward graphic.</returns>
    public KittyChestsManager.KittyChestType? GetChestType()
    {
        switch (KittyChestType)
        {
            case KittyChest.Large:
                return KittyChestsManager.KittyChestType.Large;
            case KittyChest.Medium:
                return KittyChestsManager.KittyChestType.Medium;
            case KittyChest.Small:
                return KittyChestsManager.KittyChestType.Small;
        }

        // KittyChest.None, or any value not listed above, means no chest reward.
        return null;
    }

    /// <summary>
    /// The counts the rewards in this gift box so the prefab can be easily positioned.
    /// </summary>
    /// <returns>An integer number of rewards.</returns>
    public int GetRewardsCount()
    {
        // Base of 3 covers the rewards every box shows; treats, hats and a chest each add one, so
        // a box with treats and a Large chest counts 5.
        int count = 3;
        if (HasTreats)
        {
            count += 1;
        }

        if (HasHats)
        {
            count += 1;
        }

        if (GetChestType() != null)
        {
            count += 1;
        }

        return count;
    }
    }
