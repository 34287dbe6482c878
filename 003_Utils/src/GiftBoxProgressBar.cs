/*
 * Tracks a tiered gift progression (Small, then Medium, then Large, then None), stored in player
 * prefs as a one-element JSON array. Configure loads the state and hides the bar once None is
 * reached; otherwise it shows the tier's divider and present sprite and animates the slider.
 * IncrementProgress runs as a coroutine: it spawns a storm, adds one bar, and when the tier fills
 * it advances the gift, resets progress and sets hasUpgraded. CheckItemsBoughtCount then shows the
 * rewards of the tier just finished, and the bar refreshes for the new tier.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxProgressBar : MonoBehaviour
{
    [Header("Present sprite")]
    [SerializeField] private ManagedImage present = default;

    [Header("Dividers")]
    [SerializeField] private Transform[] dividers = default;

    [Header("Gift progress")]
    [SerializeField] private Slider progressSlider = default;
    [SerializeField] private TextMeshProUGUI progress = default;

    [Header("Gift rewards")]
    [SerializeField] private GiftBoxReward[] rewards = default;

    /// <summary>
    /// The loaded or default state. Its gift field is the current tier and progress counts filled
    /// bars within it.
    /// </summary>
    private GiftBoxData giftBoxProgress = default;
    private const string prefsKey = "GiftBoxProgressBar_Progress";

    public delegate void GiftBoxProgressCompletionDelegate();
    public GiftBoxProgressCompletionDelegate giftBoxProgressCompletionDelegate;

    /// <summary>
    /// Set when a tier has just filled. It is consumed by the next CheckItemsBoughtCount so that
    /// rewards are shown once.
    /// </summary>
    private bool hasUpgraded = false;


    public enum Gift
    { Small, Medium, Large, None }


    public Vector3 ParticlePos
    {
        get; set;
    }

    /* Questo è il numero che indica quanti rettangoli bisogna riempire per sbloccare il regalo.
     * Questo numero differisce in base al tipo di regalo. */
    public int BarsToUnlock
    {
        get
        {
            // None yields 0. IncrementProgress checks for that before dividing.
            switch (giftBoxProgress.gift)
            {
                case Gift.Small:
                    return 3;
                case Gift.Medium:
                    return 4;
                case Gift.Large:
                    return 7;
                default:
                    return 0;
            }
        }
    }

    private void UpdateDividers()
    {
        foreach (Transform divider in dividers)
        {
            divider.gameObject.SetActive(false);
        }

        // Indexes dividers by the gift's ordinal, so the array needs Small, Medium and Large
        // entries in that order. Configure and UpdateGiftType hide the bar before a None value
        // reaches here.
        dividers[(int)giftBoxProgress.gift].gameObject.SetActive(true);
    }

    private string GetPresentSpriteResourcePath()
    {
        switch (giftBoxProgress.gift)
        {
            // Any unexpected value falls through to the Small sprite.
            default:
            case Gift.Small:
                return "GiftBoxProgression/Present_XmasS";
            case Gift.Medium:
                return "GiftBoxProgression/Present_XmasM";
            case Gift.Large:
                return "GiftBoxProgression/Present_XmasL";
        }
    }

    private void SpawnParticleStorm(Vector3 screenPos, int particleCount = 32)
    {
        // None matches no case, so no storm is spawned. The bar's own transform is passed as the
        // storm's target.
        switch (giftBoxProgress.gift)
        {
            case Gift.Small:
                ParticleStorms.Instance.SpawnSmallGiftStorm(screenPos, transform, particleCount);
                break;
            case Gift.Medium:
                ParticleStorms.Instance.SpawnMediumGiftStorm(screenPos, transform, particleCount);
                break;
            case Gift.Large:
                ParticleStorms.Instance.SpawnLargeGiftStorm(screenPos, transform, particleCount);
                break;
        }
    }

    /// <summary>
    /// Raises the slider value by the unscaled elapsed seconds each frame until it passes end, then
    /// sets end exactly. For example, going from 0.25 to 0.5 takes about a quarter second. If start
    /// is already above end, as after a reset to 0, the slider jumps straight to end.
    /// </summary>
    private IEnumerator AnimateExperience(float start, float end)
    {
        while (true)
        {
            if (start > end)
            {
                break;
            }
            progressSlider.value = start;

            yield return null;
            start += Time.unscaledDeltaTime;
        }


        progressSlider.value = end;
        yield return null;
    }

    public void LoadGiftBoxProgress()
    {
        // With no saved key, the state starts at Small with zero progress and is stored at once.
        if (!MKPlayerPrefs.HasKey(prefsKey))
        {
            giftBoxProgress = new GiftBoxData
            {
                gift = Gift.Small,
                progress = 0
            };
            SaveGiftBoxProgress();
            return;
        }

        string json = MKPlayerPrefs.GetString(prefsKey, string.Empty);
        List<GiftBoxData> dataList = JsonHelper.FromJson<GiftBoxData>(json).ToList();
        // Only the first array element is used.
        giftBoxProgress = dataList.ToList()[0]; ;
        SaveGiftBoxProgress();
    }

    public void SaveGiftBoxProgress()
    {
        // The state is wrapped in an array because the JSON helper reads and writes arrays, which
        // matches the read in LoadGiftBoxProgress.
        GiftBoxData[] dataArray = new GiftBoxData[1];
        dataArray[0] = giftBoxProgress;
        string giftBoxJson = JsonHelper.ToJson(dataArray);

        MKPlayerPrefs.SetString(prefsKey, giftBoxJson);
        MKPlayerPrefs.Save(true);
    }

    public void Configure()
    {
        LoadGiftBoxProgress();
        if(giftBoxProgress.gift == Gift.None)
        {
            gameObject.SetActive(false);
            return;
        }

        UpdateUI();
        UpdateProgress();
    }

    private void UpdateUI()
    {
        UpdateDividers();

        string presentSpritePath = GetPresentSpriteResourcePath();
        present.SetSprite(presentSpritePath, SpriteManager.TransparentSprite);
    }

    private void UpdateProgress()
    {
        // The animation is started but not awaited, so the text below updates immediately. The
        // fraction is filled bars over required bars, for example 2/4 = 0.5 on Medium.
        StartCoroutine(AnimateExperience(progressSlider.value, (float) giftBoxProgress.progress / BarsToUnlock));
        progress.text = string.Format("{0} / {1}", giftBoxProgress.progress, BarsToUnlock);

        CheckItemsBoughtCount();
    }

    private void CheckItemsBoughtCount()
    {
        if (hasUpgraded)
        {
            hasUpgraded = false;
            // The gift has already been advanced, so the index minus one picks the finished tier.
            // Small to Medium uses rewards[0], and Large to None uses rewards[2].
            ShowRewards(rewards[(int)giftBoxProgress.gift - 1]);
        }
    }

    public IEnumerator IncrementProgress(float delay)
    {
        // Exits without any effect when there is no tier left.
        if(giftBoxProgress.gift == Gift.None || BarsToUnlock == 0 )
        {
            yield break;
        }

        const int particleCount = 32;
        SpawnParticleStorm(ParticlePos, particleCount);

        // Waits in real time so the storm plays before the bar moves, even when time is scaled.
        yield return new WaitForSecondsRealtime(delay);

        ++giftBoxProgress.progress;
        // Unlike UpdateProgress, this waits for the slider animation to finish before updating the
        // text.
        yield return StartCoroutine(AnimateExperience(progressSlider.value, (float) giftBoxProgress.progress / BarsToUnlock));
        progress.text = string.Format("{0} / {1}", giftBoxProgress.progress, BarsToUnlock);

        yield return new WaitForSecondsRealtime(delay * 0.5f);


        // Example: Medium with progress 3 becomes 4, which reaches 4, so the gift moves to Large
        // with progress 0 and the Medium rewards follow.
        if (giftBoxProgress.progress >= BarsToUnlock)
        {
            giftBoxProgress.gift = giftBoxProgress.gift + 1;
            giftBoxProgress.progress = 0;
            hasUpgraded = true;
        }

        // The state is saved before rewards are shown, so the advance persists even if the reward
        // panel fails to appear.
        SaveGiftBoxProgress();
        CheckItemsBoughtCount();
    }


    private void GetRewards()
    {
        ShowRewards(rewards[(int)giftBoxProgress.gift - 1]);
    }

    private void ShowRewards(GiftBoxReward reward)
    {
        // Only the reward kinds with a non-zero amount, or with kitty items, are added.
        List<IReward<PlayerReward>> rewardData = new List<IReward<PlayerReward>>();

        if (reward.HasCandy)
            rewardData.Add(new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, reward.CandyCane), reward.CandyCane));

        if (reward.HasCoins)
            rewardData.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, reward.Coins)));

        if (reward.HasGems)
            rewardData.Add(new GemReward(new PlayerReward(PlayerReward.Reward.Gems, reward.Gems)));

        if (reward.HasKitties)
        {
            // The cat reward always grants the Snowy kitty, one unit, and reports the acquisition
            // to analytics.
            rewardData.Add(new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1), KittyManager.Instance.Snowy, Singleton<PanelManager>.Instance.ScalarParent));
            string key = "gift_box_progress_yeti_acquired";
            var parameters = new Dictionary<string, object>
            {
                { "type", "Cat" },
                { "cat_name", "Yeti" },
                { "source", "GiftBoxProgressBar" }
            };
            MKAnalytics.ReportKittyEvent(key, parameters);
        }

        // If no panel instance results, the method returns before the bar is refreshed for the new
        // tier.
        GiftBoxRewardsPanel rewardsPanel = Instantiate(Singleton<PanelManager>.Instance.GetPanel<GiftBoxRewardsPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
        if (rewardsPanel == null)
        {
            return;
        }

        // Passes the finished tier, so Medium minus one makes the panel title read Small.
        rewardsPanel.Configure(giftBoxProgress.gift - 1, rewardData);
        Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().Hide();
        UpdateGiftType();
    }


    /// <summary>
    /// Saves, then hides the bar once the progression reaches None; otherwise redraws the divider,
    /// sprite and progress for the new tier.
    /// </summary>
    private void UpdateGiftType()
    {
        SaveGiftBoxProgress();
        if (giftBoxProgress.gift == Gift.None)
        {
            gameObject.SetActive(false);
            return;
        }

        UpdateUI();
        UpdateProgress();
    }
}
