using System.Collections;
using TorvaRa.Networking.UserData;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs in the "RemoteDataReplace" scene; the static fields carry the chosen action across the
/// scene load.
/// </summary>
public class RemoteDataReplace : MonoBehaviour
{

	private static MKUserData.ConflictResolutionCallback resolveCallback;
	
	[SerializeField]
	private GameObject resetPopup;
	private static bool resetToFreshDebug;
	
	private void Awake()
	{
		// The static flags set before LoadScene decide which routine runs when the scene wakes.
		if (resetToFreshDebug)
		{
			StartCoroutine(ProcessDataReset());
		}
		else
		{
			StartCoroutine(ProcessDataReplace());
		}
		
	}

	/// <summary>
	/// Stores the resolver statically because this object only exists after the scene loads.
	/// </summary>
	public static void ResolveWithRemoteData(MKUserData.ConflictResolutionCallback resolveCallback)
	{
		RemoteDataReplace.resolveCallback = resolveCallback;
		resetToFreshDebug = false;
		SceneManager.LoadScene("RemoteDataReplace");
	}
	
	/// <summary>
	/// Clears the resolver so a later replace cannot reuse a stale callback.
	/// </summary>
	public static void ResetAndClearData()
	{
		resolveCallback = null;
		resetToFreshDebug = true;
		SceneManager.LoadScene("RemoteDataReplace");
	}

	private IEnumerator ProcessDataReplace()
	{
		
		Debug.LogWarning("ProcessDataReplace starting...");

		// Wait one frame for scene replace to happen
		yield return new WaitForEndOfFrame();

		Debug.LogWarning("Clearing out player manager....");
		
		// Get rid of any lingering player manager
		PlayerManager pm = FindObjectOfType<PlayerManager>();
		if (pm != null)
		{
			Destroy(pm.gameObject);
		}
		
		// Wait one frame for the data changed callbacks to unhook to the player manager
		yield return new WaitForEndOfFrame();

		// Load the remote copy...
		resolveCallback(ConflictResolutionType.Server);
		
		// Wait one frame for the data changed systems to process the new data
		yield return new WaitForEndOfFrame();

		PlayerKitties.needsImageRegen = true;
		
		// Restores normal time in case the game was paused before switching scenes.
		Time.timeScale = 1.0f;
		
		Debug.LogWarning("Loading back to home scene....");
		SceneManager.LoadScene("Home");
	}
	
	private IEnumerator ProcessDataReset()
	{
		
		Debug.LogWarning("ProcessDataReset starting...");

		// Wait one frame for scene replace to happen
		yield return new WaitForEndOfFrame();

		Debug.LogWarning("Clearing out player manager....");
		
		// Get rid of any lingering player manager
		PlayerManager pm = FindObjectOfType<PlayerManager>();
		if (pm != null)
		{
			Destroy(pm.gameObject);
		}
		
		// Wait one frame for the data changed callbacks to unhook to the player manager
		yield return new WaitForEndOfFrame();

		// Wipe out all data!
		MKUserData.DeleteAll(false);
		// Marks the wiped data before the save is sent.
		MKUserData.SetBool("MinoLio_Debug", true);
		MKUserData.onServerSaveComplete += onSaveComplete;
		MKUserData.SaveToServer(false);
	}

	/// <summary>
	/// Shows the popup whether or not the server save succeeded.
	/// </summary>
	private void onSaveComplete(bool success)
	{
		resetPopup.SetActive(true);
	}
}
