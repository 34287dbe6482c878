using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace TorvaRa
{
	/// <summary>
	/// Buys and restores the game's products (by IAPItem.friendlyID) through Unity IAP and tells the
	/// registered listeners. The store learns of a product the first time the game names it (a purchase of a product
	/// it does not know yet starts once it is set up again with it); purchases the store completes before
	/// ReadyAndProcessPendingPurchases wait until then.
	/// </summary>
	public static class MKIAPManager
	{
		private static readonly List<IPurchaseEventsListener> listeners = new List<IPurchaseEventsListener>();
		private static readonly HashSet<string> productIds = new HashSet<string>();
		private static readonly HashSet<string> consumables = new HashSet<string>();
		private static readonly Dictionary<string, Action<string>[]> callbacks = new Dictionary<string, Action<string>[]>();
		private static readonly List<Product> pendingPurchases = new List<Product>();
		private static readonly StoreListener storeListener = new StoreListener();
		private static IStoreController store;
		private static bool ready;
		private static string purchaseOnInitialized;

		public static void RegisterListener(IPurchaseEventsListener listener)
		{
			if (!listeners.Contains(listener))
				listeners.Add(listener);
		}

		public static void UnregisterListener(IPurchaseEventsListener listener)
		{
			listeners.Remove(listener);
		}

		public static void ReadyAndProcessPendingPurchases()
		{
			ready = true;
			if (store == null)
				InitializeStore();
			foreach (Product product in pendingPurchases.ToArray())
			{
				pendingPurchases.Remove(product);
				PurchaseSucceeded(product.definition.id);
				store.ConfirmPendingPurchase(product);
			}
		}

		/// <summary>
		/// onSuccess or onFailure is called with the friendlyID when the store answers. The source and whether
		/// the product is consumable go to analytics.
		/// </summary>
		public static void PurchaseItem(string friendlyID, Action<string> onSuccess = null, Action<string> onFailure = null, string source = "", bool consumable = true)
		{
			MKAnalytics.ReportKittyEvent("iap_purchase_start", new Dictionary<string, object> { { "item", friendlyID }, { "source", source }, { "consumable", consumable } });
			callbacks[friendlyID] = new[] { onSuccess, onFailure };
			foreach (IPurchaseEventsListener listener in listeners.ToArray())
				listener.OnPurchaseStart(friendlyID);
			Product product = GetProduct(friendlyID);
			if (product == null)
				purchaseOnInitialized = friendlyID;
			else
				store.InitiatePurchase(product);
		}

		/// <summary>
		/// Called by each consumable IAPItem as it loads: the store uses such a product up when it is bought, and a
		/// restore leaves it out.
		/// </summary>
		public static void RegisterConsumable(string friendlyID)
		{
			consumables.Add(friendlyID);
		}

		/// <summary>
		/// True when the store holds a receipt for the product.
		/// </summary>
		public static bool HasPurchasedItem(string friendlyID)
		{
			Product product = GetProduct(friendlyID);
			return product != null && product.hasReceipt;
		}

		/// <summary>
		/// The store's price text, or empty while the store does not know the product.
		/// </summary>
		public static string GetPriceForItem(string friendlyID)
		{
			Product product = GetProduct(friendlyID);
			return product == null ? string.Empty : product.metadata.localizedPriceString;
		}

		/// <summary>
		/// Grants again every non-consumable product the store holds a receipt for.
		/// </summary>
		public static void RestorePurchases()
		{
			foreach (IPurchaseEventsListener listener in listeners.ToArray())
				listener.OnRestoreStart();
			int restored = 0;
			if (store != null)
			{
				foreach (Product product in store.products.all)
				{
					if (product.hasReceipt && product.definition.type != ProductType.Consumable)
					{
						restored++;
						PurchaseSucceeded(product.definition.id);
					}
				}
			}
			foreach (IPurchaseEventsListener listener in listeners.ToArray())
				listener.OnPurchasesRestored(store != null, restored);
		}

		private static Product GetProduct(string friendlyID)
		{
			// A product new to the store needs the store set up again with it.
			if (productIds.Add(friendlyID))
				InitializeStore();
			return store == null ? null : store.products.WithID(friendlyID);
		}

		// A product not registered consumable is kept as non-consumable, so its receipt stays with the store.
		private static void InitializeStore()
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (string id in productIds)
				builder.AddProduct(id, consumables.Contains(id) ? ProductType.Consumable : ProductType.NonConsumable);
			UnityPurchasing.Initialize(storeListener, builder);
		}

		private static void PurchaseSucceeded(string friendlyID)
		{
			foreach (IPurchaseEventsListener listener in listeners.ToArray())
				listener.OnPurchaseSuccess(friendlyID);
			Action<string>[] then;
			if (callbacks.TryGetValue(friendlyID, out then) && callbacks.Remove(friendlyID) && then[0] != null)
				then[0](friendlyID);
		}

		private static void PurchaseFailed(string friendlyID, PurchaseFailureReason reason)
		{
			MKLog.LogError("[MKIAPManager] Purchase of " + friendlyID + " failed: " + reason);
			foreach (IPurchaseEventsListener listener in listeners.ToArray())
				listener.OnPurchaseFailure(friendlyID, reason);
			Action<string>[] then;
			if (callbacks.TryGetValue(friendlyID, out then) && callbacks.Remove(friendlyID) && then[1] != null)
				then[1](friendlyID);
		}

		private class StoreListener : IStoreListener
		{
			public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
			{
				store = controller;
				foreach (IPurchaseEventsListener listener in listeners.ToArray())
					listener.OnPurchasesInitialized();
				Product waiting = purchaseOnInitialized == null ? null : controller.products.WithID(purchaseOnInitialized);
				if (waiting != null)
				{
					purchaseOnInitialized = null;
					controller.InitiatePurchase(waiting);
				}
			}

			public void OnInitializeFailed(InitializationFailureReason error)
			{
				MKLog.LogError("[MKIAPManager] Store unavailable: " + error);
				string waiting = purchaseOnInitialized;
				purchaseOnInitialized = null;
				if (waiting != null)
					PurchaseFailed(waiting, PurchaseFailureReason.PurchasingUnavailable);
			}

			public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
			{
				if (!ready)
				{
					pendingPurchases.Add(purchaseEvent.purchasedProduct);
					return PurchaseProcessingResult.Pending;
				}
				PurchaseSucceeded(purchaseEvent.purchasedProduct.definition.id);
				return PurchaseProcessingResult.Complete;
			}

			public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
			{
				PurchaseFailed(product.definition.id, failureReason);
			}
		}
	}
}
