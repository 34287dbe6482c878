/*
 * Currency shop panel with three tabs, for coins, gems and specials. The tab buttons are created
 * on every show and destroyed on every hide. Callers pick the opening tab through ShowForType or
 * SelectTab, which store selectTab before calling Show. FillTabs uses that value once and resets
 * it to -1, so later plain shows open the coins tab. Bundle purchases are recorded as keys in
 * MKPlayerPrefs, and static helpers decide from purchase state and player level whether the XP
 * doubler can be bought or its offer shown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ShopCurrencyPanel : Panel
{
	/// <summary>
	/// The enum values 0, 1 and 2 double as tab indices. They line up with tabButtons order and
	/// with the coin, gem and specials panel toggles in TabSelected.
	/// </summary>
	public enum ShopCurrencyType
	{
		Coins,
		Gems,
		Specials
	}

	[SerializeField] private TextMeshProUGUI titleBack;
	[SerializeField] private TextMeshProUGUI title;

	[SerializeField, Header("Panels")] private GameObject coinPanel;
	[SerializeField] private GameObject gemPanel;
	[SerializeField] private Transform specialsPanel;

	[SerializeField, Header("Scroll-view content")]
	private StoreTabButton storeTabPrefab;

	[SerializeField] private Transform scrollParent;

	[SerializeField, Header("Buttons")] private ShopCurrencyButton xpDoublerButton;
	[SerializeField] private ShopCurrencyButton purrfectBundleButton;
	[SerializeField] private ShopCurrencyButton megaValueBundleButton;

	private List<StoreTabButton> tabButtons;
	/// <summary>
	/// -1 means no tab has been requested.
	/// </summary>
	private int selectTab = -1;

	public ShopCurrencyButton XPDoublerButton => xpDoublerButton;
	public ShopCurrencyButton PurrfectBundleButton => purrfectBundleButton;
	public ShopCurrencyButton MegaValueBundleButton => megaValueBundleButton;

	public void UpdateIAPBundleCells()
	{
		purrfectBundleButton.gameObject.SetActive(!HasPurchasedBundle(PurchaseManager.Instance.purrfectBundle.friendlyID));
		megaValueBundleButton.gameObject.SetActive(!HasPurchasedBundle(PurchaseManager.Instance.megaValueBundle.friendlyID));
	}

	private const string prefs = "ShopCurrencyPanel_HasShownXPDoublerOffer";
	private const string PurchasedPurrfectBundleKey = "ShopCurrencyPanel_HasPurchasedPurrfectBundle";
	private const string PurchasedMegaValueBundleKey = "ShopCurrencyPanel_HasPurchasedMegaValueBundle";

	public bool HasPurchasedBundle(string iapName)
	{
		if(iapName == PurchaseManager.Instance.purrfectBundle.friendlyID)
		{
			// Only the key's presence is checked, so any stored value counts as purchased.
			return TorvaRa.MKPlayerPrefs.HasKey(PurchasedPurrfectBundleKey);
		}
		else if(iapName == PurchaseManager.Instance.megaValueBundle.friendlyID)
		{
			return TorvaRa.MKPlayerPrefs.HasKey(PurchasedMegaValueBundleKey);
		}
		// Item names other than the two bundles never count as bought bundles.
		return false;
	}

	public void PurchaseBundle(string iapName)
	{
		if(iapName == PurchaseManager.Instance.purrfectBundle.friendlyID)
		{
			purrfectBundleButton.gameObject.SetActive(false);
			TorvaRa.MKPlayerPrefs.SetBool(PurchasedPurrfectBundleKey, true);
			TorvaRa.MKPlayerPrefs.Save(true);
		}
		// This is a separate if rather than else-if, so both bundle ids are compared on every
		// call.
		if(iapName == PurchaseManager.Instance.megaValueBundle.friendlyID)
		{
			megaValueBundleButton.gameObject.SetActive(false);
			TorvaRa.MKPlayerPrefs.SetBool(PurchasedMegaValueBundleKey, true);
			TorvaRa.MKPlayerPrefs.Save(true);
		}
	}

	public static void ShowForType(ShopItemCost.CostTypes type)
	{
		ShopCurrencyPanel panel = PanelManager.Instance.GetPanel<ShopCurrencyPanel>();
		if(panel != null)
		{
			switch(type)
			{
				case ShopItemCost.CostTypes.Coin:
				// Coin and every unlisted cost type open the coins tab, and only Gem opens the
				// gems tab.
				default:
					panel.selectTab = (int)ShopCurrencyType.Coins;
					break;
				case ShopItemCost.CostTypes.Gem:
                    panel.selectTab = (int)ShopCurrencyType.Gems;
					break;
			}
			panel.Show();
		}
	}

	public static void ShowForType(ShopCurrencyType type)
	{
		ShopCurrencyPanel panel = PanelManager.Instance.GetPanel<ShopCurrencyPanel>();
		if(panel == null)
		{
			return;
		}

		panel.selectTab = (int)type;
		panel.Show();
	}

	protected override void OnShow()
	{
        base.OnShow();

		UpdateIAPBundleCells();
		
        FillTabs();
	}

	protected override void OnHide()
	{
		// Tabs are cleared before the base hide runs, and FillTabs rebuilds them on the next show.
		ClearTabs();

        base.OnHide();
    }

	private void ClearTabs()
	{
		// Unity's Destroy takes effect after the frame, so the loop still sees every child. The
		// list is cleared right away.
		foreach(Transform child in scrollParent)
		{
			if(child != null)
			{
				Destroy(child.gameObject);
			}
		}

		tabButtons.Clear();
	}

	private StoreTabButton CreateTabButton(ShopCurrencyType type)
	{
		StoreTabButton tab = Instantiate(storeTabPrefab, scrollParent);
		if(tab == null)
		{
			return null;
		}

		int tabIndex = (int)type;
		// The lambda captures the local tabIndex and tab, so each button reports its own index and
		// instance.
		tab.ConfigureTab(tabIndex, () => TabSelected(tabIndex, tab));
		tabButtons.Add(tab);
		return tab;
	}

	private void FillTabs()
	{
		if(tabButtons == null)
		{
			tabButtons = new List<StoreTabButton>();
		}

		// Creation order must match the enum values, because tabButtons is indexed by tab number
		// below.
		CreateTabButton(ShopCurrencyType.Coins);
		CreateTabButton(ShopCurrencyType.Gems);
		CreateTabButton(ShopCurrencyType.Specials);

		// Select the last-selected tab, or fallback on the first in list
		if(selectTab != -1)
		{
			// selectTab must lie in 0–2 here. It is reset after use so the request applies to one
			// show only.
			TabSelected(selectTab, tabButtons[selectTab]);
			selectTab = -1;
		}
		else
		{
			TabSelected(0, tabButtons[0]);
		}
	}

	public void SelectTab(int index)
	{
		selectTab = index;
		Show();
	}

	private void TabSelected(int index, StoreTabButton button)
	{
		// Deselect all tabs first
		foreach(StoreTabButton tab in tabButtons)
		{
			tab.Deselect();
		}

		button.Select();

		// Exactly one content panel is left active: index 0 for coins, 1 for gems, 2 for specials.
		if(coinPanel != null)
		{
			coinPanel.SetActive(index == 0);
		}

		if(gemPanel != null)
		{
			gemPanel.SetActive(index == 1);
		}

		if(specialsPanel != null)
		{
			specialsPanel.gameObject.SetActive(index == 2);
		}

		string tabTitle = GetTabTitle(index);
		titleBack.text = title.text = tabTitle;
		
		// XP doubler availability is recomputed on every tab switch.
		xpDoublerButton.Interactable = CanUnlockXPDoubler();
	}

	private string GetTabTitle(int index)
	{
		if(index == 2)
		{
			return Translation.Get("Panels/Common/Term/Specials");
		}

		// Passes true for the gems tab (index 1) and false for the coins tab (index 0).
		return Utils.IconAndText.CurrencyText(index != 0, true);
	}

	public static bool CanUnlockXPDoubler()
	{
		// True only if the doubler is not bought and the level has reached the unlock level. With
		// an unlock level of 10, level 10 returns true and level 9 returns false.
		return !TorvaRa.MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID) && !(PlayerLevel.Instance.Level < PlayerDataManager.Instance.IAP.XPDoublerLevelUnlock);
	}

	public static bool CanShowXPDoublerOffer()
	{
		// Also requires the offer key to be absent, so once that key exists this returns false. It
		// checks the popup offer level rather than the unlock level.
		return !TorvaRa.MKPlayerPrefs.HasKey(prefs) && !TorvaRa.MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID) && !(PlayerLevel.Instance.Level < PlayerDataManager.Instance.IAP.XPDoublerPopupOfferLevel);
	}
}
