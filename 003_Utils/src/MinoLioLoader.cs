/*
 * Copies a listed set of preference keys into MKUserData once, then calls the caller's completion
 * callback. A PlayerPrefs flag records that the copy ran, so later calls skip straight to the
 * callback.
 */
using System;
using TorvaRa.Networking.UserData;
using UnityEngine;

public class MinoLioLoader : MonoBehaviour
{
	[SerializeField]
	private PrefKeyCollection migrationKeys;
	
	private Action onComplete;

	[SerializeField]
	[Header("EDITOR ONLY!")]
	private bool ignoreRemoteOnLoad;
	private const string MIGRATION_FLAG = "MinoLio_PrefsMigrated_Fix1";

	public void ProcessMinoLioLoading(System.Action onComplete)
	{
		this.onComplete = onComplete;

		bool localExists = PlayerPrefs.HasKey(MIGRATION_FLAG);

		// Only keys not already in MKUserData are recovered, so existing values are never
		// overwritten. Empty key names are skipped.
		if (!localExists)
		{
			foreach (PrefKeyCollection.PrefKey prefKey in migrationKeys.Keys)
			{
				if (string.IsNullOrEmpty(prefKey.key))
				{
					continue;
				}
            
				if (!MKUserData.HasKey(prefKey.key))
				{
					PrefsPorter.RecoverPreferenceKey(prefKey.key, prefKey.type);
				}
			}
			// The flag is set after Save, so it is only written once the copied values have been
			// saved.
			MKUserData.Save();
			
			PlayerPrefs.SetInt(MIGRATION_FLAG, 1);
		}

		onComplete();
		
	}


	/// <summary>
	/// Accepts the server copy in a conflict and marks kitty images for regeneration.
	/// </summary>
	private void InstaResolveWithRemote(MKUserDataCollection local, MKUserDataCollection remote, MKUserData.ConflictResolutionCallback resolve)
	{
        resolve(ConflictResolutionType.Server);

        PlayerKitties.needsImageRegen = true;
    }

    private void OnServerLoadComplete(bool success)
    {
        Debug.Log("OnUserDataLoadComplete called, succes ? " + success);
        // Clears the resolver and unhooks itself before signalling completion, so a later server
        // load does not call back into this loader.
        MKUserData.conflictResolver = null;
        MKUserData.onServerLoadComplete -= OnServerLoadComplete;
        onComplete();
    }

}
