/*
 * Shows one day of a seven-day daily reward strip. Configure stores the day index and reward,
 * writes the day label and amount, and picks an icon for the reward type through
 * GetItemSpriteParameterWrapper. It then compares the index with the controller's current day
 * taken modulo 7. The current day gets the banner and the selected background sprite, and earlier
 * days are faded to half alpha.
 */
using TorvaRa;
using Parse;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class DailyRewardsCell : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI day;

    [SerializeField]
    private Image banner;

    [SerializeField]
    private ManagedImage item;

    [SerializeField]
    private TMPro.TextMeshProUGUI amount;

    [SerializeField]
    private Image complete;

    [SerializeField]
    private Sprite selectedSprite;

    /// <summary>
    /// A read-only copy of the zero-based index given to Configure.
    /// </summary>
    public int DayIndex
    {
        get { return dayIndex; }
    }

    private int dayIndex;
    private DailyReward dailyReward;

    /// <summary>
    /// Configures the Cell using a DailyReward. 
    /// </summary>
    /// <param name="dayIndex"></param> Which index we are in our array (0-6)
    /// <param name="dailyReward"></param> Depending on what kind of rewards we want to set.
    /// <param name="completed"></param> Whether or not it's been completed. Loads from local player data.
    public void Configure(int dayIndex, DailyReward dailyReward, bool completed = false)
    {
        this.dayIndex = dayIndex;
        this.dailyReward = dailyReward;
        // The index is zero-based, so index 0 is labelled as day 1 after the translated word.
        day.text = $"{Translation.Get("Time/Day")} {dayIndex + 1}";

        // Amounts of 1 or less show no text; larger amounts use n0 digit grouping, so 1500 becomes
        // "1,500" in an English culture.
        amount.text = dailyReward.amount > 1 ? $"{dailyReward.amount.ToString("n0")}" : string.Empty;

        item.SetSprite(GetItemSpriteParameterWrapper());
        item.preserveAspect = true;

        complete.gameObject.SetActive(completed);

        // The counter is reduced modulo 7 to line up with indices 0 to 6; for example, a counter
        // of 9 highlights index 2.
        int currentDay = (int)DataController.Instance.DailyRewardCurrentDay % 7;
        banner.gameObject.SetActive(currentDay == dayIndex);

        if (currentDay == dayIndex)
        {
            GetComponent<Image>().sprite = selectedSprite;
        }

        // For past days, only the alpha of the cell background, the icon, the day label and the
        // amount is set to 0.5; the colour channels are kept.
        if (dayIndex < currentDay)
        {
            Image image = GetComponent<Image>();
            Color col = image.color;
            col.a = 0.5f;
            image.color = col;

            col = item.color;
            col.a = 0.5f;
            item.color = col;

            col = day.color;
            col.a = 0.5f;
            day.color = col;

            col = amount.color;
            col.a = 0.5f;
            amount.color = col;
        }
    }

    /// <summary>
    /// Gets the sprite for the reward of this day.
    /// Need to conform to the ManagedSprite structure as well, because things.
    /// </summary>
    /// <returns></returns>
    private ManagedSprite.ParameterWrapper GetItemSpriteParameterWrapper(Sprite fallbackSprite = null)
    {
        // Furniture and treats build a resource path from the identifier, while coins and gems use
        // preloaded sprites. An empty identifier or any other reward type drops through to the
        // final fallback wrapper.
        Sprite safeFallback = ManagedSprite.GetSafeFallback(fallbackSprite);

        switch (dailyReward.reward)
        {
            case PlayerReward.Reward.Furniture:
                {
                    if (!string.IsNullOrEmpty(dailyReward.identifier))
                    {
                        return ManagedSprite.GetParameterWrapper("ShopItemImages/Thumbs/" + this.dailyReward.identifier, safeFallback);
                    }
                    break;
                }

            case PlayerReward.Reward.Treat:
                {
                    if (!string.IsNullOrEmpty(dailyReward.identifier))
                    {
                        if (dailyReward.identifier == "Jelly Mice")
                        {
                            // Hack around the spritesheet for JellyMice ending with s
                            return ManagedSprite.GetParameterWrapper("Treats/JellyMice", safeFallback);
                        }
                        else
                        {
                            return ManagedSprite.GetParameterWrapper("Treats/" + this.dailyReward.identifier, safeFallback);
                        }
                    }
                    break;
                }

            case PlayerReward.Reward.Coins:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Coin_Shadow"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);

            case PlayerReward.Reward.Gems:
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Gem_Shadow"), ManagedSprite.LoadOrigins.Preloaded, fallbackSprite: safeFallback);
        }

        // Reached for unhandled reward types and for furniture or treat rewards with no
        // identifier.
        return new ManagedSprite.ParameterWrapper(safeFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

}
