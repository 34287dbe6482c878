/*
 * Seeds each service's data straight into the server state under its lock, calls the client API,
 * steps frames until the callback fires, then checks both the callback's values and what the
 * server recorded. Tests whose calls act for the current user sign in a new user first. Names,
 * codes and addresses carry fresh GUIDs so that records left on the shared server by other tests
 * don't match.
 */
using System;
using System.Collections.Generic;
using MinoLioServer;
using TorvaRa.Networking;
using TorvaRa.Networking.AssetBundles;
using TorvaRa.Networking.ContentCodes;
using TorvaRa.Networking.EmailRegistration;
using TorvaRa.Networking.Events;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests.Networking;

/// <summary>
/// Events, config, content codes, email registration, support tickets, receipt validation and asset
/// bundles, each through the client's own call.
/// </summary>
public class ServicesTests : NetworkingTest
{
	public ServicesTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void ActiveEventsAreThoseRunningOrStartingWithinTheLookAhead()
	{
		string name = "Adventure " + Guid.NewGuid();
		var now = DateTime.UtcNow;
		Server.Edit(s =>
		{
			// Running now: it started an hour ago, ends in five hours and has a leaderboard and
			// data.
			s.events.Add(new MKEvent { id = s.NewId(), name = name, start = now.AddHours(-1), end = now.AddHours(5), leaderboardId = 7, data = new Dictionary<string, object> { { "AdventureItem", "Yarn" } } });
			// Starts in 30 h, inside the 48 h look-ahead.
			s.events.Add(new MKEvent { id = s.NewId(), name = name, start = now.AddHours(30), end = now.AddHours(40), leaderboardId = -1 });
			// Starts in 100 h, beyond the look-ahead.
			s.events.Add(new MKEvent { id = s.NewId(), name = name, start = now.AddHours(100), end = now.AddHours(110), leaderboardId = -1 });
			// Ended an hour ago.
			s.events.Add(new MKEvent { id = s.NewId(), name = name, start = now.AddHours(-9), end = now.AddHours(-1), leaderboardId = -1 });
		});
		List<MKEvent> events = null;
		MKEvents.GetActiveEvents(48, e => events = e);
		Assert.True(Run(() => events != null));

		// Of the four events with this name, only the running one and the one starting in 30 h
		// count as active.
		Assert.Equal(2, MKEvents.TryGetEvents(name).Count);
		var running = MKEvents.TryGetFirstEvent(name);
		Assert.True(running.HasLeaderboard);
		// The stored value is returned, not the fallback.
		Assert.Equal("Yarn", running.TryGetValue("AdventureItem", "Socks"));
		// Five hours are left, a little less by now, and one hour has passed since the start, a
		// little more by now.
		Assert.InRange(running.GetTimeRemaining().TotalHours, 4.9, 5);
		Assert.InRange(running.GetTimeSinceStart().TotalHours, 1, 1.1);
	}

	[Fact]
	public void ConfigIsFetchedThenKeptWhileTheServerHasNoNewerVersion()
	{
		// Version 7 sets the trust window to 5,000 ms, along with a plain value.
		Server.Edit(s => s.config = new ConfigRecord { version = 7, values = { { "trustworthyWindowMs", "5000" }, { "gift_limit", "3" } } });
		MKConfig.ConfigData config = null;
		MKConfig.GetConfig(c => config = c);
		Assert.True(Run(() => config != null));
		Assert.Equal(3, config.TryGetValue("gift_limit", 0));
		// Fetching the config applies trustworthyWindowMs: ten seconds past server now lies
		// outside the 5 s window.
		Assert.True(MinoLioTime.IsServerTimeTrustworthy());
		Assert.False(MinoLioTime.IsServerTimeTrustworthy(MinoLioTime.GetServerUTCNow().AddSeconds(10)));

		// The server answers the version alone when the client has it already.
		config = null;
		// config is cleared so the wait below only sees the second fetch's callback.
		MKConfig.GetConfig(c => config = c);
		Assert.True(Run(() => config != null));
		Assert.Equal(3, config.TryGetValue("gift_limit", 0));
	}

	[Fact]
	public void ContentCodesRedeemOnceAndRunOut()
	{
		// SPRING plus six upper-case hex characters from a fresh GUID.
		string code = "SPRING" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
		Server.Edit(s =>
		{
			s.contentCodes[code] = new ContentCodeRecord { json = "{\"rewards\":[]}", usesLeft = 1 };
			// The X variant has no uses left.
			s.contentCodes[code + "X"] = new ContentCodeRecord { json = "{}", usesLeft = 0 };
		});
		SignIn(NewUser());

		(string error, MKContentCode content)? result = null;
		// The lower-case form still redeems the upper-case code.
		MKContentCodes.RequestContent(code.ToLower(), (e, c) => result = (e, c));
		Assert.True(Run(() => result != null));
		Assert.Equal("{\"rewards\":[]}", result.Value.content.json);

		// Already redeemed: refused on the device, with no request.
		result = null;
		MKContentCodes.RequestContent(code, (e, c) => result = (e, c));
		// The callback fires before RequestContent returns, so the result is read without stepping
		// frames.
		Assert.Equal(ContentCodeErrors.ALREADY_REDEEMED, result.Value.error);

		result = null;
		MKContentCodes.RequestContent(code + "X", (e, c) => result = (e, c));
		Assert.True(Run(() => result != null));
		// A code with no uses left gives LIMIT_REACHED and no content.
		Assert.Equal((ContentCodeErrors.LIMIT_REACHED, null), result.Value);
	}

	[Fact]
	public void EmailRegistersThenVerifiesWithItsCode()
	{
		string email = Guid.NewGuid().ToString("N") + "@example.com";
		bool? ok = null;
		MKEmailRegistration.RegisterEmail(email, "Jude", "Cat", true, s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.Equal(EmailStatus.Registered, Status(email));

		ok = null;
		MKEmailRegistration.VerifyEmail(email, "wrong", s => ok = s);
		Assert.True(Run(() => ok != null));
		// A wrong code gets an answer, and the answer is false.
		Assert.False(ok);

		ok = null;
		// The right code is read from the server state, where registration stored it.
		MKEmailRegistration.VerifyEmail(email, Server.State.emails[email].verificationCode, s => ok = s);
		Assert.True(Run(() => ok != null) && ok.Value);
		Assert.Equal(EmailStatus.Verified, Status(email));

		ok = null;
		// A malformed address is refused.
		MKEmailRegistration.RegisterEmail("not an address", "", "", false, s => ok = s);
		Assert.True(Run(() => ok != null));
		Assert.False(ok);
	}

	/// <summary>
	/// Reads an address's status through the client, failing if no answer comes in time.
	/// </summary>
	static EmailStatus Status(string email)
	{
		EmailStatus? status = null;
		MKEmailRegistration.CheckEmailStatus(email, s => status = s);
		Assert.True(Run(() => status != null));
		return status.Value;
	}

	[Fact]
	public void SupportTicketsAreKeptUpToTheOpenLimit()
	{
		string me = NewUser();
		SignIn(me);
		// Runs one past the limit: the first MaxOpenTickets requests succeed and the last gets
		// MaxTicketLimit.
		for (int i = 0; i <= MinoLioStandInServer.MaxOpenTickets; i++)
		{
			(bool success, MKSupport.Error error)? result = null;
			MKSupport.SendSupportRequest("jude@example.com", "My cats ran off " + i, (s, e) => result = (s, e));
			Assert.True(Run(() => result != null));
			Assert.Equal(i < MinoLioStandInServer.MaxOpenTickets ? (true, MKSupport.Error.None) : (false, MKSupport.Error.MaxTicketLimit), result.Value);
		}
		// The refused request stored no ticket, so the user holds exactly the limit.
		Assert.Equal(MinoLioStandInServer.MaxOpenTickets, Server.State.tickets.FindAll(t => t.userId == me).Count);
	}

	[Fact]
	public void ReceiptValidationIsRefused()
	{
		SignIn(NewUser());
		// A product built on the device with a 0.99 USD price, which the server is expected to
		// record as localizedAmount.
		var product = new Product(new ProductDefinition("gem_pack", ProductType.Consumable), new ProductMetadata("$0.99", "Gems", "", "USD", 0.99m));
		(bool verified, bool appsFlyer)? result = null;
		MKReceiptValidation.VerifyReceipt(new PurchaseEventArgs(product), (v, a) => result = (v, a));
		Assert.True(Run(() => result != null));
		// Both flags come back false, yet the server keeps a record of the attempt with its
		// product id and price.
		Assert.Equal((false, false), result.Value);
		Assert.Contains(Server.State.receipts, r => r.productId == "gem_pack" && r.localizedAmount == 0.99m);
	}

	[Fact]
	public void AssetBundleManifestAndBundleDownload()
	{
		Server.Edit(s =>
		{
			// A version 4 manifest listing one bundle, whose bytes are served base64-encoded under
			// the same name.
			s.bundleManifest = new MKBundleManifest
			{
				buildVersion = 4,
				bundles = new[] { new MKBundleManifest.ManifestEntry { bundle = "cats", hash = "0123456789abcdef0123456789abcdef", crc = 0, buildTime = DateTime.UtcNow } },
			};
			s.bundleFiles["cats"] = Convert.ToBase64String(new byte[] { 9, 8, 7 });
		});
		bool? ready = null;
		MKAssetBundles.Initialize(s => ready = s, true);
		Assert.True(Run(() => ready != null) && ready.Value);
		Assert.Equal(new List<string> { "cats" }, MKAssetBundles.GetAllBundles());

		bool? loaded = null;
		var ticket = MKAssetBundles.CreateBundleTicket("cats");
		// KeepLoaded leaves the bundle in memory after the callback, so IsBundleLoaded can be
		// checked.
		ticket.onComplete = s => { loaded = s; return MKAssetBundles.PostLoadAction.KeepLoaded; };
		ticket.Load();
		Assert.True(Run(() => loaded != null) && loaded.Value);
		Assert.True(MKAssetBundles.IsBundleLoaded("cats"));
		// A bundle missing from the manifest gets no ticket.
		Assert.Null(MKAssetBundles.CreateBundleTicket("dogs"));
		// Unloaded so the bundle doesn't stay loaded into later tests.
		MKAssetBundles.UnloadAllBundles(true);
	}
}
