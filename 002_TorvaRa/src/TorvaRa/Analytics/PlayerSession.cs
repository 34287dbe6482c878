/*
 * Counts sessions and days played in MKPlayerPrefs and logs them with MKAnalytics. StartSession
 * runs before the first scene loads, or from Instance when no session exists yet. It raises the
 * counts, stamps the time, saves and logs session_start. CurrencyGained and XPGained only log
 * events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// The player's sessions and days played, kept in prefs. Each launch starts a session; a day counts once,
	/// at its first session.
	/// </summary>
	public class PlayerSession
	{
		private const string SESSION_COUNT_KEY = "PlayerSession_SessionCount";
		private const string DAYS_PLAYED_KEY = "PlayerSession_DaysPlayed";
		private const string LAST_PLAYED_KEY = "PlayerSession_LastPlayedDate";

		private static PlayerSession instance;
		public static PlayerSession Instance
		{
			get
			{
				if (instance == null)
					StartSession();
				return instance;
			}
		}

		/// <summary>
		/// Both counts are read from prefs on every access, and are 0 before the first session
		/// stores them.
		/// </summary>
		public int SessionCount { get { return MKPlayerPrefs.GetInt(SESSION_COUNT_KEY); } }
		public int DaysPlayed { get { return MKPlayerPrefs.GetInt(DAYS_PLAYED_KEY); } }

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		public static void StartSession()
		{
			// The instance must be set before the report below, which reads Instance; otherwise
			// that read would start another session.
			instance = new PlayerSession();
			MKPlayerPrefs.SetInt(SESSION_COUNT_KEY, instance.SessionCount + 1);
			// A missing date reads as DateTime.MinValue, which is never today, so the first launch
			// counts day 1. Two launches on the same date add only one day.
			if (MKPlayerPrefs.GetDate(LAST_PLAYED_KEY, DateTime.MinValue).Date != DateTime.Today)
				MKPlayerPrefs.SetInt(DAYS_PLAYED_KEY, instance.DaysPlayed + 1);
			MKPlayerPrefs.SetDate(LAST_PLAYED_KEY, DateTime.Now);
			MKPlayerPrefs.Save();
			MKAnalytics.ReportKittyEvent("session_start");
		}

		public void CurrencyGained(string source, int amount)
		{
			MKAnalytics.ReportKittyEvent("currency_gained", new Dictionary<string, object> { { "source", source }, { "amount", amount } });
		}

		public void XPGained(Enum source, int amount)
		{
			MKAnalytics.ReportKittyEvent("xp_gained", new Dictionary<string, object> { { "source", source.ToString() }, { "amount", amount } });
		}
	}
}
