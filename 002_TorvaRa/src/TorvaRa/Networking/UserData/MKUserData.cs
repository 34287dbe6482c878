using UnityEngine;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.Events;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserData
{
	public static partial class MKUserData
	{
		/// <summary>
		/// Serialized copy of the unsent change set, so queued changes survive a restart and are
		/// reloaded by PreparePendingChanges.
		/// </summary>
		const string PENDING_CHANGES_KEY = "MKUserData_PendingChanges";      // what changes to send on next request
		/// <summary>
		/// Maps each key to its value type; HarvestLocalData and DeleteAll work only over keys
		/// recorded here, never over all PlayerPrefs.
		/// </summary>
		const string TRACKED_KEYS_PREF = "MKUserData_TrackedKeys";        // all keys that we've ever written a value to
		/// <summary>
		/// Compared with the server's version on load; -1 marks data that has never reached the
		/// server.
		/// </summary>
		const string CLIENT_DATA_VERSION_KEY = "MKUserData_DataVersion";   // the current version of the data on the client
		public const string APP_VERSION_KEY = "MKUserData_LastSavedAppVersion";
		public const string LAST_DATE_SAVED_KEY = "MKUserData_LastSavedDateTime";
		
		public delegate void ConflictResolutionCallback(ConflictResolutionType resolutionChoice);
		public delegate void ConflictResolverDelegate(MKUserDataCollection localData, MKUserDataCollection remoteData, ConflictResolutionCallback callback);
		public enum State { Idle, Saving, Loading, ResolvingConflict }
		public enum ValueTypes { Int, Float, String }

		
		static MKRequestUserDataChanges pendingChanges;
		static Dictionary<string, ValueTypes> trackedKeys;
		static bool firstSave = true;
		static bool initialized = false;
		
		static bool remoteReplaceInProgress = false;

		static UnityAction<List<string>> keyChangeListeners;

		// trigger PlayerPrefs import and serialization
		static MKUserData() { if (!initialized) Initialize(); }

		// we're making this a runtime initialization method because we're not entirely clear how
		// the static constructor is being called with this project structure --
		// there's some instantiation occurring in the Unity event system
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void Initialize()
		{
			// Runs from both the static constructor and the load hook, so this guard keeps the
			// stored keys and pending changes from being reloaded twice.
			if (!initialized)
			{
				initialized = true;
				CurrentState = State.Idle;
				// load the list of tracked keys, if any
				var keysPref = PlayerPrefs.GetString(TRACKED_KEYS_PREF, string.Empty);
				// An empty preference means nothing has been written yet, so start with an empty
				// key map.
				if (string.IsNullOrEmpty(keysPref))
					trackedKeys = new Dictionary<string, ValueTypes>();
				else
					trackedKeys = JsonConvert.DeserializeObject<Dictionary<string, ValueTypes>>(keysPref);

				PreparePendingChanges();
			}
		}
		
		static void PreparePendingChanges()
		{
			var pendingPref = PlayerPrefs.GetString(PENDING_CHANGES_KEY, string.Empty);
			if (!string.IsNullOrEmpty(pendingPref))
				pendingChanges = JsonConvert.DeserializeObject<MKRequestUserDataChanges>(pendingPref);
			else
				pendingChanges = new MKRequestUserDataChanges();

			// A stored value of "null" deserializes to null, so each part is rebuilt here so
			// callers can skip null checks.
			if (pendingChanges == null)
				pendingChanges = new MKRequestUserDataChanges();
			if (pendingChanges.changes == null)
				pendingChanges.changes = new MKUserDataCollection();
			if (pendingChanges.deleteKeys == null)
				pendingChanges.deleteKeys = new List<string>();

			// A full replace applies only to the request that asked for it and must never carry
			// over into a reloaded queue.
			pendingChanges.fullReplace = false;
		}

		public static State CurrentState { get; private set;}

		static int ClientDataVersion 
		{ 
			get { return PlayerPrefs.GetInt(CLIENT_DATA_VERSION_KEY, 0); }
			set { PlayerPrefs.SetInt(CLIENT_DATA_VERSION_KEY, value); }
		}

		static bool HasClientDataVersion { get { return PlayerPrefs.HasKey(CLIENT_DATA_VERSION_KEY); } }

		public static int TotalTrackedKeys
		{
			// Reads 0 before initialization instead of throwing.
			get { return trackedKeys == null ? 0 : trackedKeys.Count; }
		}

		public static int PendingChangesCount
		{
			get
			{
				// requires Initialize (handled in static constructor)
				return pendingChanges == null ? 0 :
						 pendingChanges.deleteKeys == null ? pendingChanges.changes.TotalPrefs :
						 pendingChanges.changes.TotalPrefs + pendingChanges.deleteKeys.Count;
			}
		}

		// gather's a snapshot collection of all our tracked data.
		// it is safest to do this when serializing so that we can access all the correct info
		public static MKUserDataCollection HarvestLocalData()
		{
			var harvestedData = new MKUserDataCollection();
			// The value comes from the getters, so with deferred saves a queued change wins over
			// the PlayerPrefs value.
			foreach (string key in trackedKeys.Keys)
				switch (trackedKeys[key])
				{
					case ValueTypes.Int:	harvestedData.integers.Add(key, GetInt(key)); break;
					case ValueTypes.Float:	harvestedData.floats.Add(key, GetFloat(key)); break;
					case ValueTypes.String:	harvestedData.strings.Add(key, GetString(key)); break;
				}

			return harvestedData;
		}

		/// <summary>
		/// Replaces all current local data with remote data as accurately as possible.
		///	If a key exists locally but not in the remoteData, it will be deleted.
		/// </summary>
		public static void ReplaceWithRemoteData(MKUserDataCollection remoteData, int remoteVersion)
		{
			if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
				Debug.Log("[MKUserData] Replacing all local data with remote data.");

			// While this flag is set the setters write straight to PlayerPrefs even with deferred
			// saves, so the remote copy lands on disk at once.
			remoteReplaceInProgress = true;

			// Every local tracked key is collected before DeleteAll; all three loops below add every
			// key written, without duplicates.
			var changedKeys = new List<string>();
			foreach (string key in trackedKeys.Keys)
				changedKeys.Add(key);
			// Clears every tracked key so that keys missing from remoteData end up deleted; it
			// also queues those keys for server deletion.
			DeleteAll();

			foreach (string key in remoteData.integers.Keys)
			{
				SetInt(key, remoteData.integers[key]);
				if (!changedKeys.Contains(key)) changedKeys.Add(key);
			}
			foreach (string key in remoteData.floats.Keys)
			{
				SetFloat(key, remoteData.floats[key]);
				if (!changedKeys.Contains(key)) changedKeys.Add(key);
			}
			foreach (string key in remoteData.strings.Keys)
			{
				SetString(key, remoteData.strings[key]);
				if (!changedKeys.Contains(key)) changedKeys.Add(key);
			}

			// The remote copy is now the baseline, so the queue is emptied; otherwise the deletes
			// queued by DeleteAll would be sent on the next save.
			ClientDataVersion = remoteVersion;
			pendingChanges.ClearAll();

			if (keyChangeListeners != null)
				keyChangeListeners.Invoke(changedKeys);

			Save();

			remoteReplaceInProgress = false;
		}

		public static void SetInt(string key, int value)
		{
			// if the pref contains this key and the value is the same we have nothing to do
			if (HasKey(key) && GetInt(key) == value) return;

			// With deferred saves the value lives only in the pending set until Save writes it
			// through.
			if (!MinoLioSettings.Instance.DeferPrefSaves || remoteReplaceInProgress)
				PlayerPrefs.SetInt(key, value);
			pendingChanges.changes.SetInt(key, value);
			TrackPrefKey(key, ValueTypes.Int);
		}
		
		public static int GetInt(string key, int defaultValue = 0)
		{
			// A key queued as a different type still takes this branch and returns the default
			// instead of the PlayerPrefs value.
			if (MinoLioSettings.Instance.DeferPrefSaves && pendingChanges.changes.HasKey(key))
				return pendingChanges.changes.GetInt(key, defaultValue);
			else
				return PlayerPrefs.GetInt(key, defaultValue);
		}
		
		public static void SetFloat(string key, float value)
		{
			// if the pref contains this key and the value is the same we have nothing to do
			if (HasKey(key) && GetFloat(key) == value) return;

			if (!MinoLioSettings.Instance.DeferPrefSaves || remoteReplaceInProgress)
				PlayerPrefs.SetFloat(key, value);
			pendingChanges.changes.SetFloat(key, value);
			TrackPrefKey(key, ValueTypes.Float);
		}
		
		public static float GetFloat(string key, float defaultValue = 0)
		{
			if (MinoLioSettings.Instance.DeferPrefSaves && pendingChanges.changes.HasKey(key))
				return pendingChanges.changes.GetFloat(key, defaultValue);
			else
				return PlayerPrefs.GetFloat(key, defaultValue);
		}
		
		public static void SetString(string key, string value)
		{
			// if the pref contains this key and the value is the same we have nothing to do
			if (HasKey(key) && GetString(key) == value) return;

			if (!MinoLioSettings.Instance.DeferPrefSaves || remoteReplaceInProgress) 
				PlayerPrefs.SetString(key, value);
			pendingChanges.changes.SetString(key, value);
			TrackPrefKey(key, ValueTypes.String);
		}
		
		public static string GetString(string key, string defaultValue = "")
		{
			if (MinoLioSettings.Instance.DeferPrefSaves && pendingChanges.changes.HasKey(key))
				return pendingChanges.changes.GetString(key, defaultValue);
			else
				return PlayerPrefs.GetString(key, defaultValue);
		}

		public static void SetLong(string key, long value)
		{
			// Long values need to be encoded as strings 
			// because some platforms have a somewhat small maximum value to fit in an int32
			SetString(key, value.ToString());
		}
		public static long GetLong(string key, long defaultValue)
		{
			// Stored as a string, so a value such as 9000000000 survives where an int would
			// overflow.
			long longVal = defaultValue;
			if (long.TryParse(GetString(key, defaultValue.ToString()), out longVal))
				return longVal;
			return defaultValue;
		}

		// extra convenience methods
		public static void SetBool(string key, bool value) { SetInt(key, value ? 1 : 0); }
		public static bool GetBool(string key, bool defaultValue = false)
		{
			// Any stored value other than 1 reads as false, even when defaultValue is true.
			return GetInt(key, defaultValue ? 1 : 0) == 1 ? true : false;
		}

		public static void SetStringArray(string key, string[] value, string separator = ",")
		{
			SetString(key, string.Join(separator, value));
		}
		
		public static string[] GetStringArray(string key, string separator = ",")
		{
			var value = GetString(key);
			// An unset key gives an array holding one empty string, not an empty array.
			return value.Split(new string[] { separator }, StringSplitOptions.None);
		}
		
		public static void SetDateTime(string key, DateTime value)
		{
			// store the time as universal time
			SetString(key, value.ToUniversalTime().ToString());
		}
		
		public static DateTime GetDateTime (string key, DateTime defValue)
		{
			var defString = GetString(key, string.Empty);
			DateTime value;
			if (string.IsNullOrEmpty(defString) || !DateTime.TryParse(defString, out value))
				return defValue;
			
			return value.ToLocalTime();
		}
		
		public static void Save()
		{
			// Only the first Save of a run stamps the app version and sets version -1 if none
			// exists, marking data never synced.
			if (firstSave)
			{
				firstSave = false;
				SetString(APP_VERSION_KEY, Application.version);
				if (!HasClientDataVersion) ClientDataVersion = -1;
			}

			// Every Save changes this key, so each save queues at least one change.
			SetDateTime(LAST_DATE_SAVED_KEY, DateTime.Now);

			// if the server defers pref saves, we need to store the changes that occurred on our copy of pendingChanges to PlayerPrefs before
			// we save the pendingChanges copy so that the actual current changes are there
			if (MinoLioSettings.Instance.DeferPrefSaves)
			{
				// Deferred values go to PlayerPrefs before the queue is serialized, so disk and
				// queue agree if the app stops here.
				foreach (string key in pendingChanges.changes.integers.Keys)
					PlayerPrefs.SetInt(key, pendingChanges.changes.integers[key]);
				foreach (string key in pendingChanges.changes.floats.Keys)
					PlayerPrefs.SetFloat(key, pendingChanges.changes.floats[key]);
				foreach (string key in pendingChanges.changes.strings.Keys)
					PlayerPrefs.SetString(key, pendingChanges.changes.strings[key]);
			}

			PlayerPrefs.SetString(PENDING_CHANGES_KEY, pendingChanges == null ? string.Empty : JsonConvert.SerializeObject(pendingChanges));
			PlayerPrefs.SetString(TRACKED_KEYS_PREF, trackedKeys == null ? string.Empty : JsonConvert.SerializeObject(trackedKeys));
			PlayerPrefs.Save();
		}

		public static void DeleteAll(bool includeUntracked = false)
		{
			// tell any server implementation to delete all server side prefs too
			pendingChanges.deleteKeys = new List<string>(trackedKeys.Keys);
			pendingChanges.changes.integers.Clear();
			pendingChanges.changes.floats.Clear();
			pendingChanges.changes.strings.Clear();
			// we keep the deletedKeys whether we're removing untracked keys so tehre's a record of it for server deletion

			if (includeUntracked)
				PlayerPrefs.DeleteAll();
			else
			{
				foreach (string key in trackedKeys.Keys)
					PlayerPrefs.DeleteKey(key);
			}
			trackedKeys.Clear();

			Save();
		}

		public static void DeleteKey(string key)
		{
			// Untracked keys are ignored here, including keys present only in PlayerPrefs.
			if (trackedKeys.ContainsKey(key))
			{
				switch (trackedKeys[key])
				{
					case ValueTypes.Int: pendingChanges.changes.integers.Remove(key); break;
					case ValueTypes.Float: pendingChanges.changes.floats.Remove(key); break;
					case ValueTypes.String: pendingChanges.changes.strings.Remove(key); break;
				}
				pendingChanges.deleteKeys.Add(key);
				trackedKeys.Remove(key);

				PlayerPrefs.DeleteKey(key);
			}
		}
	    
		public static bool HasKey(string key)
		{
			// Reflects the tracked map, not PlayerPrefs; a value written directly to PlayerPrefs
			// reads as absent.
			return trackedKeys.ContainsKey(key);
		}

		public static void AddKeyChangeListener(UnityAction<List<string>> listener)
			{ keyChangeListeners += listener; }
		public static void RemoveKeyChangeListener(UnityAction<List<string>> listener) 
			{ keyChangeListeners -= listener; }

		//
		// Private Interface
		//
		
		static void TrackPrefKey(string key, ValueTypes type)
		{
			// Writing a key again cancels a queued delete for it so the server keeps the new
			// value.
			if (pendingChanges.deleteKeys.Contains(key))
				pendingChanges.deleteKeys.Remove(key);

			if (trackedKeys.ContainsKey(key))
				trackedKeys[key] = type;
			else
				trackedKeys.Add(key, type);

			// With deferred saves the key map is written only by Save.
			if (!MinoLioSettings.Instance.DeferPrefSaves || remoteReplaceInProgress) 
				PlayerPrefs.SetString(TRACKED_KEYS_PREF, trackedKeys == null ? string.Empty : JsonConvert.SerializeObject(trackedKeys));
		}
	}
}
