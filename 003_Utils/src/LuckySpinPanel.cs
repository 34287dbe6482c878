/*
 * Runs a lucky-spin wheel. On show it rebuilds one segment per reward from LuckySpinManager, shows
 * the gem cost, and may offer an ad that grants a free spin. OnSpin pays the cost, and Spin raises
 * the spin count and asks the wheel's LuckySpin component to spin, forcing a Cat-related position
 * during the first-time flow. The landing callback builds a BaseReward, registers it as pending
 * and plays the "Reward" animation. OnCollectRewards then applies the reward, and
 * RewardCollectionComplete rebuilds the wheel and returns SpinState to Ready, which also guards
 * against a second spin.
 */
using TorvaRa;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class LuckySpinPanel : Panel
{
    [Header("Segment reference")]
    [SerializeField] private LuckySpinSegment segmentPrefab;

    [Header("Spin wheel")]
    [SerializeField] private Image wheel;
    [SerializeField] private Image pin;
    [SerializeField] private KittyButton spinButton;
    [SerializeField] private TMPro.TextMeshProUGUI spinLabel;
    [SerializeField] private Image spinGem;
    [SerializeField] private TMPro.TextMeshProUGUI spinAmount;

    [Header("Rewards")]
    [SerializeField] private Transform framePanel;
    [SerializeField] private Transform rewardsPanel;
    [SerializeField] private ManagedImage rewardItem;
    [SerializeField] private TMPro.TextMeshProUGUI rewardAmount;
    [SerializeField] private Image lightRays;

    [Header("Segment positions")]
    [SerializeField] private Transform[] segmentPositions;

    [Header("Ads")]
    [SerializeField] private WatchVideoCamera watchVideoCamera;

    [SerializeField] private KittyButton closeButton;
    [SerializeField] private KittyButton collectRewardButton;

    /// <summary>
    /// Fetched in OnShow; both trigger calls check it for null because the component may be absent.
    /// </summary>
    private Animator animator;

    /// <summary>
    /// Ready and Spinning cover the wheel itself. CollectingRewardWithPanels is finished from
    /// OnEnable. CollectingRewardSimple is finished by a coroutine started in OnCollectRewards.
    /// </summary>
    private enum SpinStates { Ready, Spinning, CollectingRewardWithPanels, CollectingRewardSimple }
    private SpinStates spinState = SpinStates.Ready;
    /// <summary>
    /// Each assignment also logs the new state.
    /// </summary>
    private SpinStates SpinState
    {
        get { return spinState; }
        set
        {
            spinState = value;
            MKLog.Log("SPIN STATE SET TO: " + value.ToString(), "green");
        }
    }

    /// <summary>
    /// The wheel entry that was landed on: reset in OnShow, set by the spin callback, and read in
    /// OnHide to decide whether the first-time delegate fires there.
    /// </summary>
    private LuckySpinManager.LuckySpinReward? collectedReward = null;
    /// <summary>
    /// Built as soon as the wheel stops and cleared after OnCollectRewards applies it, so one spin
    /// cannot be applied twice.
    /// </summary>
    private BaseReward baseCollectedReward = null;

    /// <summary>
    /// Set by the ad-play delegate to make GemCost zero; cleared at the start of Spin after OnSpin
    /// has already charged with it.
    /// </summary>
    private bool adWatchFreeSpin = false;

    private UnlockSpecialPanel unlockSpecialPanel;
    public UnlockSpecialPanel UnlockSpecialPanel => unlockSpecialPanel;
    public bool ForcedFtuReward { get; set; } = false;
    public bool ForcedFtuRewardWin { get; set; } = false;

    /// <summary>
    /// Zero for forced first-time spins and ad-granted spins; otherwise the price comes from player
    /// data for the current spin count.
    /// </summary>
    private int GemCost { get { return (ForcedFtuReward || ForcedFtuRewardWin || adWatchFreeSpin) ? 0 : PlayerDataManager.Instance.LuckySpin.GetGemCost(LuckySpinManager.Instance.SpinCount); } }
    /// <summary>
    /// The ad is offered only when exactly one spin has been used and no forced or ad-granted free
    /// spin is active.
    /// </summary>
    private bool CanOfferAd { get { return LuckySpinManager.Instance.SpinCount == 1 && !ForcedFtuReward && !ForcedFtuRewardWin && !adWatchFreeSpin; } }

    /// <summary>
    /// A collection that opened other panels is finished only when this object is enabled again;
    /// the coroutine then rebuilds the wheel.
    /// </summary>
    private void OnEnable()
    {
        if (SpinState == SpinStates.CollectingRewardWithPanels)
        {
            StartCoroutine(RewardCollectionComplete());
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        LuckySpinManager.Instance.CheckForFreeSpin();
        collectedReward = null;
        animator = GetComponent<Animator>();
        // Uses a fixed limit of 12 here, while RewardCollectionComplete compares against
        // MaxSpinCount from player data.
        spinButton.Interactable = LuckySpinManager.Instance.SpinCount < 12;
        UpdateSpinDetails();
        PopulateRewards();
        ShowAdOffer(CanOfferAd);
        // After the ad plays, the offer is hidden and the free-spin flag set; UpdateSpinDetails
        // then shows a cost of 0 with the button pulsing.
        watchVideoCamera.SetPlayDelegate(delegate {
            ShowAdOffer(false);
            adWatchFreeSpin = true;
            UpdateSpinDetails();
        });
    }

    /// <summary>
    /// The ad camera is visible only when it is requested and ads can be shown; a request made
    /// while ads are unavailable is only logged.
    /// </summary>
    private void ShowAdOffer(bool show)
    {
        bool canShow = watchVideoCamera.CanShowAds;
        watchVideoCamera.gameObject.SetActive(show && canShow);
        if (show && !canShow)
        {
            Debug.Log("Ad not available for Lucky Spin. Check back later");
        }
    }

    public delegate void FtuCompletionDelegate();
    private FtuCompletionDelegate ftuCompletionDelegate;
    /// <summary>
    /// The stored delegate runs once when the reward flow ends. Close stays disabled until OnHide,
    /// so the player has to spin.
    /// </summary>
    public void ShowWithFtuDelegate(FtuCompletionDelegate ftuCompletionDelegate = null)
    {
        this.ftuCompletionDelegate = ftuCompletionDelegate;
        closeButton.Interactable = false;
        Show();
    }

    /// <summary>
    /// With GemCost 0 the label reads "0", the gem icon is hidden and the spin button pulses; with
    /// a cost above 0 the icon shows and pulsing stops.
    /// </summary>
    private void UpdateSpinDetails()
    {
        spinAmount.text = string.Format("{0}", GemCost);
        spinGem.gameObject.SetActive(GemCost > 0);
        spinButton.Pulsing = GemCost == 0;
    }

    /// <summary>
    /// Destroys the first segment found under each position and skips null or empty slots; Unity's
    /// Destroy takes effect at the end of the frame.
    /// </summary>
    private void ClearRewards()
    {
        foreach (Transform segmentPosition in segmentPositions)
        {
            if (segmentPosition != null && segmentPosition.GetComponentInChildren<LuckySpinSegment>() != null)
            {
                Destroy(segmentPosition.GetComponentInChildren<LuckySpinSegment>().gameObject);
            }
        }
    }

    /// <summary>
    /// Regenerates the reward list and places the i-th reward's segment under the i-th position, so
    /// there must be at least as many positions as rewards.
    /// </summary>
    private void PopulateRewards()
    {
        ClearRewards();
        LuckySpinManager.Instance.GenerateRewardTypes();
        var rewards = LuckySpinManager.Instance.Rewards;
        LuckySpinSegment segmentInstance;
        int i = 0;
        foreach (var reward in rewards)
        {
            segmentInstance = Instantiate(segmentPrefab, segmentPositions[i++]);
            if (segmentInstance == null)
            {
                continue;
            }

            segmentInstance.Configure(reward);
        }
    }

    /// <summary>
    /// Same segment cleanup as ClearRewards, then resets the first-time flags and re-enables close
    /// so the next opening starts normally.
    /// </summary>
    protected override void OnHide()
    {
        foreach (Transform segmentPosition in segmentPositions)
        {
            if (segmentPosition != null && segmentPosition.GetComponentInChildren<LuckySpinSegment>() != null)
            {
                Destroy(segmentPosition.GetComponentInChildren<LuckySpinSegment>().gameObject);
            }
        }

        ForcedFtuReward = false;
        ForcedFtuRewardWin = false;

        closeButton.Interactable = true;

        if (collectedReward != null)
        {
            // We do not need to trigger the delegate if the reward is a cat or furniture item
            // since we have already called it in the corresponding FTU cat/furniture items
            if (collectedReward.Value.type != LuckySpinManager.LuckySpinRewardType.Cat
                && collectedReward.Value.type != LuckySpinManager.LuckySpinRewardType.Furniture)
            {
                ftuCompletionDelegate?.Invoke();
                // Cleared after the call so the delegate cannot fire twice.
                ftuCompletionDelegate = null;
            }
        }

        base.OnHide();
    }

    private void Update()
    {
        if (lightRays != null && lightRays.gameObject.activeInHierarchy)
        {
            // Unscaled time keeps the rays turning at 50 degrees per second around z even when
            // time scale is 0.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    public override void OnBackPressed()
    {
        // Back closes the panel only when the close button is usable, so it does nothing during a
        // spin or the first-time flow.
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }

    /// <summary>
    /// ForcedFtuReward lands next to the Cat segment and ForcedFtuRewardWin lands on it. It returns
    /// -1 when neither flag is set or the wheel has no Cat segment.
    /// </summary>
    private int GetForcedPosition()
    {
        if (ForcedFtuReward)
        {
            return GetPositionCloseToReward(LuckySpinManager.LuckySpinRewardType.Cat);
        }
        else if (ForcedFtuRewardWin)
        {
            return GetPositionForRewardType(LuckySpinManager.LuckySpinRewardType.Cat);
        }

        return -1;
    }

    private void Spin()
    {
        adWatchFreeSpin       = false;
        // Guards against re-entry while the wheel is already turning.
        if (SpinState == SpinStates.Spinning) return;

        spinButton.Interactable = false;
        closeButton.Interactable = false;

        SpinState = SpinStates.Spinning;

        // The first spin of a run records when it happened.
        if (LuckySpinManager.Instance.SpinCount == 0)
        {
            LuckySpinManager.Instance.LastSpinDate.Value = DateTime.Now;
        }

        // The count stops rising at MaxSpinCount.
        if(LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount)
        {
            LuckySpinManager.Instance.SpinCount.Value += 1;
        }

        // Generate the spin reward
        wheel.GetComponent<LuckySpin>().SpinWheel(GetForcedPosition(), delegate (int position)
        {
            collectedReward = LuckySpinManager.Instance.Rewards[position];

            if (collectedReward == null)
            {
                return;
            }

            // The concrete reward is created now, so a failure leaves collectedReward set but
            // baseCollectedReward null, and OnCollectRewards then just hides.
            baseCollectedReward = GenerateBaseReward(collectedReward);
            if (baseCollectedReward == null)
            {
                Debug.Log("Unable to generate base reward");
                return;
            }

            // The reward is registered as pending with the house PendingManager before the player
            // presses collect.
            HouseController.Instance.PendingManager.AddPendingItem(
                baseCollectedReward.UniqueIdentifier,
                baseCollectedReward.RewardIdentifier,
                baseCollectedReward.RewardAmount,
                PendingManager.PendingType.LuckySpin,
                baseCollectedReward.GetReward().type);

            rewardAmount.text = LuckySpinManager.Instance.GetItemAmount(collectedReward.Value);
            rewardItem.preserveAspect = true;
            rewardItem.SetSprite(ManagedSprite.GetParameterWrapper(collectedReward.Value));
            MKAudioManager.Play(LuckySpinManager.Instance.RewardRevealClip);

            if (animator != null)
            {
                animator.SetTrigger("Reward");
            }
        });
    }

    /// <summary>
    /// The cost is charged first. If SpendGems fails, no spin happens and the currency shop panel
    /// is switched to its tab at index 1 instead.
    /// </summary>
    public void OnSpin()
    {
        if (PlayerCurrency.Instance.SpendGems(GemCost, string.Empty, "luckySpin"))
        {
            ShowAdOffer(false);
            Spin();
        }
        else
        {
            // Offer a gem top-up
            ShopCurrencyPanel shopCurrencyPanel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
            if (shopCurrencyPanel != null)
            {
                shopCurrencyPanel.SelectTab(1);
            }
        }
    }

    /// <summary>
    /// Shows the rewards panel and hides the frame panel, or the reverse when show is false.
    /// </summary>
    private void ShowRewards(bool show = true)
    {
        if (rewardsPanel != null)
        {
            rewardsPanel.gameObject.SetActive(show);
        }

        if (framePanel != null)
        {
            framePanel.gameObject.SetActive(!show);
        }
    }

    /// <summary>
    /// Returns null when no kitty can be created. The reward carries the first-time flags, and its
    /// completion fires the first-time delegate once.
    /// </summary>
    private CatReward CatReward()
    {
        CustomKittyAttributes attributes = PlayerKitties.Instance.CreateKitty();
        if (attributes == null)
        {
            return null;
        }

        CatReward catReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "LuckySpin"), attributes, Singleton<PanelManager>.Instance.ScalarParent);
        catReward.ForcedLuckySpinFtu = ForcedFtuReward;
        catReward.ForcedLuckySpinFtuWin = ForcedFtuRewardWin;
        catReward.IsCommon = true;
        catReward.OnCompletion += delegate () {
            ftuCompletionDelegate?.Invoke();
            ftuCompletionDelegate = null;
        };

        catReward.SetPendingRewardInfo(catReward.Kitty.catId, 1);
        return catReward;
    }

    /// <summary>
    /// Returns the first shop item whose ItemId matches, or null for an empty id or no match.
    /// </summary>
    private ShopItem GetShopItem(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }

        return ItemManager.Instance.ShopItems.FirstOrDefault(shop => shop != null && shop.ItemId == identifier);
    }

    /// <summary>
    /// Reads collectedReward, so it must be set first; for a Gift result, the Gift entry's
    /// identifier is what gets looked up.
    /// </summary>
    private FurnitureReward FurnitureReward()
    {
        ShopItem shopItem = GetShopItem(collectedReward.Value.identifier);
        if (shopItem == null)
        {
            return null;
        }

        FurnitureReward furnitureReward = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "LuckySpin"), shopItem, true);
        furnitureReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        furnitureReward.ForcedLuckySpinFtu = ForcedFtuReward;
        furnitureReward.ForcedLuckySpinFtuWin = ForcedFtuRewardWin;
        furnitureReward.OnCompletion += delegate () {
            ftuCompletionDelegate?.Invoke();
            ftuCompletionDelegate = null;
        };

        furnitureReward.SetPendingRewardInfo(shopItem.ItemId, 1);

        return furnitureReward;
    }

    private Vector3 GetCentreScreenSpace()
    {
        // Halves each dimension by shifting one bit right, e.g. 1920x1080 gives (960, 540).
        return new Vector3(Screen.width >> 1, Screen.height >> 1);
    }

    public void OnCollectRewards()
    {
        if (collectedReward == null)
        {
            Debug.LogErrorFormat("No collected reward found!");
            Hide();
            return;
        }

        if (baseCollectedReward == null)
        {
            Debug.LogErrorFormat("unable to award collected reward found!");
            Hide();
            return;
        }

        // Disabled until RewardCollectionComplete re-enables it, so a double tap cannot collect
        // twice.
        collectRewardButton.Interactable = false;

        // Gift, Cat and Furniture apply through their own reward panels; Coins, Gems, Hardware and
        // Treats apply with particles from the screen centre and finish through the coroutine
        // below.
        switch (collectedReward.Value.type)
        {
            case LuckySpinManager.LuckySpinRewardType.Gift:
            {
                SpinState = SpinStates.CollectingRewardWithPanels;
                baseCollectedReward.ApplyReward();
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Cat:
            {
                SpinState = SpinStates.CollectingRewardWithPanels;
                baseCollectedReward.ApplyReward();
                MKAudioManager.Play(LuckySpinManager.Instance.CatRewardClip);
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Furniture:
            {
                SpinState = SpinStates.CollectingRewardWithPanels;
                baseCollectedReward.ApplyReward();
                MKAudioManager.Play(LuckySpinManager.Instance.FurnitureRewardClip);
                break;
            }
            
            case LuckySpinManager.LuckySpinRewardType.Coins:
            {
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.CoinRewardClip);
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Gems:
            {
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.GemRewardClip);
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Hardware:
            {
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.HardwareRewardClip);
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Treats:
            {
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.TreatRewardClip);
                break;
            }
        }

        baseCollectedReward = null;
        
        if(animator != null)
        {
            animator.SetTrigger("Idle");
        }

        // The segments are destroyed now and rebuilt by PopulateRewards in
        // RewardCollectionComplete.
        ClearRewards();

        if (SpinState == SpinStates.CollectingRewardSimple)
        {
            // Started on the PanelManager rather than on this panel; panel-based collections are
            // finished from OnEnable instead.
            Singleton<PanelManager>.Instance.StartCoroutine(RewardCollectionComplete());
        }
    }

    /// <summary>
    /// Only the parameter's null check uses it; the switch reads the collectedReward field. It
    /// returns null for a failed kitty, a missing shop, hardware or treat item, or an unhandled
    /// type.
    /// </summary>
    private BaseReward GenerateBaseReward(LuckySpinManager.LuckySpinReward? luckySpinReward)
    {
        if (luckySpinReward == null)
        {
            return null;
        }

        BaseReward baseReward = null;
        switch (collectedReward.Value.type)
        {
            case LuckySpinManager.LuckySpinRewardType.Gift:
            {
                // 50/50 chance it will grant a cat or furniture item
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    baseReward = CatReward();
                }
                else
                {
                    baseReward = FurnitureReward();
                }
                
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Cat:
            {
                baseReward = CatReward();
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Furniture:
            {
                baseReward = FurnitureReward();
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Coins:
            {
                CoinReward coinReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, collectedReward.Value.amount, "LuckySpin"));
                coinReward.SetPendingRewardInfo("Coins", collectedReward.Value.amount);
                baseReward = coinReward;
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Gems:
            {
                GemReward gemReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, collectedReward.Value.amount, "LuckySpin"));
                gemReward.SetPendingRewardInfo("Gems", collectedReward.Value.amount);
                baseReward = gemReward;
                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Hardware:
            {
                MaterialItem materialItem = HardwareManager.Instance.GetHardwareItem(collectedReward.Value.identifier);
                if (materialItem != null)
                {
                    HardwareReward hardwareReward = new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, collectedReward.Value.amount, "LuckySpin"), materialItem);
                    hardwareReward.SetPendingRewardInfo(materialItem.MaterialKey, collectedReward.Value.amount);
                    baseReward = hardwareReward;
                }

                break;
            }

            case LuckySpinManager.LuckySpinRewardType.Treats:
            {
                Treat treat = PlayerTreats.Instance.GetTreat(collectedReward.Value.identifier);
                if (treat != null)
                {
                    TreatReward treatReward = new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, collectedReward.Value.amount, "LuckySpin"), treat);
                    treatReward.SetPendingRewardInfo(treat.name, collectedReward.Value.amount);
                    baseReward = treatReward;
                }

                break;
            }
        }
        return baseReward;
    }

    /// <summary>
    /// Waits the delay in real time, then until the panel is active. A forced first-time spin just
    /// hides the panel. Otherwise the wheel is rebuilt and, after a second delay (about 1 s in
    /// total at the default), spinning is allowed again and the state returns to Ready.
    /// </summary>
    private IEnumerator RewardCollectionComplete(float delay = 0.5f)
    {
        yield return new WaitForSecondsRealtime(delay);

        while (!gameObject.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }

        if (ForcedFtuReward || ForcedFtuRewardWin)
        {
            collectRewardButton.Interactable = true;
            Hide();
            yield break;
        }

        PopulateRewards();
        ShowAdOffer(CanOfferAd);
        
        rewardsPanel.gameObject.SetActive(false);

        closeButton.Interactable = true;
        UpdateSpinDetails();
        yield return new WaitForSecondsRealtime(delay);
        spinButton.Interactable = LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount;
        collectRewardButton.Interactable = true;
        SpinState = SpinStates.Ready;
    }

    /// <summary>
    /// Linear scan returning the first index of that type, or -1.
    /// </summary>
    private int GetPositionForRewardType(LuckySpinManager.LuckySpinRewardType type)
    {
        for (int i = 0; i < LuckySpinManager.Instance.Rewards.Count; ++i)
        {
            if (LuckySpinManager.Instance.Rewards[i].type == type)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Example: with 8 rewards and Cat at 7, the next index wraps to 0; if 0 is Furniture, it uses
    /// 6 instead. With Cat at 0 and Furniture at 1, it wraps back to 7. It returns -1 when there is
    /// no Cat.
    /// </summary>
    private int GetPositionCloseToReward(LuckySpinManager.LuckySpinRewardType type)
    {
        int index = GetPositionForRewardType(type);
        if (index < 0)
        {
            return -1;
        }

        // Try to return an index close to the matched reward. Try the one after, if that is not possible
        // fall back to the one before
        int result = index + 1;
        if (result >= LuckySpinManager.Instance.Rewards.Count)
        {
            result = 0;
        }

        // Don't return the index that corresponds to a Furniture reward though.
        int furnitureRewardCheck = GetPositionForRewardType(LuckySpinManager.LuckySpinRewardType.Furniture);
        if (furnitureRewardCheck == result)
        {
            result = index - 1;
            if (index - 1 < 0)
            {
                result = LuckySpinManager.Instance.Rewards.Count - 1;
            }
        }
        
        return result;
    }
}
