/*
 * Drives MKIAPManager through one item bought twice. A listener logs each purchase event as a
 * string, and the test waits until the log holds "initialized". A first purchase is refused. Once
 * StandInStore marks the item purchased, a second purchase succeeds. StandInStore's purchases are
 * cleared at both start and end, so earlier or later tests do not change the outcome.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Framework
{
	public class MKIAPManagerTests : FrameworkTest
	{
		/// <summary>
		/// Each callback adds one short string, so the test checks which events fired with a plain
		/// Contains on the list.
		/// </summary>
		private class PurchaseLog : List<string>, IPurchaseEventsListener
		{
			public void OnPurchasesInitialized() { Add("initialized"); }
			public void OnPurchaseStart(string itemName) { Add("start " + itemName); }
			public void OnPurchaseSuccess(string itemName) { Add("success " + itemName); }
			public void OnPurchaseFailure(string itemName, PurchaseFailureReason reason) { Add("failure " + itemName); }
			public void OnRestoreStart() { Add("restore"); }
			public void OnPurchasesRestored(bool success, int restoreCount) { Add("restored " + restoreCount); }
		}

		[Fact]
		public void APurchaseIsRefusedUntilPaid()
		{
			StandInStore.ClearPurchasesForTest();
			var log = new PurchaseLog();
			MKIAPManager.RegisterListener(log);
			MKIAPManager.ReadyAndProcessPendingPurchases();
			MKIAPManager.HasPurchasedItem("framework.pack");
			Assert.True(EngineHost.RunUntil(() => log.Contains("initialized"), 5f));

			// outcome stays null until one of the two callbacks runs, which is what RunUntil polls
			// for; it is reset before the second purchase for the same reason.
			string outcome = null;
			MKIAPManager.PurchaseItem("framework.pack", id => outcome = "paid", id => outcome = "refused");
			Assert.True(EngineHost.RunUntil(() => outcome != null, 5f));
			Assert.Equal("refused", outcome);
			Assert.Contains("failure framework.pack", log);
			Assert.False(MKIAPManager.HasPurchasedItem("framework.pack"));

			// Once the test's own call has paid for it, the same purchase goes through.
			StandInStore.SetPurchasedForTest("framework.pack");
			outcome = null;
			MKIAPManager.PurchaseItem("framework.pack", id => outcome = "paid", id => outcome = "refused");
			Assert.True(EngineHost.RunUntil(() => outcome != null, 5f));
			Assert.Equal("paid", outcome);
			Assert.True(MKIAPManager.HasPurchasedItem("framework.pack"));

			// The manager's calls are static, so the listener is removed and purchases are cleared
			// again to leave nothing behind for later tests.
			MKIAPManager.UnregisterListener(log);
			StandInStore.ClearPurchasesForTest();
		}
	}
}
