/*
 * Tests MKUserData's cloud save and load against the test server, including version conflicts
 * between devices. The constructor clears local data and subscribes to the save and load
 * completion events, which write their results into nullable flags. Dispose removes those same
 * handlers and clears the resolver, so nothing carries over into the next test. ResolveWith
 * installs a resolver that records the remote collection it is shown and answers with a fixed
 * choice. SaveFromOtherDevice edits the server record directly and raises its version, so the
 * client's next load or save meets a newer version.
 */
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using Xunit;

namespace Tests.Networking;

/// <summary>
/// Cloud saves of MKUserData; a resolver is set for each test and cleared after it.
/// </summary>
public class UserDataTests : NetworkingTest, System.IDisposable
{
	/// <summary>
	/// Null means no completion event has arrived yet, which is what the Run waits poll for.
	/// </summary>
	bool? saved, loaded;
	MKUserDataCollection remoteSeen;
	/// <summary>
	/// Kept in fields so Dispose can unsubscribe the exact delegate instances that were added.
	/// </summary>
	readonly SuccessFailDelegate onSave, onLoad;

	public UserDataTests(ServerFixture fixture) : base(fixture)
	{
		MKUserData.DeleteAll(true);
		onSave = s => saved = s;
		onLoad = s => loaded = s;
		MKUserData.onServerSaveComplete += onSave;
		MKUserData.onServerLoadComplete += onLoad;
	}

	public void Dispose()
	{
		MKUserData.onServerSaveComplete -= onSave;
		MKUserData.onServerLoadComplete -= onLoad;
		MKUserData.conflictResolver = null;
	}

	void ResolveWith(ConflictResolutionType choice)
	{
		MKUserData.conflictResolver = (local, remote, callback) =>
		{
			remoteSeen = remote;
			callback(choice);
		};
	}

	void Save()
	{
		// Reset first, or the wait below could pass at once on an earlier save's result.
		saved = null;
		MKUserData.SaveToServer();
		Assert.True(Run(() => saved != null));
	}

	/// <summary>
	/// Another device's save, made on the server.
	/// </summary>
	void SaveFromOtherDevice(string userId, string key, int value)
	{
		Server.Edit(s =>
		{
			var record = s.userData[userId];
			record.data.integers[key] = value;
			record.data.strings[MKUserData.LAST_SAVE_DEVICE_ID] = "another-device";
			// Raising the version puts the server ahead of this client, which the next load or
			// save meets as a conflict.
			record.version++;
		});
	}

	[Fact]
	public void SaveThenLoadAndAConflictOnLoadSettledRemote()
	{
		string me = NewUser();
		SignIn(me);
		ResolveWith(ConflictResolutionType.Remote);
		MKUserData.SetInt("coins", 40);
		Save();
		Assert.True(saved);
		Assert.Equal(40, Server.State.userData[me].data.integers["coins"]);

		MKUserData.LoadFromServer();
		Assert.True(Run(() => loaded != null) && loaded.Value);
		// Loading right after this device's own save reaches no resolver, so remoteSeen stays
		// null.
		Assert.Null(remoteSeen);

		SaveFromOtherDevice(me, "coins", 99);
		loaded = null;
		MKUserData.LoadFromServer();
		Assert.True(Run(() => loaded != null) && loaded.Value);
		// With Remote chosen, the resolver saw 99 from the server and the local value became 99
		// too.
		Assert.Equal(99, remoteSeen.GetInt("coins", 0));
		Assert.Equal(99, MKUserData.GetInt("coins"));
		Assert.Equal(MKUserData.State.Idle, MKUserData.CurrentState);

		// Back on the server's version, the next save goes through.
		MKUserData.SetInt("coins", 100);
		Save();
		Assert.True(saved);
		Assert.Equal(100, Server.State.userData[me].data.integers["coins"]);
	}

	[Fact]
	public void ASaveOntoANewerServerVersionIsAConflictSettledLocal()
	{
		string me = NewUser();
		SignIn(me);
		ResolveWith(ConflictResolutionType.Local);
		MKUserData.SetInt("gems", 5);
		Save();
		SaveFromOtherDevice(me, "gems", 1);
		// This is the server version after the other device's edit; settling Local writes exactly
		// one version past it.
		int conflicting = Server.State.userData[me].version;

		MKUserData.SetInt("gems", 6);
		Save();
		Assert.True(saved);
		Assert.Equal(1, remoteSeen.GetInt("gems", 0));
		Assert.Equal(6, Server.State.userData[me].data.integers["gems"]);
		Assert.Equal(conflicting + 1, Server.State.userData[me].version);
		Assert.Equal(MKUserData.State.Idle, MKUserData.CurrentState);
	}
}
