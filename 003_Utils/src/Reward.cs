/*
 * A serializable set of quest rewards with an attached dialogue. Claim grants one reward by index,
 * dispatching on its type: coins, gems, XP, hardware and treats go to their managers and can spawn
 * a particle storm at the given position, while furniture and hats open an unlock panel. Clone
 * returns a new reward list holding the same entries and the same dialogue reference.
 */
using UnityEngine;
using System.Collections.Generic;
using TorvaRa;
using Newtonsoft.Json;
using System;
using System.Linq;

[Serializable]
public class Reward
{
    [JsonProperty]
    [SerializeField]
    private DialogueComponent rewardDialogue;
    [JsonProperty]
    [SerializeField]
    private List<QuestReward> rewards;

    [Newtonsoft.Json.JsonIgnore]
    public DialogueComponent RewardDialogue
    {
        get
        {
            return rewardDialogue;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public List<QuestReward> Rewards
    {
        get
        {
            return rewards;
        }
    }

    /// <summary>
    /// Clothing and None have no case in Claim, so claiming them does nothing.
    /// </summary>
    public enum CurrencyTypes
    {
        Coin, Gem, XP, Hardware, Furniture, Clothing, None, Treats, Hat
    }

    [System.Serializable]
    public struct QuestReward
    {
        public static string GetRandomHardwareItem()
        {
            // Picks a random normal-category hardware key; SelectRandom throws if that category is
            // empty.
            return HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Normal).RandomItem().MaterialKey;
        }

        public CurrencyTypes type;
        /// <summary>
        /// Used to look up Hardware, Treats, Furniture and Hat rewards.
        /// </summary>
        public string itemId;
        /// <summary>
        /// Quantity for coins, gems, XP, hardware and treats; it also sets the particle count.
        /// </summary>
        public int amount;
    }

    public void Claim(int index, Vector3 stormLocation, bool showParticles = true)
    {
        // index must be valid for rewards, and val is a copy of the struct entry.
        var val = rewards[index];

        switch (val.type)
        {
            case CurrencyTypes.Coin:
                PlayerCurrency.Instance.AddCoins(val.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_Quest", string.Empty);

                if (showParticles)
                {
                    // The particle count is derived from the reward amount.
                    ParticleStorms.Instance.SpawnCoinStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(val.amount));
                }
                break;
            case CurrencyTypes.Gem:
                PlayerCurrency.Instance.AddGems(val.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_Quest", string.Empty);

                if (showParticles)
                {
                    ParticleStorms.Instance.SpawnGemStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(val.amount));
                }
                break;
            case CurrencyTypes.XP:
                var rewardToClaim = val.amount;
                // With the doubler, 50 XP grants 100, but the particle storm still uses the
                // undoubled 50.
                if (PlayerLevel.Instance.HasXPDoubler)
                {
                    rewardToClaim = rewardToClaim * 2;
                }
                PlayerLevel.Instance.AddXP(rewardToClaim, PlayerLevel.XPSources.QuestReward);
                if (showParticles)
                {
                    ParticleStorms.Instance.SpawnXPStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(val.amount));
                }
                break;
            case CurrencyTypes.Hardware:
                var item = HardwareManager.Instance.GetHardwareItem(val.itemId);
                // An unknown hardware id grants nothing and shows no particles.
                if (item != null)
                {
                    HardwareManager.Instance.AddHardware(item, val.amount);

                    if (showParticles)
                    {
                        ParticleStorms.Instance.SpawnHardwareStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(val.amount), item);
                    }
                }
                break;

            case CurrencyTypes.Treats:
                var foodItem = TreatsManager.Instance.GetTreatWithName(val.itemId);
                if (foodItem != null)
                {
                    var treat = PlayerTreats.Instance.GetTreat(foodItem.TreatId);
                    // The amount is added to the player's stored treat entry, then SaveTreats is
                    // called.
                    treat.amount += val.amount;
                    PlayerTreats.Instance.SaveTreats();

                    if (showParticles)
                    {
                        ParticleStorms.Instance.SpawnTreatsStorm(stormLocation, ParticleStorms.GetParticleCountForRewardSize(val.amount), foodItem);
                    }
                }
                break;

            case CurrencyTypes.Furniture:
                {
                    // Takes the first shop item with a matching id; an item that is not furniture
                    // is ignored.
                    var shopItem = ItemManager.Instance.ShopItems.FirstOrDefault(x => x.ItemId == val.itemId);
                    if (shopItem != null)
                    {
                        var furnitureItem = shopItem as ShopFurnitureItem;
                        if (furnitureItem != null)
                        {
                            // A copy of the panel is created under ScalarParent, so every claim
                            // opens its own panel.
                            var specialPanel = UnityEngine.Object.Instantiate(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
                            if (specialPanel != null)
                            {
                                specialPanel.ConfigureShopItem(furnitureItem, StoryMomentManager.Instance.AllTutorialGroupsCompleted(), false, true);
                                specialPanel.Show();
                            }
                        }
                    }
                }
                break;
            case CurrencyTypes.Hat:
                {
                    // An unknown hat id opens no panel.
                    var hatItem = HatManager.Instance.HatItems.FirstOrDefault(x => x.ItemId == val.itemId);
                    if (hatItem != null)
                    {
                        var specialPanel = UnityEngine.Object.Instantiate(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
                        if (specialPanel != null)
                        {
                            specialPanel.ConfigureHatItem(hatItem, false, string.Empty);
                            specialPanel.Show();
                        }
                    }
                }
                break;
        }
    }

    public Reward Clone()
    {
        var result = new Reward();
        // A fresh list means edits to the clone's list do not change the source; rewards must be
        // non-null.
        result.rewards = new List<QuestReward>();
        result.rewardDialogue = rewardDialogue;
        for (var i = 0; i < rewards.Count; i++)
        {
            // QuestReward is a struct, so each entry is copied into the new list.
            result.rewards.Add(rewards[i]);
        }
        return result;
    }
}
