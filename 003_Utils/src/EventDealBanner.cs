/*
 * A HUD banner that counts down to the end of the current special event and opens EventCatPanel
 * for the offered kitty when selected. ShowSpecialEventOffer activates the banner only for an
 * unowned kitty covered by one of its configured packages, and shows that package's badge. Update
 * polls the event about twice a second and calls OfferExpired once the remaining time turns
 * negative, which hides both the panel and the banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class EventDealBanner : MonoBehaviour
{
	[SerializeField] private TMPro.TextMeshProUGUI timeLeft;
	private SpecialEvent currentSpecialEvent;

	/// <summary>
	/// While true, OnSelect ignores selections.
	/// </summary>
	public bool LockForFtu { get; set; }

	private KittyItem kitty;
	
	/// <summary>
	/// Unscaled seconds accumulated since the last event check.
	/// </summary>
	private float specialEventTimer;

	[Serializable]
	public class SpecialOfferPackageConfigurer
	{
		[SerializeField] private SpecialOfferPackage specialOfferPackage;
		[SerializeField] private EventDealBannerItemsBadge badgePrefab;

		public SpecialOfferPackage SpecialOfferPackage {get{return specialOfferPackage;}}

		public EventDealBannerItemsBadge BadgePrefab {get{return badgePrefab;}}

		public bool ContainsKitty(KittyItem kitty)
		{
			return specialOfferPackage.ContainsKitty(kitty);
		}

		/// <summary>
		/// Unlike the panel's version, this configures the badge before toggling its visibility.
		/// </summary>
		public bool Show(bool show)
		{
			if(badgePrefab == null)
				return false;
			
			if (show)
			{
				badgePrefab.Configure(specialOfferPackage.KittyItems, specialOfferPackage.ShopItems, specialOfferPackage.ShopHatItems);
			}
			badgePrefab.Show(show);

			return true;
		}
	}
	
	[SerializeField]
	private List<SpecialOfferPackageConfigurer> specialOfferItems;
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
    
    private SpecialOfferPackageConfigurer FindSpecialOfferPackage(KittyItem kitty)
    {
	    return SpecialOfferItems.FirstOrDefault(x => x.ContainsKitty(kitty));
    }

	public bool ShowSpecialEventOffer(KittyItem kitty)
	{
		this.kitty = kitty;
		if (kitty == null || PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
		{
			gameObject.SetActive(false);
			return false;
		}
		
		// Hides all badges before showing the matching one, so only one badge is ever left
		// visible.
		foreach (var s in SpecialOfferItems)
		{
			s.Show(false);
		}

		var specialOfferPackage = FindSpecialOfferPackage(kitty);
		if (specialOfferPackage == null)
		{
			gameObject.SetActive(false);
			return false;
		}

		gameObject.SetActive(true);

		return specialOfferPackage.Show(true);
	}

	private void ElapsedTimeCheck(TimeSpan elapsedTime)
	{
		// Zero still counts as time left, so the exact end time shows a zero countdown. Only
		// negative time expires the offer.
		if (elapsedTime.TotalHours >= 0)
		{
			timeLeft.text = Utils.Date.TimeFormat(elapsedTime);
		}
		else
		{
			OfferExpired();
		}
	}

	private void Update()
	{
		// The timer grows by unscaled delta until it reaches 0.5 seconds, then the event is
		// checked and the timer resets to 0. Events whose EndDate is MinValue are skipped.
		if (specialEventTimer >= 0.5f)
		{
			currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
			if (currentSpecialEvent != null && currentSpecialEvent.EndDate > DateTime.MinValue)
			{
				ElapsedTimeCheck(currentSpecialEvent.TimeRemaining());
			}

			specialEventTimer = 0;
		}
		else
		{
			specialEventTimer += Time.unscaledDeltaTime;
		}
	}

	/// <summary>
	/// Called after a purchase from EventCatPanel and by the countdown.
	/// </summary>
	public void OfferExpired(KittyItem kitty = null)
	{
		Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>().Hide();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Does nothing without an offered kitty or while the tutorial lock is set.
	/// </summary>
	public void OnSelect()
	{
		if (kitty == null)
			return;

		// FTU
		if (LockForFtu)
		{
			return;
		}

		Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>().ShowWithKitty(kitty);

		return;
	}
}
