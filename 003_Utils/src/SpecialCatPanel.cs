/*
 * A panel offering a purchase pack tied to a special kitty the player does not own yet.
 * ShowWithKitty looks up the pack by kitty name, records the check time and opens the panel.
 * OnShow fills in the name, badge, image, description and pack amounts, pauses kitty spawning and
 * reports an analytics event. OnHide clears the sprites, leaves SpecialOfferState if it is active,
 * and resumes spawning.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class SpecialCatPanel : Panel
{
	[Header("Kitty details")]
	private KittyItem kitty;
	[SerializeField] private ManagedImage kittyImage;
	[SerializeField] private ManagedImage kittyBadge;
	[SerializeField] private TMPro.TextMeshProUGUI kittyName;
	[SerializeField] private TMPro.TextMeshProUGUI description;
    [SerializeField] private Image[] lightRays = null;

	[SerializeField]
	[Header("IAP")]
	private TMPro.TextMeshProUGUI coinsAmount;
	[SerializeField] private TMPro.TextMeshProUGUI gemsAmount;
	[SerializeField] private TMPro.TextMeshProUGUI buyPrice;
	private IAPItem specialPack;

	/// <summary>
	/// Expects a non-null kitty, since its attributes are read first. It returns false for an owned
	/// kitty without changing the panel.
	/// </summary>
	public bool ShowWithKitty(KittyItem kitty)
	{
		// if already owns cat, ignore
        if (PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId)) {
            return false;
        }
		
		description.text = string.Empty;
        this.kitty = kitty;

		// This may be null, in which case OnShow leaves the amounts and price text unchanged.
		specialPack = PurchaseManager.Instance.GetSpecialPackForKitty(kitty.name);

		Show();

        // A persisted timestamp kept separately from the event panel's.
        DataController.Instance.SpecialOfferPanelLastCheckDate.Value = System.DateTime.Now;

        return true;
	}


    protected override void OnShow()
    {
        base.OnShow();

    	// pause cat spawning
        KittySpawner.Instance.PauseSpawnTimer();
        UpdateKittyDetails();

		if(specialPack != null)
		{
			// With "n0", a pack of 5000 coins shows "5,000" in an English culture.
			coinsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetCoinsFromSpecialPack(specialPack.friendlyID).ToString("n0"));
			gemsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetGemsFromSpecialPack(specialPack.friendlyID).ToString("n0"));
			buyPrice.text = MKIAPManager.GetPriceForItem(specialPack.friendlyID);
		}

		MKAnalytics.ReportKittyEvent(string.Format("special_offer_{0}_shown", kitty.name.ToLower()));

    }

    protected override void OnHide()
    {
        base.OnHide();
        
		ClearItems();

		// exit state if shown from manager
		if(HouseController.Instance.StateMachine.IsState(typeof(SpecialOfferState)))
		{
			// SpecialOfferState.Exit moves the machine to ProcessPendingRewardsState.
			HouseController.Instance.StateMachine.GetCurrentState().Exit();
		}

		// resume cat spawning
        KittySpawner.Instance.ResumeSpawnTimer();
    }

	/// <summary>
	/// Rotates each assigned ray by -50 degrees per second using unscaled time, so the spin keeps
	/// going while the game is paused.
	/// </summary>
	private void Update()
	{
		foreach (var r in lightRays)
		{
			if (r != null)
			{
				r.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
			}
		}
	}

    private void UpdateKittyDetails()
    {
        
		if(kitty == null)
		{
			Hide();
			return;
		}

        var attributes = kitty.Attributes;
        
        if (attributes != null)
        {
            kittyName.text = attributes.Name;
            kittyBadge.SetSprite(ManagedSprite.GetParameterWrapper(attributes.rarity));
            kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty));
			description.text = string.Format(Translation.Get("Panels/SpecialCatPanel/Description"), kitty.PopupDescription);

        }
    }

    /// <summary>
    /// Resets both sprites to transparent, so a later showing starts blank until UpdateKittyDetails
    /// sets new ones.
    /// </summary>
    private void ClearItems()
    {
    	kittyBadge.SetSpriteAsTransparent();
        kittyImage.SetSpriteAsTransparent();
    }

	void PlayCoinSound(string item)
	{
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
		// Calling OfferExpired with no kitty marks whichever timed offer the banner holds as
		// shown, and hides this panel and the banner.
		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().SpecialDealBanner.OfferExpired();
	}

	public void OnBuy()
	{
		MKIAPManager.PurchaseItem(specialPack.friendlyID, delegate(string item)
		{
			PlayCoinSound(item);
		}, null, string.Empty, false);

	}

	public void HideIfShowingKitty(KittyItem kitty)
	{
		if(this.kitty == kitty)
			this.Hide();
	}

}
