/*
 * Sends, lists and removes gifts between two users made on the server, signing the client in as
 * each in turn. It also checks that fetching with deleteOnGet takes received gifts off the server.
 */
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace Tests.Networking;

public class GiftsTests : NetworkingTest
{
	public GiftsTests(ServerFixture fixture) : base(fixture) { }

	/// <summary>
	/// Waits until the callback hands over a collection; deleteOnGet is passed through to the
	/// request.
	/// </summary>
	static MKGiftCollection Get(bool deleteOnGet)
	{
		MKGiftCollection gifts = null;
		MKGifts.GetGifts(deleteOnGet, g => gifts = g);
		Assert.True(Run(() => gifts != null));
		return gifts;
	}

	static void Send(string to, string json)
	{
		bool? ok = null;
		var target = new MKIdentifier { type = UserDataSyncServiceIdType.UserIdentifier, id = to };
		MKGifts.SendGift(new MKRequestSendGifts.Gift { json = json, targetUser = target }, s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
	}

	[Fact]
	public void SendGetAndRemove()
	{
		string me = NewUser("me"), friend = NewUser("friend");
		SignIn(me);
		Send(friend, "{\"coins\":5}");
		// The sender's own list shows the gift under sent, addressed to the friend's id.
		Assert.Equal(friend, Assert.Single(Get(false).sent).recipient.userId);

		SignIn(friend);
		var gift = Assert.Single(Get(false).received);
		// The sender's name comes from the user record that NewUser created.
		Assert.Equal("me", gift.sender.name);
		Assert.Equal("{\"coins\":5}", gift.json);

		bool? removed = null;
		MKGifts.RemoveGift(gift.id, s => removed = s);
		Assert.True(Run(() => removed != null) && removed.Value);
		Assert.Empty(Get(false).received);

		// Taken off the server as they are fetched.
		SignIn(me);
		Send(friend, "{\"gems\":1}");
		SignIn(friend);
		Assert.Single(Get(true).received);
		Assert.Empty(Get(false).received);
	}
}
