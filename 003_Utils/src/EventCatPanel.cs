/*
 * Shows a purchasable special-event offer for a kitty the player does not own yet. ShowWithKitty
 * picks the first configured package that contains the kitty and hides every package badge. It
 * then themes the panel from the current special event, shows the matching badge, and only after
 * that opens the panel through Show. Show triggers OnShow, which fills in the kitty details and
 * pack amounts and pauses kitty spawning. OnHide reverses this: it clears the badge sprite, leaves
 * SpecialOfferState if the house state machine is in it, and resumes spawning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class EventCatPanel : Panel
{
	/// <summary>
	/// The kitty currently offered. HideIfShowingKitty compares against it by reference. It is
	/// assigned before the ownership check, so even a rejected kitty replaces the previous one.
	/// </summary>
	[Header("Kitty details")] private KittyItem kitty;

	private ShopItem item;

	[SerializeField] private ManagedImage kittyBadge;
	[SerializeField] private TMPro.TextMeshProUGUI kittyName;
	[SerializeField] private TMPro.TextMeshProUGUI description;
	[SerializeField] private Image[] lightRays = null;

	[Header("IAP")] [SerializeField] private TMPro.TextMeshProUGUI coinsAmount;

	[SerializeField] private TMPro.TextMeshProUGUI gemsAmount;

	[SerializeField] private TMPro.TextMeshProUGUI buyPrice;

	/// <summary>
	/// Looked up by kitty name in ShowWithKitty, and only when a badge was shown, so it can still
	/// hold the pack from an earlier call. OnShow skips the amounts and price while it is null.
	/// </summary>
	private IAPItem eventPack;
	
	[Header("Special Event")] [SerializeField] private TMPro.TextMeshProUGUI titleBackText;

	[SerializeField] private TMPro.TextMeshProUGUI titleFrontText;

	[SerializeField] private Image panelBackground;

	/// <summary>
	/// Pairs a package asset with the badge that lists that package's contents inside this panel.
	/// </summary>
	[Serializable]
	public class SpecialOfferPackageConfigurer
	{
		[SerializeField] private SpecialOfferPackage specialOfferPackage;
		[SerializeField] private EventCatPanelPackageDisplayer badgePrefab;

		public SpecialOfferPackage SpecialOfferPackage {get{return specialOfferPackage;}}

		public EventCatPanelPackageDisplayer BadgePrefab {get{return badgePrefab;}}

		public bool ContainsKitty(KittyItem kitty)
		{
			return specialOfferPackage.ContainsKitty(kitty);	
		}

		/// <summary>
		/// Returns false when no badge is assigned, telling the caller nothing could be displayed.
		/// Otherwise the badge is toggled first and then, when showing, filled with the package's
		/// kitties, shop items and hat items.
		/// </summary>
		public bool Show(bool show)
		{
			if(badgePrefab == null)
				return false;
			badgePrefab.Show(show);
			if (show)
			{
				badgePrefab.Configure(specialOfferPackage.KittyItems, specialOfferPackage.ShopItems, specialOfferPackage.ShopHatItems);
			}
			return true;
		}
	}

	[SerializeField]
	private List<SpecialOfferPackageConfigurer> specialOfferItems;

	/// <summary>
	/// Lazily creates an empty list, so the loops and lookups never see null when nothing was
	/// assigned in the inspector.
	/// </summary>
	private List<SpecialOfferPackageConfigurer> SpecialOfferItems
	{
		get
		{
			if (specialOfferItems == null)
			{
				specialOfferItems = new List<SpecialOfferPackageConfigurer>();
			}

			return specialOfferItems;
		}
	}

	/// <summary>
	/// Returns the first entry in list order whose package contains the kitty, or null. If two
	/// packages hold the same kitty, the earlier one wins.
	/// </summary>
	private SpecialOfferPackageConfigurer FindSpecialOfferPackage(KittyItem kitty)
	{
		return SpecialOfferItems.FirstOrDefault(x => x.ContainsKitty(kitty));
	}

	[SerializeField]
	private List<ThemeUIGroup> themesUIGroups;

	private List<ThemeUIGroup> ThemesUIGroups
	{
		get
		{
			if (themesUIGroups == null)
			{
				themesUIGroups = new List<ThemeUIGroup>();
			}

			return themesUIGroups;
		}
	}

	/// <summary>
	/// Returns true only when the panel was actually opened. A null or already owned kitty returns
	/// false before any UI is touched.
	/// </summary>
	public bool ShowWithKitty(KittyItem kitty)
	{
		this.kitty = kitty;

		if (kitty == null || PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
		{
			return false;
		}

		description.text = string.Empty;
		this.kitty = kitty;

		// Hides every badge first, so a badge left over from an earlier kitty does not stay
		// visible next to the new one.
		foreach (var s in SpecialOfferItems)
		{
			s.Show(false);
		}

		bool shown = false;
		var specialOfferPackage = FindSpecialOfferPackage(kitty);
		if (specialOfferPackage == null)
		{
			return false;
		}

		// Theme and activation happen before the badge is shown. If the package has no badge, the
		// object is deactivated again below and the panel never opens.
		UpdateThemeUI(SpecialEventManager.CurrentSpecialEvent);
		gameObject.SetActive(true);
		shown = specialOfferPackage.Show(true);

		if (shown)
		{
			eventPack = PurchaseManager.Instance.GetSpecialPackForKitty(kitty.name);

			Show();

			// Persists the time this event offer was last shown.
			DataController.Instance.SpecialEventOfferPanelLastCheckDate.Value = System.DateTime.Now;
		}
		else
		{
			gameObject.SetActive(false);
		}

		return shown;
	}


	protected override void OnShow()
	{
		base.OnShow();

		// pause cat spawning
		KittySpawner.Instance.PauseSpawnTimer();
		UpdateKittyDetails();

		if (eventPack != null)
		{
			// "n0" formats with group separators and no decimals. For example, 12500 becomes
			// "12,500" in an English culture.
			coinsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetCoinsFromSpecialPack(eventPack.friendlyID).ToString("n0"));
			gemsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetGemsFromSpecialPack(eventPack.friendlyID).ToString("n0"));
			buyPrice.text = MKIAPManager.GetPriceForItem(eventPack.friendlyID);
		}

		if (kitty != null)
		{
			// The event name uses the lowercased kitty name, so a kitty named "Kola" gives
			// "special_offer_kola_shown".
			MKAnalytics.ReportKittyEvent(string.Format("special_offer_{0}_shown", kitty.name.ToLower()));
		}
	}

	protected override void OnHide()
	{
		base.OnHide();

		ClearItems();

		// exit state if shown from manager
		if (HouseController.Instance.StateMachine.IsState(typeof(SpecialOfferState)))
		{
			// SpecialOfferState.Exit switches the machine to ProcessPendingRewardsState.
			HouseController.Instance.StateMachine.GetCurrentState().Exit();
		}

		// resume cat spawning
		KittySpawner.Instance.ResumeSpawnTimer();
	}

	/// <summary>
	/// Rotates each assigned ray by -50 degrees per second around z. It uses unscaled time, so the
	/// spin keeps going while the time scale is zero.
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

	/// <summary>
	/// Hides the panel when there is no kitty. Otherwise it sets the rarity badge and inserts the
	/// kitty's popup description into the translated template.
	/// </summary>
	private void UpdateKittyDetails()
	{
		if (kitty == null)
		{
			Hide();
			return;
		}

		var attributes = kitty.Attributes;

		if (attributes != null)
		{
			kittyBadge.SetSprite(ManagedSprite.GetParameterWrapper(attributes.rarity));
			description.text = string.Format(Translation.Get("Panels/SpecialCatPanel/Description"), kitty.PopupDescription);
		}
	}

	private void ClearItems()
	{
		if (kittyBadge != null)
		{
			kittyBadge.SetSpriteAsTransparent();
		}
	}

	void PlayCoinSound(string item)
	{
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
		// Expiring the HUD event banner hides this panel and deactivates the banner.
		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().EventDealBanner.OfferExpired();
	}

	/// <summary>
	/// Closes the candy store panel first, then starts the purchase. The delegate handed to the
	/// purchase call plays the coin sound and expires the HUD banner.
	/// </summary>
	public void OnBuy()
	{
		Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().Hide();
		MKIAPManager.PurchaseItem(eventPack.friendlyID, delegate (string item)
		{
			PlayCoinSound(item);
		}, null, string.Empty, false);
	}

	public void HideIfShowingKitty(KittyItem kitty)
	{
		if (this.kitty == kitty)
			this.Hide();
	}

	/// <summary>
	/// The title is set only for a non-null event. The background material and theme groups are
	/// updated even for null, leaving those helpers to handle the no-event case.
	/// </summary>
	private void UpdateThemeUI(SpecialEvent specialEvent)
	{
		if (specialEvent != null)
		{
			SetTitle(Translation.Get("SpecialEvents/{0}/SpecialOfferPanel/Title", specialEvent.name));
		}
		SpecialEventTheme.SetImageMaterial(panelBackground, specialEvent);
		ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
	}

	/// <summary>
	/// Writes the same string to the back and front text layers. It returns early on an empty
	/// translation or a missing text field, which leaves the previous title in place.
	/// </summary>
	private void SetTitle(string text)
	{
		if (string.IsNullOrEmpty(text) || titleBackText == null || titleFrontText == null)
		{
			return;
		}

		titleBackText.text = text;
		titleFrontText.text = text;
	}
}
