/*
 * A HUD banner for two timed kitty offers, Tipple and Kola, each with its own persisted target
 * date and shown flag. ShowOffer rejects owned kitties and offers already marked shown. On first
 * display it sets the target date to now plus the configured hours, then activates the banner and
 * loads the thumbnail. Update redraws the remaining time every frame and expires the offer once
 * that time turns negative. OfferExpired sets the matching flag, so ShowOffer refuses that kitty
 * from then on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class SpecialDealBanner : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI timeLeft;
    [SerializeField] private Image lightRays;
	[SerializeField] private ManagedImage catImage;

	public bool LockForFtu{get;set;}

	private KittyItem kitty;

	/// <summary>
	/// The two offers are identified by an exact, case-sensitive name match.
	/// </summary>
	private bool IsTipple { get { return kitty != null && kitty.name == "Tipple"; } }
	private bool IsKola { get { return kitty != null && kitty.name == "Kola"; } }

	public bool ShowOffer(KittyItem kitty)
	{
		this.kitty = kitty;
        if (kitty == null || PlayerKitties.Instance.ContainsKittyId(kitty.Attributes.catId))
        {
            gameObject.SetActive(false);
            return false;
        }
		if((bool)DataController.Instance.HasShownSpecialCatTippleOffer && IsTipple)
		{
			gameObject.SetActive(false);
			return false;
		}
		if((bool)DataController.Instance.HasShownSpecialCatKolaOffer && IsKola)
		{
			gameObject.SetActive(false);
			return false;
		}

		// The target date is only set while it is still MinValue. For example, a 48 hour duration
		// sets it to now plus 48 hours, and later calls keep that date so reopening does not
		// restart the countdown.
		if(DataController.Instance.SpecialCatTippleOfferTargetDate.Value == System.DateTime.MinValue && IsTipple)
		{
			DataController.Instance.SpecialCatTippleOfferTargetDate.Value = System.DateTime.Now.AddHours(PlayerDataManager.Instance.IAP.SpecialTippleOfferDuration);
		}
		if(DataController.Instance.SpecialCatKolaOfferTargetDate.Value == System.DateTime.MinValue && IsKola)
		{
			DataController.Instance.SpecialCatKolaOfferTargetDate.Value = System.DateTime.Now.AddHours(PlayerDataManager.Instance.IAP.SpecialKolaOfferDuration);
		}

		gameObject.SetActive(true);

		StartCoroutine(ShowCatSprite());

		return true;
	}

	/// <summary>
	/// Skips reloading when the current sprite name equals the catId plus "-thumb"; for example,
	/// catId 12 gives "12-thumb". Otherwise it waits until the end of the frame, then sets the
	/// thumbnail with the transparent sprite passed as an argument.
	/// </summary>
	IEnumerator ShowCatSprite()
	{
		// Check if sprite already shown
		if(catImage.sprite != null && string.Format("{0}{1}", kitty.Attributes.catId, "-thumb") == catImage.sprite.name)
		{
			yield break;
		}

		yield return new WaitForEndOfFrame();

		catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
		catImage.preserveAspect = true;
	}

	/// <summary>
	/// Zero still shows a countdown. Only negative time expires the offer.
	/// </summary>
	void ElapsedTimeCheck(System.TimeSpan elapsedTime)
	{
		if (elapsedTime.TotalHours >= 0)
		{
			timeLeft.text = Utils.Date.TimeFormat(elapsedTime);	
		}
		else
		{
			OfferExpired();
		}
	}

	void Update()
	{
		if (lightRays != null)
			lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);

		// Only the offer matching the shown kitty is checked, and an unset target date means no
		// countdown is shown.
		if (IsTipple && DataController.Instance.SpecialCatTippleOfferTargetDate.Value > System.DateTime.MinValue)
		{
			ElapsedTimeCheck(DataController.Instance.SpecialCatTippleOfferTargetDate.Value - System.DateTime.Now);
		}
		if (IsKola && DataController.Instance.SpecialCatKolaOfferTargetDate.Value > System.DateTime.MinValue)
		{
			ElapsedTimeCheck(DataController.Instance.SpecialCatKolaOfferTargetDate.Value - System.DateTime.Now);
		}
	}

	/// <summary>
	/// With no kitty, the flag of the banner's current offer is set. With a kitty, the flag is set
	/// only if it matches the manager's Tipple or Kola. The panel and banner are hidden in every
	/// case.
	/// </summary>
	public void OfferExpired(KittyItem kitty = null)
	{
		Singleton<PanelManager>.Instance.GetPanel<SpecialCatPanel>().Hide();
		if(IsTipple)
		{
			if(kitty == null || kitty == KittyManager.Instance.Tipple)
			{
				DataController.Instance.HasShownSpecialCatTippleOffer.Value = true;
			}
		}
		if(IsKola)
		{
			if(kitty == null || kitty == KittyManager.Instance.Kola)
			{
				DataController.Instance.HasShownSpecialCatKolaOffer.Value = true;
			}
		}
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Ignored without a kitty or while the tutorial lock is set.
	/// </summary>
	public void OnSelect()
	{
        if (kitty == null )
            return;

        // FTU
		if(LockForFtu)
		{
			return;
		}
		Singleton<PanelManager>.Instance.GetPanel<SpecialCatPanel>().ShowWithKitty(kitty);
		
		return;
	}
}
