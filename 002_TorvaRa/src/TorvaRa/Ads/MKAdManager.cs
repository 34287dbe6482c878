// Stand-in for the ad service behind MKAdManager: no ad network is served here, so no ad is ever available.
using System;

namespace TorvaRa
{
	public static class MKAdManager
	{
		public static bool AdsEnabled { get; set; } = true;

		public static bool AdAvailable()
		{
			return false;
		}

		/// <summary>
		/// Reports onFailed, as no ad can be shown.
		/// </summary>
		public static void ShowAd(string placementId, Action onFinished, Action<string> onFailed)
		{
			if (onFailed != null)
				onFailed("No ad available for placement " + placementId);
		}
	}
}
