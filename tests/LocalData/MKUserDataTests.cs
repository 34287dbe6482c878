/*
 * Checks MKUserData, which stores values in PlayerPrefs, tracks its keys and queues pending
 * changes. It covers the typed setters and getters, deletes that are queued, and replacement by a
 * remote collection that tells listeners which keys changed. It also covers PrefsPorter, which
 * imports keys already in PlayerPrefs.
 */
using System.Collections.Generic;
using TorvaRa.Networking.UserData;
using UnityEngine;
using Xunit;

public class MKUserDataTests : Game.GameTest
{
	[Fact]
	public void SetValuesAreTrackedQueuedAndSaved()
	{
		// Every Save tracks its own date key, so counts are taken from here.
		int keys = MKUserData.TotalTrackedKeys;
		int pending = MKUserData.PendingChangesCount;
		MKUserData.SetInt("coins", 40);
		MKUserData.SetFloat("volume", 0.5f);
		MKUserData.SetString("name", "Jude");
		// A value past the int range, kept as a long.
		MKUserData.SetLong("big", 9000000000L);
		MKUserData.SetBool("music", true);

		Assert.Equal(40, MKUserData.GetInt("coins"));
		Assert.Equal(0.5f, MKUserData.GetFloat("volume"));
		Assert.Equal("Jude", MKUserData.GetString("name"));
		Assert.Equal(9000000000L, MKUserData.GetLong("big", 0));
		Assert.True(MKUserData.GetBool("music"));
		// Five new keys give five new tracked keys and five pending changes.
		Assert.Equal(keys + 5, MKUserData.TotalTrackedKeys);
		Assert.Equal(pending + 5, MKUserData.PendingChangesCount);

		// The same value again queues nothing new.
		MKUserData.SetInt("coins", 40);
		Assert.Equal(pending + 5, MKUserData.PendingChangesCount);

		MKUserData.Save();
		// Save writes the value, the tracked key list and the pending queue into PlayerPrefs.
		Assert.Equal(40, PlayerPrefs.GetInt("coins"));
		Assert.Contains("coins", PlayerPrefs.GetString("MKUserData_TrackedKeys"));
		Assert.Contains("coins", PlayerPrefs.GetString("MKUserData_PendingChanges"));
	}

	[Fact]
	public void DeleteKeyAndDeleteAllQueueDeletesForTheServer()
	{
		MKUserData.SetInt("a", 1);
		MKUserData.SetString("b", "x");
		// Written to PlayerPrefs directly, so MKUserData does not track it.
		PlayerPrefs.SetString("untracked", "y");

		MKUserData.DeleteKey("a");
		Assert.False(MKUserData.HasKey("a"));
		// DeleteKey also removes the PlayerPrefs entry.
		Assert.False(PlayerPrefs.HasKey("a"));

		// Writing the key again cancels its queued delete.
		MKUserData.SetInt("a", 2);
		Assert.True(MKUserData.HasKey("a"));

		MKUserData.DeleteAll();
		Assert.False(MKUserData.HasKey("a") || MKUserData.HasKey("b"));
		Assert.False(PlayerPrefs.HasKey("b"));
		// DeleteAll removes only tracked keys; the untracked one stays.
		Assert.True(PlayerPrefs.HasKey("untracked"));
		// b is still named in the pending changes after DeleteAll.
		Assert.Contains("\"b\"", PlayerPrefs.GetString("MKUserData_PendingChanges"));
	}

	[Fact]
	public void ReplaceWithRemoteDataDropsLocalKeysAndTellsListeners()
	{
		MKUserData.SetInt("old", 1);
		MKUserData.SetString("kept", "local");
		var remote = new MKUserDataCollection();
		remote.SetInt("level", 7);
		remote.SetString("kept", "remote");
		List<string> changed = null;
		UnityEngine.Events.UnityAction<List<string>> listener = keys => changed = keys;
		MKUserData.AddKeyChangeListener(listener);

		// The 3 is stored as the data version.
		MKUserData.ReplaceWithRemoteData(remote, 3);
		MKUserData.RemoveKeyChangeListener(listener);

		// A local key absent from the remote set is dropped.
		Assert.False(MKUserData.HasKey("old"));
		Assert.Equal(7, MKUserData.GetInt("level"));
		Assert.Equal("remote", MKUserData.GetString("kept"));
		// Every key passed to listeners is among the dropped, added and replaced ones.
		Assert.Superset(new HashSet<string> { "old", "level", "kept" }, new HashSet<string>(changed));
		Assert.Equal(3, PlayerPrefs.GetInt("MKUserData_DataVersion"));
	}

	[Fact]
	public void PrefsPorterImportsOnlyExistingPlayerPrefs()
	{
		int keys = MKUserData.TotalTrackedKeys;
		PlayerPrefs.SetInt("legacyLevel", 12);
		PlayerPrefs.SetFloat("legacyVolume", 0.25f);
		PlayerPrefs.SetString("legacyName", "Tipple");

		// Each key is read from PlayerPrefs as the given type.
		PrefsPorter.RecoverPreferenceKey("legacyLevel", typeof(int));
		PrefsPorter.RecoverPreferenceKey("legacyVolume", typeof(float));
		PrefsPorter.RecoverPreferenceKey("legacyName", typeof(string));
		// A key missing from PlayerPrefs is not imported.
		PrefsPorter.RecoverPreferenceKey("missing", typeof(int));

		Assert.Equal(12, MKUserData.GetInt("legacyLevel"));
		Assert.Equal(0.25f, MKUserData.GetFloat("legacyVolume"));
		Assert.Equal("Tipple", MKUserData.GetString("legacyName"));
		Assert.False(MKUserData.HasKey("missing"));
		// The three imported keys are tracked; the missing one adds none.
		Assert.Equal(keys + 3, MKUserData.TotalTrackedKeys);
	}
}
