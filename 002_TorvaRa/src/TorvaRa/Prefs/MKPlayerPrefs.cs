using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa
{
	/// <summary>
	/// The game's prefs store. Every key goes through MKUserData, so it is tracked, kept in PlayerPrefs and
	/// can be sent to the server.
	/// </summary>
	public static class MKPlayerPrefs
	{
		/// <summary>Set while a server save asked for during another waits for that one to complete.</summary>
		private static bool serverSaveAsked;

		/// <summary>
		/// Loads the stored keys and pending changes before the first read.
		/// </summary>
		public static void Init()
		{
			RuntimeHelpers.RunClassConstructor(typeof(MKUserData).TypeHandle);
		}

		public static bool HasKey(string key) { return MKUserData.HasKey(key); }
		public static void DeleteKey(string key) { MKUserData.DeleteKey(key); }

		public static int GetInt(string key, int defaultValue = 0) { return MKUserData.GetInt(key, defaultValue); }
		public static void SetInt(string key, int value) { MKUserData.SetInt(key, value); }
		public static float GetFloat(string key, float defaultValue = 0) { return MKUserData.GetFloat(key, defaultValue); }
		public static void SetFloat(string key, float value) { MKUserData.SetFloat(key, value); }
		public static string GetString(string key, string defaultValue = "") { return MKUserData.GetString(key, defaultValue); }
		public static void SetString(string key, string value) { MKUserData.SetString(key, value); }
		public static bool GetBool(string key, bool defaultValue = false) { return MKUserData.GetBool(key, defaultValue); }
		public static void SetBool(string key, bool value) { MKUserData.SetBool(key, value); }
		public static DateTime GetDate(string key, DateTime defaultValue) { return MKUserData.GetDateTime(key, defaultValue); }
		public static void SetDate(string key, DateTime value) { MKUserData.SetDateTime(key, value); }

		public static void AddKeyChangeListener(UnityAction<List<string>> listener) { MKUserData.AddKeyChangeListener(listener); }

		/// <summary>
		/// Deletes every tracked key, here and, at the next server save, on the server.
		/// </summary>
		public static void ClearPrefs()
		{
			MKUserData.DeleteAll();
		}

		/// <summary>
		/// Writes the prefs to disk. With syncToServer the changes are also sent, when a user is signed in,
		/// a conflict resolver is set and no server operation is under way; one asked for while a server save
		/// is under way is sent when that save completes.
		/// </summary>
		public static void Save(bool syncToServer = false)
		{
			if (syncToServer && MKUserID.CurrentUser != null && MKUserData.conflictResolver != null && MKUserData.CurrentState == MKUserData.State.Idle)
				MKUserData.SaveToServer();
			else
			{
				if (syncToServer && MKUserData.CurrentState == MKUserData.State.Saving && !serverSaveAsked)
				{
					serverSaveAsked = true;
					MKUserData.onServerSaveComplete += SaveAskedDuringSave;
				}
				MKUserData.Save();
			}
		}

		private static void SaveAskedDuringSave(bool success)
		{
			MKUserData.onServerSaveComplete -= SaveAskedDuringSave;
			serverSaveAsked = false;
			if (success)
				Save(true);
		}
	}
}
