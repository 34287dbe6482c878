/*
 * Panel offering two ways to force a cat visit from KittySpawner: spending GemCost gems or
 * watching a rewarded ad. Both paths end in ProcessAction, which hides the panel and then triggers
 * the visit.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class WatchAdPanel : Panel {
	#region references
	[SerializeField] private KittyButton hurryButton;
	[SerializeField] private KittyButton watchButton;
	#endregion references

	private const int GemCost = 30;

	protected override void OnShow() {
		base.OnShow();

		// Buttons are set when the panel shows: hurry needs 30 spendable gems, and watch needs ads
		// enabled with an ad available.
		bool hasRewardedAd = MKAdManager.AdsEnabled && MKAdManager.AdAvailable();

		//HurryButton
		hurryButton.Interactable = PlayerCurrency.Instance.CanSpendGems(GemCost);

		//WatchButton
		watchButton.Interactable = hasRewardedAd;
	}

	protected override void OnHide() {
		base.OnHide();
	}

	public void OnHurry() {
		//Spend Gems
		if (PlayerCurrency.Instance.CanSpendGems(GemCost)) {
			// Gems are checked again at press time, and the visit is triggered before they are
			// spent.
			ProcessAction();

			PlayerCurrency.Instance.SpendGems(GemCost, string.Empty, "watchAdGems");
		} else {
			MKLog.Log("Not enough gems");
		}
	}

	public void OnWatch() {
		//Watch Ad
		MKAdManager.ShowAd(Utils.AdPlacementIds.Default,
			() => {
				// Only the success callback triggers the visit; a failure is logged and the panel
				// stays open.
				ProcessAction();
			},
			(string obj) => {
				Debug.LogError(string.Format("Ad failed: {0}", obj));
			}
		);
	}

	private void ProcessAction() {
		Hide();

		KittySpawner.Instance.ForceCatVisit();
	}
}
