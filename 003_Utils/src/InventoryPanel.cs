/*
 * Inventory panel with a rewarded-ad button that grants treats, and it checks the ad cooldown
 * every frame. OnShow caches the player's base photo count and sends pagination refreshes to the
 * panel's Refresh. OnHide unhooks that delegate, clears any kitty selection made for hat equipping
 * and hides the kitty count. UpdateWatchButton must be called to install the reward delegate. When
 * the ad plays, OfferTreats adds treats to one random treat and the watch date is stamped, and
 * Update compares that date against the cooldown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using MKClassLibrary.Constants;

public class InventoryPanel : InventoryShopBasePanel
{
    [SerializeField]
    WatchVideoCamera watchAdButton = null;
    [SerializeField]
    GameObject kittieCount = null;
    [SerializeField]
    TextMeshProUGUI kittieCountText = null;
    [SerializeField]
    Image speechBubble = null;
    [SerializeField]
    ScrollViewPagination scrollViewPagination = null;

    public WatchVideoCamera WatchAdButton { get => watchAdButton; }
    public GameObject KittieCount { get => kittieCount; }
    public TextMeshProUGUI KittieCountText { get => kittieCountText; }
    public ScrollViewPagination ScrollViewPagination { get => scrollViewPagination; }

    public int BasePhotoCount { get; set; }
    public bool CanEquipHat { get; set; }

    /// <summary>
    /// Installs the delegate that runs after an ad plays. It grants the configured treat reward and
    /// then records the time, which restarts the cooldown that Update checks.
    /// </summary>
    public void UpdateWatchButton()
    {
        if (watchAdButton != null)
        {
            watchAdButton.SetPlayDelegate(() =>
            {
                OfferTreats(PlayerDataManager.Instance.Ads.TreatRewardAmount);
                DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.Now;
            });
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        BasePhotoCount = PlayerDataManager.Instance.Inventory.BasePhotoCount;

        scrollViewPagination.RefreshCellsDelegate = delegate { Refresh(); };
    }

    protected override void OnHide()
    {
        scrollViewPagination.RefreshCellsDelegate = null;
        // The selection is cleared only when this visit allowed hat equipping, so a selection made
        // elsewhere survives closing the panel.
        if (CanEquipHat) PlayerKitties.Instance.SelectedKitty = null;
        CanEquipHat = false; 
        base.OnHide();
        TreatsManager.Instance.GivingAllTreats = false;
        kittieCount.gameObject.SetActive(false);
    }

    void Update()
    {
        // Ads are offered only after the free-play moment or the first-time flow, and only once
        // the cooldown since the last watch has passed.
        watchAdButton.CanShowAds = StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() && Utils.Date.HasCooldownExpired(DataController.Instance.lastWatchTreatsPanelAdDate, PlayerDataManager.Instance.Ads.TreatPanelAdWatchCooldown);
        if (watchAdButton.CanShowAds)
        {
            // While ads are available, the stored date is held at DateTime.MinValue. The play
            // delegate later overwrites it with DateTime.Now.
            DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.MinValue;
        }

        speechBubble.gameObject.SetActive(watchAdButton.CanShowAds);
        watchAdButton.GetComponent<KittyButton>().Pulsing = watchAdButton.CanShowAds;
    }

    void OfferTreats(int amount = 0)
    {
        // One random treat type receives the whole amount. An empty id means nothing is granted
        // and the panel is not refreshed.
        var treatId = TreatsManager.Instance.GetRandomItem().TreatId;

        if (string.IsNullOrEmpty(treatId))
        {
            return;
        }

        var treat = PlayerTreats.Instance.GetTreat(treatId);

        if (treat != null)
        {
            treat.amount += amount;
            PlayerTreats.Instance.SaveTreats();

            ParticleStorms.Instance.SpawnTreatsStorm(watchAdButton.GetScreenSpace(), 32, TreatsManager.Instance.GetTreatWithName(treat.name), null);
        }
        // This is reached even when the player holds no treat with that id, so the panel redraws
        // without any change.
        Refresh();
    }
}
