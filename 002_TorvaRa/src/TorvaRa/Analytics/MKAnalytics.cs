using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Logs the game's analytics events, each with the session count and days played.
	/// </summary>
	public static class MKAnalytics
	{
		public static PlayerSession SessionManager { get { return PlayerSession.Instance; } }

		public static void ReportKittyEvent(string eventName, Dictionary<string, object> parameters = null)
		{
			var data = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
			data["session_count"] = SessionManager.SessionCount;
			data["days_played"] = SessionManager.DaysPlayed;
			Debug.Log("[MKAnalytics] " + eventName + " " + JsonConvert.SerializeObject(data));
		}
	}
}
