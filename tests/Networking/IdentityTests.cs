/*
 * Tests user identification against the server's identifier table, which maps a typed id to a user
 * id, such as the device, a stored user id or a third-party account. Initialize is run in both
 * modes to show when a user is created and how an existing one is recovered. Third-party and
 * Facebook ids are linked and unlinked, and authenticating with an id that another user owns moves
 * this device to that user.
 */
using System.Collections.Generic;
using MinoLioServer;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;
using IdType = TorvaRa.Networking.UserIdentification.UserDataSyncServiceIdType;

namespace Tests.Networking;

public class IdentityTests : NetworkingTest
{
	public IdentityTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// The server's table key for this device's own id.
	/// </summary>
	static string DeviceKey => MinoLioStandInServer.Key(IdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier);

	/// <summary>
	/// Runs identification in the given mode and returns its success once the callback fires,
	/// failing the test if none comes within the run time limit.
	/// </summary>
	static bool? Initialize(MKUserID.InitMode mode)
	{
		bool? result = null;
		MKUserID.Initialize(mode, success => result = success);
		Assert.True(Run(() => result != null));
		return result;
	}

	[Fact]
	public void InitializeCreatesAUserThenRecoversItByDeviceOrStoredId()
	{
		// Removing the device's entry first keeps an earlier test's user from being found for this
		// device on the shared server.
		Server.Edit(s => s.identifiers.Remove(DeviceKey));
		// RecoverOnly with nothing to find fails and leaves no current user.
		Assert.False(Initialize(MKUserID.InitMode.RecoverOnly));
		Assert.Null(MKUserID.CurrentUser);

		Assert.True(Initialize(MKUserID.InitMode.RecoverOrCreateNew));
		string created = MKUserID.CurrentUser.userId;
		// Creating a user links it to the device on the server and stores its id in prefs.
		Assert.Equal(created, Server.State.identifiers[DeviceKey]);
		Assert.Equal(created, PlayerPrefs.GetString("MinoLio_UserID"));

		// A new install on this device, its prefs gone: recovered by the device id.
		PlayerPrefs.DeleteAll();
		Assert.True(Initialize(MKUserID.InitMode.RecoverOnly));
		Assert.Equal(created, MKUserID.CurrentUser.userId);

		// The device unlinked on the server: recovered by the stored id.
		Server.Edit(s => s.identifiers.Remove(DeviceKey));
		Assert.True(Initialize(MKUserID.InitMode.RecoverOnly));
		Assert.Equal(created, MKUserID.CurrentUser.userId);
	}

	[Fact]
	public void ThirdPartyIdsLinkUnlinkAndSwitchToTheUserOwningThem()
	{
		string me = NewUser("me");
		SignIn(me);
		bool? ok = null;
		MKUserID.AuthenticatedWithThirdParty(IdType.GooglePlay, "gp-me", s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		// The table now maps the Google Play id to the signed-in user.
		Assert.Equal(me, Server.State.identifiers[MinoLioStandInServer.Key(IdType.GooglePlay, "gp-me")]);

		ok = null;
		MKUserID.DisconnectThirdParty(IdType.GooglePlay, "gp-me", s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.False(Server.State.identifiers.ContainsKey(MinoLioStandInServer.Key(IdType.GooglePlay, "gp-me")));

		// An id another user owns: this device moves to that user, who becomes current.
		string other = NewUser("other");
		Server.Edit(s => s.identifiers[MinoLioStandInServer.Key(IdType.GameCenter, "gc-other")] = other);
		ok = null;
		MKUserID.AuthenticatedWithThirdParty(IdType.GameCenter, "gc-other", s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.Equal(other, MKUserID.CurrentUser.userId);
		// The device's own entry on the server now points at the other user as well.
		Assert.Equal(other, Server.State.identifiers[DeviceKey]);
	}

	[Fact]
	public void FacebookLinksTheProfileSavesAndIdentifiersResolve()
	{
		string me = NewUser();
		SignIn(me);
		string facebookKey = MinoLioStandInServer.Key(IdType.Facebook, "fb-me");
		bool? ok = null;
		MKUserID.ConnectFacebook("fb-me", "token", s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.Equal(me, Server.State.identifiers[facebookKey]);

		ok = null;
		MKUserID.DisconnectFacebook("fb-me", "token", s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.False(Server.State.identifiers.ContainsKey(facebookKey));

		MKUserID.CurrentUser.name = "Jude";
		MKUserID.SaveUserChanges();
		// SaveUserChanges answers through no callback here, so the server state is read under its
		// lock on each frame until the new name arrives.
		Assert.True(Run(() => Peek(s => s.users[me].name) == "Jude"));

		List<MKIdentifier> linked = null;
		// Each returned identifier carries the user id it resolves to: an id linked to nobody
		// comes back with a null userId.
		MKUserID.LinkIdentifiers(new List<MKIdentifier>
		{
			new MKIdentifier { type = IdType.Facebook, id = "fb-nobody" },
			new MKIdentifier { type = IdType.UserIdentifier, id = me },
		}, ids => linked = ids);
		Assert.True(Run(() => linked != null));
		Assert.Null(linked[0].userId);
		Assert.Equal(me, linked[1].userId);
	}
}
