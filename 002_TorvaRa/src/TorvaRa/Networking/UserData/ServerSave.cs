using UnityEngine;
using Newtonsoft.Json;

namespace TorvaRa.Networking.UserData
{
	//
	// The gist of ServerSave is that it manages the responsibility of keeping track of saves
	//	that are long running. Because data can get corrupted in a variety of ways we want to make
	//	sure we don't inadvertently overwrite data in between outstanding saves
	//
	// So we have properties that track outstanding saves in PlayerPrefs, and pull them out if
	//	  the game boots before the save is complete. If there is still an ongoing save at boot
	//	  the new save is merged onto the outstanding save.
	//
	// NOTE This also means that any changes to data format would need to be apply against these cached files
	//
	internal class ServerSave
	{
		public const string SAVE_IN_PROGRESS_PREF = "MKUserData_ServerSaveInProgress";

		public delegate void ServerSaveCompleteDelegate(bool success, int newVersion);
		public delegate void ServerSaveConflictDelegate(MKUserDataResponse serverData);

		ServerSaveCompleteDelegate onComplete;
		ServerSaveConflictDelegate onConflict;

		public MKRequestUserDataChanges ChangeSet { get; private set; }

		public ServerSave(MKRequestUserDataChanges newChangeSet, ServerSaveCompleteDelegate onComplete, ServerSaveConflictDelegate onConflict)
		{
			// If any ongoing save changeset exists, merge this one with it
			if (!newChangeSet.fullReplace)
			{
				ChangeSet = GetOutstandingChangeSet();
				if (ChangeSet != null)
				{
					ChangeSet.Merge(newChangeSet);
					// The merged set carries the newest client version, not the one from the
					// unfinished save.
					ChangeSet.clientVersion = newChangeSet.clientVersion;
				}
			}
			if (ChangeSet == null) 
				ChangeSet = newChangeSet;

			this.onComplete = onComplete;
			this.onConflict = onConflict;

			// Written before sending so that a restart mid-request can recover and merge this set
			// on the next save.
			PlayerPrefs.SetString(SAVE_IN_PROGRESS_PREF, JsonConvert.SerializeObject(ChangeSet));
			MinoLio.SendPostRequest("/userdata", null, ChangeSet, OnSaveRequestComplete);
		}

		void OnSaveRequestComplete(MinoLio.Response result)
		{
			if (result.IsError)
			{
				if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
					Debug.LogError("[MKUserData] Failed to successfully save changes, keeping pending changes until next attempt.");
				if (onComplete != null) onComplete(false, -1);
			}
			else
			{
				var userDataResp = JsonConvert.DeserializeObject<MKUserDataResponse>(result.json);
				// A response with no server data means the save was accepted; any data means the
				// server copy wins and a conflict follows.
				if (userDataResp.serverData == null)
				{
					if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
						Debug.Log("[MKUserData] Server save of user data successful.");
					if (onComplete != null) onComplete(true, userDataResp.serverVersion);
				}
				else
				{
					if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
						Debug.LogError("[MKUserData] Conflict detected during server save, resolving with conflicftResolver.");
					if (onConflict != null) onConflict(userDataResp);
				}				
			}
		}

		public static void ClearOutStandingPref()
		{
			PlayerPrefs.DeleteKey(SAVE_IN_PROGRESS_PREF);
		}

		public static MKRequestUserDataChanges GetOutstandingChangeSet()
		{
			MKRequestUserDataChanges outstandingChangeSet = null;
			var ongoingPref = PlayerPrefs.GetString(SAVE_IN_PROGRESS_PREF, string.Empty);
			if (string.IsNullOrEmpty(ongoingPref))
				outstandingChangeSet = new MKRequestUserDataChanges();
			else
				outstandingChangeSet = JsonConvert.DeserializeObject<MKRequestUserDataChanges>(ongoingPref);

			// A missing preference yields an empty set, whose changes list may be null, so it
			// counts as no outstanding save.
			if (outstandingChangeSet.changes == null) return null;
			else return outstandingChangeSet;
		}
	}
}
