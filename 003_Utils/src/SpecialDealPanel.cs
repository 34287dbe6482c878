/*
 * Time-limited deal panel. On show it displays the platform price of the serialized item. Each
 * frame it spins the rays and shows the time left until the deal's target date. Buying purchases
 * the purchase manager's special pack, and its callback plays a sound and expires the HUD's offer
 * banner.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;
using Utils;
using System;

public class SpecialDealPanel : Panel
{
    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private TextMeshProUGUI timeLeft;

    [SerializeField]
    private TextMeshProUGUI originalPrice;

    [SerializeField]
    private TextMeshProUGUI discountedPrice;

    [SerializeField]
    private TextMeshProUGUI buyPrice;

    [SerializeField]
    private IAPItem item;

    protected override void OnShow()
    {
        base.OnShow();

        //Platform agnostic pricing.
        buyPrice.text = MKIAPManager.GetPriceForItem(item.friendlyID);
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    private void Update()
    {
        if (lightRays != null)
            lightRays.transform.Rotate(0,0, -50.0f * Time.unscaledDeltaTime);

        TimeSpan timeRemaining = DataController.Instance.SpecialDealOfferTargetDate.Value - DateTime.Now;

        // Once the target date has passed, the label stops updating and keeps its last text.
        if (timeRemaining.TotalHours >= 0)
            timeLeft.text = string.Format("{0}: {1}", Translation.Get("Panels/SpecialDealPanel/TimeLeftText"), Date.TimeFormat(timeRemaining));
    }

    /// <summary>
    /// Runs as the purchase callback, so the sound and the banner expiry happen only after
    /// MKIAPManager calls back.
    /// </summary>
    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);

        //Close Offer Panel.
        PanelManager.Instance.GetPanel<HUDPanel>().SpecialDealBanner.OfferExpired(null);
    }

    public void OnBuy()
    {
        MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack1.friendlyID, PlayCoinSound);
    }
}
