// Stand-in for the ad service behind MKAdManager: no ad network is served here, so no ad is ever available,
// unless a test's own call makes one available.
using System;

namespace TorvaRa
{
	public static class MKAdManager
	{
		private static bool adAvailableForTest;

		public static bool AdsEnabled { get; set; } = true;

		/// <summary>
		/// Test hook only: nothing in the program calls it. While set, an ad is available and ShowAd finishes it.
		/// </summary>
		public static void SetAdAvailableForTest(bool available)
		{
			adAvailableForTest = available;
		}

		public static bool AdAvailable()
		{
			return adAvailableForTest;
		}

		/// <summary>
		/// Reports onFinished when an ad is available, else onFailed.
		/// </summary>
		public static void ShowAd(string placementId, Action onFinished, Action<string> onFailed)
		{
			if (AdAvailable())
			{
				if (onFinished != null)
					onFinished();
			}
			else if (onFailed != null)
				onFailed("No ad available for placement " + placementId);
		}
	}
}
