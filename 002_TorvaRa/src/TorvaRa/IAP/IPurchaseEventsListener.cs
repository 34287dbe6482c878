/*
 * Receives MKIAPManager's store events: setup, each purchase's start and outcome, the start of a
 * restore and its count.
 */
using UnityEngine.Purchasing;

namespace TorvaRa
{
	public interface IPurchaseEventsListener
	{
		void OnPurchasesInitialized();
		void OnPurchaseStart(string itemName);
		void OnPurchaseSuccess(string itemName);
		void OnPurchaseFailure(string itemName, PurchaseFailureReason reason);
		void OnRestoreStart();
		void OnPurchasesRestored(bool success, int restoreCount);
	}
}
