using UnityEngine;
using Newtonsoft.Json;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserData
{
	/// <summary>
	/// See MKUserData.cs for main implementation, this file has the server-specific methods.
	/// </summary>
	public static partial class MKUserData
	{
		public const string LAST_SAVE_DEVICE_ID = "MKUserData_LastSavedDeviceID";

		public static event SuccessFailDelegate onServerLoadComplete;
		public static event SuccessFailDelegate onServerSaveComplete;

		public static int ConflictVersion { get; private set; }
		
		static bool initializedServerBits = false;
		static ServerSave saveInProgress = null;
		public static ConflictResolverDelegate conflictResolver;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void InitializeServerBits()
		{
			// int.MinValue means no conflict is open; it is reset on every load hook, even when
			// the setup below is skipped.
			ConflictVersion = int.MinValue;
			if (!initializedServerBits)
			{
				initializedServerBits = true;
				if (MinoLioSettings.Instance.AutoLoadUserData)
				{
					// Each user change triggers a load; a null user reports failure at once
					// without a request.
					MKUserID.onUserSet += (user) =>
					{
						if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
							Debug.Log("[MKUserData] User set detected, requesting data load from server.");
						if (user != null)
							LoadFromServer();
						else
						{
							if (onServerLoadComplete != null)
								onServerLoadComplete.Invoke(false);
						}
					};
				}
			}
		}

		public static void LoadFromServer()
		{
			if (MKUserID.CurrentUser == null)
			{
				if (onServerLoadComplete != null) onServerLoadComplete.Invoke(false);
				return;
			}
			
			if (conflictResolver == null)
			{
				if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
					Debug.LogError("[MKUserData] Unable to process LoadFromServer until conflictResolver is specified.");
				if (onServerLoadComplete != null) onServerLoadComplete.Invoke(false);
				return;
			}
			CurrentState = State.Loading;

			if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
				Debug.Log("[MKUserData] Sending MKRequestUserDataLoad.");
			MinoLio.SendPostRequest("/userdata", null,
								  new MKRequestUserDataLoad(ClientDataVersion, null),
								  OnServerLoadResponse);
		}

		static void OnServerLoadResponse(MinoLio.Response result)
		{
			if (result.IsError)
			{
				Debug.LogError(result.error);

				CurrentState = State.Idle;
				if (onServerLoadComplete != null) onServerLoadComplete.Invoke(false);
			}
			else
			{
				var userDataResp = JsonConvert.DeserializeObject<MKUserDataResponse>(result.json);
				if (userDataResp != null)
				{
					if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
						Debug.Log("[MKUserData] Server data returned, checking for conflcits.");
					// Versions 0 or below from the server mean it holds nothing to conflict with,
					// so local data is kept.
					if (ClientDataVersion != userDataResp.serverVersion && userDataResp.serverVersion > 0)
					{
						if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
							Debug.Log("[MKUserData] Conflict detected, processing via conflictResolver.");
						// The callback only reports completion; ProcessConflict sets the state
						// itself.
						ProcessConflict(HarvestLocalData(), userDataResp.serverData, userDataResp.serverVersion, conflictResolver, resolutionType =>
							{
								// When the remote replace happens inside of the ProcessConflict method, we don't change state to Idle, so this is our fallback
								if (onServerLoadComplete != null) onServerLoadComplete.Invoke(true);
							});
					}
					else
					{
						if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
							Debug.Log("[MKUserData] No conflicts, all good.");
						CurrentState = State.Idle;
						if (onServerLoadComplete != null) onServerLoadComplete.Invoke(true);
					}
				}
				else // didn't return a valid MKUserDataResponse (sometimes fails because of missing Idle request)
				{
					if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
						Debug.LogError("[MKUserData] Failed to cast response.");

					CurrentState = State.Idle;
					if (onServerLoadComplete != null) onServerLoadComplete.Invoke(false);
				}
			}
		}

		/// <summary>
		/// The normal process will be to call SaveToServer whenever you Save, but it's
		/// possible under rare conditions, such as restoring a purchase on a new device, 
		/// that you may want to call SaveToServer directly to save the states, because during 
		/// Initialize, the server data may have been fetched and the restored data overwritten,
		/// which necessitates you manually resaving it.
		/// </summary>
		public static void SaveToServer(bool fullReplace = false)
		{
			// Written before Save so the device id goes out with this batch, letting
			// ProcessConflict recognize later saves from this device.
			SetString(LAST_SAVE_DEVICE_ID, SystemInfo.deviceUniqueIdentifier);
			// Local data is saved even when the server upload is refused below.
			Save();

			if (CurrentState != State.Idle)
			{
				if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
					Debug.LogError("[MKUserData] Unable to process SaveToServer until ongoing save or conflcit operations are complete.");
				return;
			}

			if (MKUserID.CurrentUser == null)
			{
				if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
					Debug.LogError("[MKUserData] Unable to process SaveToServer as MKUserID.CurrentUser is null.");
				return;
			}
			
			if (conflictResolver == null)
			{
				if (MinoLioLogSettings.Instance.UserData != LoggingMode.None)
					Debug.LogError("[MKUserData] Unable to process SaveToServer until conflictResolver is specified. Save opperation has been applied locally only.");
				return;
			}
			
			// The server compares this to its own version to detect a conflicting save.
			pendingChanges.clientVersion = ClientDataVersion;
			pendingChanges.fullReplace = fullReplace;

			CurrentState = State.Saving;

			if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
				Debug.Log("[MKUserData] Performing server save action.");
			// ServerSave keeps its own reference to the change set and sends it; the queue is then
			// replaced by a fresh one below.
			saveInProgress = new ServerSave(pendingChanges, OnServerSaveComplete, ConflictDuringSave);

			// Clear out the pending changes at this point -- an ongoing attempt to save to the 
			// server will report when complete that it has failed and the changes should be re-added 
			// to pendingChanges (see OnServerSaveComplete, below). However, it IS possible that changes
			// are initiated between now and when the save actually happens on the server, and if that 
			// happens, we need to merge them with the failed set. This is done below when the latest
			// changes are made (see Save()::PlayerPrefsManager.SetX()...), and the PENDING_CHANGES_KEY
			// data in PlayerPrefs is updated.

			PlayerPrefs.SetString(PENDING_CHANGES_KEY, string.Empty);
			// The change set now lives under the in-progress preference, so clearing the queue on
			// disk avoids sending it twice after a restart.
			PlayerPrefs.Save();
			PreparePendingChanges();
		}

		static void OnServerSaveComplete(bool success, int newServerVersion)
		{
			if (success)
			{
				ClientDataVersion = newServerVersion;
			}
			else if (saveInProgress != null) // retain the order of changes and stay in pending mode
				MergedFailedChangeSetWithPending();

			ServerSave.ClearOutStandingPref();
			saveInProgress = null;
			CurrentState = State.Idle;

			if (onServerSaveComplete != null)
				onServerSaveComplete.Invoke(success);
		}

		static void MergedFailedChangeSetWithPending()
		{
			// We have failed and any pending changes made in the interim are stored in `pending`
			// We keep changes that we tried to save this time first in order
			var firstInOrderMerge = saveInProgress.ChangeSet;
			firstInOrderMerge.Merge(pendingChanges);
			// The sent set becomes the queue, with later changes merged on top.
			pendingChanges = firstInOrderMerge;
			pendingChanges.fullReplace = false;
			saveInProgress = null;
			PlayerPrefs.SetString(PENDING_CHANGES_KEY, pendingChanges == null ? string.Empty : JsonConvert.SerializeObject(pendingChanges));
			PlayerPrefs.Save();
		}

		static void ConflictDuringSave(MKUserDataResponse serverResponse)
		{
			// NOTE Don't set state to saving, this is just a conflict during a save, and state should still be Saving
			MergedFailedChangeSetWithPending();
			// Already cleared by the merge; this keeps it null before the resolver runs.
			saveInProgress = null;

			// retain the order of changes and stay in pending mode
			ProcessConflict(HarvestLocalData(), serverResponse.serverData, serverResponse.serverVersion, conflictResolver, (ConflictResolutionType resolutionType) =>
			{
				ConflictVersion = int.MinValue;
				if (resolutionType == ConflictResolutionType.Remote && onServerSaveComplete != null)
					onServerSaveComplete(false);
			});
		}

		static void ProcessConflict(MKUserDataCollection localData, MKUserDataCollection remoteData, int remoteVersion, ConflictResolverDelegate onConflictDetected, ConflictResolutionCallback onComplete)
		{
			// Version -1 means this device never synced, so a conflict always goes to the
			// resolver.
			if (ClientDataVersion != -1  // Never silently replace if we have -1, cause that means it's a first save
				&& Mathf.Abs(remoteVersion - ClientDataVersion) == 1 // If we have versions like: VersionT(Local):VersionT+1(Get):VersionT+2(Save) This is probably server collision and safe to replace silently
				&& remoteData.HasKey(LAST_SAVE_DEVICE_ID) && remoteData.GetString(LAST_SAVE_DEVICE_ID) == SystemInfo.deviceUniqueIdentifier) // LAST_SAVE_DEVICE_ID == Our device
			{
				if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
					Debug.LogWarning("[MKUserData] Detected single version diff but save was from this device. Resolving automatically with local data.");

				// Must be Idle first, or SaveToServer refuses to run.
				CurrentState = State.Idle;
				pendingChanges.changes = localData;
				SaveToServer(true);
				if (onComplete != null) onComplete(ConflictResolutionType.Local);

			}
			else
			{
				CurrentState = State.ResolvingConflict;
				ConflictVersion = remoteVersion;

				onConflictDetected(localData, remoteData, resolutionType =>
				{
					// Ignores a resolver answer that comes after CancelCurrentConflict has reset
					// the state.
					if (CurrentState != State.ResolvingConflict)
						Debug.LogError("Conflict resolver called outside of State.ResolvingConflict, Do not call CancelCurrentConflict if you're still going to call the callback.");
					else
					{
						if (MinoLioLogSettings.Instance.UserData == LoggingMode.Verbose)
							Debug.Log("[MKUserData] Conflict resolver resolved with " + resolutionType);
						CurrentState = State.Idle;
						if (resolutionType == ConflictResolutionType.Local)
						{
							// A full replace overwrites the server copy with the whole local set
							// instead of only the queued changes.
							pendingChanges.changes = localData;
							SaveToServer(true);
						}
						else if (resolutionType == ConflictResolutionType.Remote)
						{
							// Note this will not change the state, so we need to make sure this process invokes 
							// the onComplete callback in the consumer methods 
							ReplaceWithRemoteData(remoteData, remoteVersion);
						}
						
						// If we don't have an onComplete callback, the consumer needs to handle the callback state
						if (onComplete != null) onComplete(resolutionType);
					}
				});
			}
		}

		public static void CancelCurrentConflict()
		{
			ConflictVersion = int.MinValue;
			switch (CurrentState)
			{
				case State.ResolvingConflict:
				case State.Saving:
					// Cancelling a conflict counts as a failed save: the sent changes go back into
					// the queue and the state returns to Idle.
					OnServerSaveComplete(false, -1); 
					break;

				case State.Loading:
					// A response whose error is set takes the error path and reports the load as
					// failed.
					OnServerLoadResponse(new MinoLio.Response() { error = "CancelCurrentConflict called.", json = null } );
					break;
			}
		}
	}
}
