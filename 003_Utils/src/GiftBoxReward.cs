/*
 * An editor-created asset holding one tier's reward amounts. The Has flags report which amounts
 * exceed zero or whether any kitty items are set, so callers add only those rewards.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New GiftBoxReward.asset", menuName = "KittyKeeper/GiftBoxItems/GiftBoxReward")]
public class GiftBoxReward : ScriptableObject
{
    [SerializeField] private int candyCane = default;
    [SerializeField] private int coins = default;
    [SerializeField] private int gems = default;
    [SerializeField] private KittyItem[] kitty = default;

    public int CandyCane { get => candyCane; }
    public int Coins { get => coins; }
    public int Gems { get => gems; }
    public KittyItem[] Kitty { get => kitty; }

    public bool HasCandy { get => candyCane > 0; }
    public bool HasCoins { get => coins > 0; }
    public bool HasGems { get => gems > 0; }
    public bool HasKitties { get => kitty != null && kitty.Length > 0; }
}
