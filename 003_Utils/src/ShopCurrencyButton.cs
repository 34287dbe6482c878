/*
 * Shop cell for one IAP item. On Start it fills the amount text according to currency type, sets
 * the store price and updates the purchased and price visibility. UpdatePurchaseInfo is public, so
 * it can be run again after a purchase. OnPurchaseItem starts the purchase and passes a sound
 * callback chosen by currency type.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using static ShopCurrencyPanel;

public class ShopCurrencyButton : KittyButton
{
	[SerializeField] private IAPItem item;
	[SerializeField] private TextMeshProUGUI description;
	[SerializeField] private Transform priceContainer;
	[SerializeField] private TextMeshProUGUI price;

	[SerializeField] private Transform purchased;
	[SerializeField] private Transform locked;

	[SerializeField] private ShopCurrencyType currencyType;
	
	private const string SpecialsFormat = "{0} {1}\n{2} {3}"; // {0} => Gem number, {1} => "Gems", {2} => Coin number, {3} => "Coins"

	private void Start()
	{
		if(item != null)
		{
			description.text = GetAmount();
			price.text = MKIAPManager.GetPriceForItem(item.friendlyID);

			UpdatePurchaseInfo(MKIAPManager.HasPurchasedItem(item.friendlyID));
		}
	}

	/// <summary>
	/// Called when a purchase has been completed, informing this cell to update the appropriate info.
	/// </summary>
	public void UpdatePurchaseInfo(bool hasPurchased)
	{
		if(purchased != null)
		{
			purchased.gameObject.SetActive(hasPurchased);
		}

		if(priceContainer != null)
		{
			priceContainer.gameObject.SetActive(!hasPurchased);
		}

		// Only the XP doubler cell toggles its locked overlay. With an unlock level of 5, for
		// example, the overlay shows at player level 4 and hides at level 5.
		if(item.friendlyID == PurchaseManager.Instance.xpDoubler.friendlyID)
		{
			if(locked != null)
			{
				locked.gameObject.SetActive(PlayerLevel.Instance.Level < PlayerDataManager.Instance.IAP.XPDoublerLevelUnlock);
			}
		}
	}

	private string GetAmount()
	{
		if(item == null)
		{
			return string.Empty;
		}

		switch(currencyType)
		{
			case ShopCurrencyType.Coins:
				// "n0" adds group separators and drops decimals in the current culture, so 12500
				// becomes "12,500" in en-US.
				return string.Format("{0}", PurchaseManager.Instance.GetCoinAmounts(item.friendlyID).ToString("n0"));
			case ShopCurrencyType.Gems:
				return string.Format("{0}", PurchaseManager.Instance.GetGemAmounts(item.friendlyID).ToString("n0"));
			case ShopCurrencyType.Specials:
				// Special packs list both currencies, filled into SpecialsFormat with the
				// translated currency names.
				string gemsString = Translation.Get("Panels/Common/Currency/Gems");
				int gemAmount = PurchaseManager.Instance.GetGemsFromSpecialPack(item.friendlyID);
				string coinsString = Translation.Get("Panels/Common/Currency/Coins");
				int coinAmount = PurchaseManager.Instance.GetCoinsFromSpecialPack(item.friendlyID);

				return string.Format(SpecialsFormat, gemAmount.ToString("n0"), gemsString, coinAmount.ToString("n0"), coinsString);
		}

		// Fallback for a currencyType outside the three cases.
		return string.Empty;
	}

	/// <summary>
	/// Passed as the purchase callback for coin items.
	/// </summary>
	private void PlayCoinSound(string item)
	{
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds, false);
	}

	private void PlayGemSound(string item)
	{
		MKAudioManager.Play("buy with gem", Utils.SoundLibraries.Sounds, false);
	}

	public void OnPurchaseItem()
	{
		if(item == null)
		{
			return;
		}

		switch(currencyType)
		{
			case ShopCurrencyType.Coins:
				MKIAPManager.PurchaseItem(item.friendlyID, PlayCoinSound, null);
				break;
			case ShopCurrencyType.Gems:
			// Special packs share the gem purchase sound.
			case ShopCurrencyType.Specials:
				MKIAPManager.PurchaseItem(item.friendlyID, PlayGemSound, null);
				break;
		}
	}
}
