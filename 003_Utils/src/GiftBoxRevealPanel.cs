/*
 * Reveals a gift box reward. ConfigureWithGiftBoxType picks the box and its type, then shows the
 * panel; when no challenge score was submitted, it uses the default tier's first box as a
 * Participation box instead. Tapping the gift opens the box and fills reward cells as a preview.
 * Claiming grants the rewards, runs the caller's callback once, reports analytics and hides the
 * panel. Hiding clears the cells, and the back button is ignored, so the box has to be claimed.
 */
using System.Linq;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxRevealPanel : Panel
{
    /// <summary>
    /// The enum order is used as an index. Each value's int selects the present sprite and sets the
    /// animator's GiftBoxType parameter, so Large is 0 and Participation is 3. Reordering the
    /// values changes both the sprite and the animation.
    /// </summary>
    public enum GiftBoxType
    {
        Large,
        Medium,
        Small,
        Participation
    }

    [Header("Gift Box")]
    [SerializeField]
    private GiftBoxType giftBoxType;

    [SerializeField]
    private Transform giftBoxLarge;

    [SerializeField]
    private Transform giftBoxMedium;

    [SerializeField]
    private Transform giftBoxSmall;

    [SerializeField]
    private Transform giftBoxParticipation;

    [Header("Present")]
    [SerializeField]
    private Image presentImage;

    [SerializeField]
    private Sprite[] presentSprites;

    [Header("Rewards")]
    [SerializeField]
    private Transform rewardsContainer;

    [SerializeField]
    private GiftBoxCell rewardsCellPrefab;

    [SerializeField]
    private KittyAdventuresGiftBox giftBox;

    /// <summary>
    /// OnGiftClaimed clears this after the first call, so a second claim does not run it again.
    /// </summary>
    private System.Action onGiftClaimed;

    public void ConfigureWithGiftBoxType(KittyAdventuresGiftBox giftBox, GiftBoxType giftBoxType, System.Action onGiftClaimed = null)
    {
        this.giftBox = giftBox;
        this.giftBoxType = giftBoxType;
        this.onGiftClaimed = onGiftClaimed;

        // Without a submitted first score, the caller's box and type are replaced, so the player
        // gets the participation reward instead.
        if (!DidParticipateInChallenge())
        {
            this.giftBox = KittyAdventuresManager.Instance.DefaultRewardTier.giftBox[0];
            this.giftBoxType = GiftBoxType.Participation;
        }

        Show();
    }

    bool DidParticipateInChallenge()
    {
        if (KittyAdventuresManager.Instance != null)
            return KittyAdventuresManager.Instance.ChallengeFirstScoreSubmitted;
        return false;
    }

    protected override void OnShow()
    {
        base.OnShow();

        // For example, Medium gives index 1, which selects the second sprite.
        presentImage.sprite = presentSprites[(int)giftBoxType];

        if (panelAnimator != null)
            panelAnimator.SetInteger("GiftBoxType", (int)giftBoxType);
    }

    protected override void OnHide()
    {
        // The cells are destroyed and the container hidden, so the next reveal starts empty until
        // the gift is tapped again.
        ClearItems();

        rewardsContainer.gameObject.SetActive(false);

        base.OnHide();
    }

    public override void OnBackPressed()
    {
        //Do nothing. Don't hide this even on back button.
    }

    private void PlayGiftBoxRattle()
    {
        MKAudioManager.Play("ChestRattle");
    }

    private void PlayGiftBoxOpen()
    {
        MKAudioManager.Play("ChestOpen");
    }

    private void PlayGiftBoxRewards()
    {
        MKAudioManager.Play("CardsToStorage");
    }

    private void ClearItems()
    {
        foreach (Transform child in rewardsContainer)
            Destroy(child.gameObject);
    }

    private GiftBoxCell InstantiateCell( IReward<PlayerReward> reward)
    {
        GiftBoxCell rewardCell = Instantiate(rewardsCellPrefab, rewardsContainer);
        if (reward != null)
        {
            rewardCell.Configure(reward);
        }
        return rewardCell;
    }

    private void FillItems()
    {
        ClearItems();

        if (giftBox == null)
            return;

        // Ribbon, coin and gem cells are always created, even for zero amounts. Treat, chest and
        // hat cells appear only when the box has them.
        GiftBoxCell rewardCell = InstantiateCell( new RibbonReward(new PlayerReward(PlayerReward.Reward.Ribbon, giftBox.Ribbons), giftBox.Ribbons));
        rewardCell = InstantiateCell( new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, giftBox.Coins)));
        rewardCell = InstantiateCell( new GemReward(new PlayerReward(PlayerReward.Reward.Gems, giftBox.Gems)));

        if (giftBox.HasTreats)
        {
            rewardCell = InstantiateCell( new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, giftBox.Treats), null));
        }

        if (giftBox.GetChestType() != null)
        {
            rewardCell = InstantiateCell( new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 1), giftBox.GetChestType().Value, true));
        }

        if (giftBox.HasHats)
        {
            // Shows the first owned hat as a preview, or a random one when none is owned; the hat
            // actually granted on claim is random and may differ.
            rewardCell = InstantiateCell( new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1), HatManager.Instance.AllOwnedHats().FirstOrDefault() ?? HatManager.Instance.GetRandomHat(), true));
        }
    }

    // Call from the Animation Events
    public void OnGiftTapped()
    {
        if (panelAnimator != null)
            panelAnimator.SetTrigger("Open");

        // The container is activated before it is filled, so the new cells are visible as soon as
        // they are created.
        rewardsContainer.gameObject.SetActive(true);

        FillItems();
    }

    public void OnGiftClaimed()
    {
        // Rewards are granted before the callback and the analytics report, so the reported ribbon
        // amount already includes this box's ribbons.
        DetermineGiftBoxRewards();

        if (onGiftClaimed != null)
        {
            onGiftClaimed();
            onGiftClaimed = null;
        }

        MKAnalytics.ReportKittyEvent("leaderboard_giftbox_reward", new System.Collections.Generic.Dictionary<string, object>()
        {
            { "giftBoxType", System.Enum.GetName(typeof(GiftBoxType), giftBoxType) },
            { "ribbonAmount", KittyAdventuresManager.Instance.RibbonAmount.Value }
        });

        Hide();
    }

    private void DetermineGiftBoxRewards()
    {
        if (giftBox == null)
            return;

        KittyAdventuresManager.Instance.RibbonAmount.Value += giftBox.Ribbons;
        PlayerCurrency.Instance.AddCoins(giftBox.Coins, PlayerCurrency.CurrencyTypes.Soft, "GiftBoxReveal", string.Empty);
        PlayerCurrency.Instance.AddGems(giftBox.Gems, PlayerCurrency.CurrencyTypes.Soft, "GiftBoxReveal", string.Empty);

        if (giftBox.HasTreats)
        {
            foreach (TreatItem treat in TreatsManager.Instance.Treats)
            {
                Treat treatInstance = PlayerTreats.Instance.GetTreat(treat.TreatId);
                if (treatInstance == null)
                    continue;

                // The treats are split evenly across every treat type using integer division. For
                // example, 10 treats over 3 types gives 3 each, and the remaining 1 is lost. Types
                // the player has no instance for are skipped, but they still count in the divisor.
                treatInstance.amount += giftBox.Treats / TreatsManager.Instance.Treats.Count;
            }
        }

        if (giftBox.HasHats)
        {
            ShopHatItem hat = HatManager.Instance.GetRandomHat();

            HatReward reward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1), hat, true);
            // Hat and chest rewards are parented under the panel manager's ScalarParent before
            // they are applied.
            reward.Parent = PanelManager.Instance.ScalarParent;
            reward.ApplyReward();
        }

        KittyChestsManager.KittyChestType? chestType = giftBox.GetChestType();
        if (chestType != null)
        {
            KittyChestsManager.KittyChestType type = chestType.Value;
            ChestReward reward = new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 1), type, true);
            reward.Parent = PanelManager.Instance.ScalarParent;
            reward.ApplyReward();
        }
    }
}
