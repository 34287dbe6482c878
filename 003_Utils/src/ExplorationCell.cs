/*
 * Displays one reward in an exploration result list. Configure reads the PlayerReward behind the
 * IReward, sets a sprite chosen by reward type, and shows or hides the amount. It then tints the
 * cell's own Image if the reward is furniture that an active acquire-furniture quest asks for. The
 * tint check resets the colour to white, tries quest slot 0, and tries slot 1 only when slot 0
 * gives no match. The image and amount fields are both optional, and a missing one is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Exploration Cell for InProgress, Unclaimed, Ready and Failed
/// </summary>
public class ExplorationCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage itemImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI amount;

    /// <summary>
    /// Kept so that the sprite lookup and the quest check can test the concrete reward subclass,
    /// not only its type enum.
    /// </summary>
    private IReward<PlayerReward> playerReward;

    /// <summary>
    /// Configures the cell for a PlayerReward.
    /// </summary>
    /// <param name="playerReward">The reward to configure from.</param>
    public void Configure(IReward<PlayerReward> playerReward)
    {
        this.playerReward = playerReward;
        PlayerReward reward = playerReward.GetReward();
        if (itemImage != null)
        {
            itemImage.SetSprite(GetSpriteParameterWrapperForType(reward.type));
            itemImage.preserveAspect = true;
        }

        if (amount != null)
        {
            // The amount is hidden at zero or below, and a single cat, furniture or hat also hides
            // it, so "1" shows only for rewards such as coins or gems.
            int count = reward.amount;
            amount.text = $"{count}";
            amount.gameObject.SetActive(count > 0);
            if (IsObjectReward(reward.type) && count == 1)
            {
                amount.gameObject.SetActive(false);
            }
        }

        CheckIfQuestReward();
    }

    private bool IsObjectReward(PlayerReward.Reward type)
    {
        // Unlike the gift box version, this list leaves out Chest, so a single chest still shows
        // "1".
        return type == PlayerReward.Reward.Cat || type == PlayerReward.Reward.Furniture || type == PlayerReward.Reward.Hat;
    }

    /// <summary>
    /// Tint colours are built from 0–255 channels divided by 255; for example, StoryChainColour is
    /// (77, 153, 217) at full alpha.
    /// </summary>
    Color StoryChainColour => new Color(77 / 255f, 153 / 255f, 217 / 255f, 1);
    Color QuestColour => new Color(200 / 255f, 100/ 255f, 217 / 255f, 1);

    /// <summary>
    /// Returns true and tints the image when the quest in the given slot is an acquire-furniture
    /// quest whose conditional strings include this reward's shop item ID. A missing quest, another
    /// quest type, a null shop item or no match returns false without touching the colour.
    /// </summary>
    private bool CheckAcquiredFurnitureQuest(int index, FurnitureReward reward, Image image)
    {
        TorvaRa.Quests.IQuest quest = Singleton<KittyQuestManager>.Instance.Quests.GetQuest(index);
        if (quest == null)
        {
            return false;
        }

        if (quest is AcquireFurnitureQuestFactory.AcquireFurnitureQuest acfq)
        {
            //check that the acfq conditions have a furnitureItem that is this reward
            string[] acqConditions = acfq.GetConditionalStrings();
            foreach(string cond in acqConditions)
            {
                if(reward.ShopItem != null && cond == reward.ShopItem.ItemId)
                {
                    // The colour depends on whether a story chain is active, not on which slot
                    // matched.
                    image.color = Singleton<StoryChainController>.Instance.StoryChainActive ? StoryChainColour : QuestColour;
                    return true;
                }
            }
        }
       

        return false;
    }

    /// <summary>
    /// checks if a furniture reward is the furniture that we need in our active quests.
    /// Bonkers routine for checking if our active quests are personal quests or story chain and need an item.
    /// </summary>
    private void CheckIfQuestReward()
    {
        // Cells without their own Image skip tinting entirely.
        Image image = GetComponent<Image>();
        if (image == null)
        {
            return;
        }

        // Reset first so a tint from an earlier Configure does not persist when the new reward
        // matches no quest.
        image.color = Color.white;


        // The && short-circuits, so slot 1 is checked only for furniture rewards that did not
        // match slot 0.
        if (playerReward is FurnitureReward furnitureReward &&
            !CheckAcquiredFurnitureQuest(0, furnitureReward, image))
        {
            CheckAcquiredFurnitureQuest(1, furnitureReward, image);
        }
    }

    private ManagedSprite.ParameterWrapper GetSpriteParameterWrapperForType(PlayerReward.Reward type, Sprite fallbackSprite = null)
    {
        // Each handled case returns its own wrapper. Cases whose reward object is not the expected
        // subclass or lacks its item break out to the transparent fallback at the end.
        Sprite safeFallback = ManagedSprite.GetSafeFallback(fallbackSprite);

        switch (type)
        {
            case PlayerReward.Reward.Coins:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainCoin"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);

            case PlayerReward.Reward.Gems:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainGem"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);

            case PlayerReward.Reward.Cat:
                // Cat rewards show the unknown silhouette rather than the specific cat.
                return PlayerKitties.GetUnknownSilhouetteSpriteParameterWrapper(fallbackSprite: safeFallback);

            case PlayerReward.Reward.Furniture:
                {
                    if (playerReward is FurnitureReward shopFurnitureReward)
                    {
                        if (shopFurnitureReward.ShopItem != null)
                        {
                            return ManagedSprite.GetParameterWrapper(shopFurnitureReward.ShopItem, false, safeFallback);
                        }
                    }
                    break;
                }

            case PlayerReward.Reward.Hardware:
                {
                    if (playerReward is HardwareReward hardwareReward)
                    {
                        if (hardwareReward.Hardware != null)
                        {
                            return ManagedSprite.GetParameterWrapper(hardwareReward.Hardware, fallbackSprite: safeFallback);
                        }
                    }
                    break;
                }

            case PlayerReward.Reward.XP:
                {
                    return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Star"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);
                }

            case PlayerReward.Reward.Hat:
                {
                    if (playerReward is HatReward hatReward)
                    {
                        if (hatReward.HatItem != null)
                        {
                            return ManagedSprite.GetParameterWrapper(hatReward.HatItem, false, fallbackSprite: safeFallback);
                        }
                    }
                    break;
                }

            case PlayerReward.Reward.Chest:
                {
                    if (playerReward is ChestReward chestReward)
                    {
                        return ManagedSprite.GetParameterWrapper(chestReward.ChestType, false, fallbackSprite: safeFallback);
                    }
                    break;
                }

            // The candy icon depends on the running special event; with no current event, the
            // final fallback is used.
            case PlayerReward.Reward.Candy:
                {
                    SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
                    if (currentEvent != null)
                    {
                        return GetSpriteForSpecialEvent(currentEvent.EventCategory, spriteFallback: safeFallback);
                    }
                    break;
                }

            case PlayerReward.Reward.Ribbon:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Ribbon"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);

            case PlayerReward.Reward.ChallengeItem:
                {
                    if (KittyAdventuresManager.Instance != null)
                    {
                        // This case passes the transparent sprite as its fallback instead of
                        // safeFallback.
                        return KittyAdventuresManager.Instance.GetChallengeItemSpriteParameterWrapper(fallbackSprite: SpriteManager.TransparentSprite);
                    }
                    break;
                }
        }

        return new ManagedSprite.ParameterWrapper(safeFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    /// <summary>
    /// Maps Christmas, Easter and Halloween to their shadow sprites; any other category gets a
    /// wrapper around the given fallback.
    /// </summary>
    private ManagedSprite.ParameterWrapper GetSpriteForSpecialEvent(SpecialEventManager.EventCategory eventCategory, Sprite spriteFallback)
    {
        switch (eventCategory)
        {
            case SpecialEventManager.EventCategory.Christmas:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("CandyCane_Shadow"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: spriteFallback);

            case SpecialEventManager.EventCategory.Easter:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Egg_Shadow"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: spriteFallback);

            case SpecialEventManager.EventCategory.Halloween:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Candy_Shadow"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: spriteFallback);
        }

        return new ManagedSprite.ParameterWrapper(spriteFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

}
