/*
 * Checks the client's local helpers with no server: the server clock offset and how long it stays
 * trustworthy, detection of a clock set back, version packing, compression, conditions on stored
 * user data and the token-bucket rate limiter. xUnit builds a new instance for each test, so this
 * constructor runs before every test. It resets the engine host, gives it a new data folder and
 * wipes user data, so state written by one test does not reach the next. Static switches that
 * outlive the instance, such as TimeCheatDetection, are set back by the test that changes them.
 */
using System;
using System.IO;
using System.Text;
using TorvaRa.Networking;
using TorvaRa.Networking.ABTesting;
using TorvaRa.Networking.Realtime;
using TorvaRa.Networking.UserData;
using UnityEngine;
using Xunit;

public class NetworkingUtilsTests
{
	public NetworkingUtilsTests()
	{
		EngineHost.Reset();
		// A random folder name under the temp directory gives each test instance its own data
		// location.
		EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "torvara-tests", Path.GetRandomFileName());
		MKUserData.DeleteAll(true);
	}

	[Fact]
	public void ServerOffsetFollowsTheReplyTimestamp()
	{
		// A one-day window (86,400,000 ms = 24 h), so the two-day check below falls outside it.
		MinoLioTime.SetTrustworthyWindow(86400000);
		long sent = MinoLioTime.GetLocalUTCNowTimestamp();
		// The reply's server timestamp is one hour (3,600,000 ms) ahead of the send time; the
		// range below allows up to a second less, as local time moves on between taking sent and
		// handling the reply.
		MinoLioTime.SetOffsetFromRequest(sent, new MKResponseData(sent + 3600000, null));

		Assert.InRange(MinoLioTime.OffsetFromServerMilliseconds, 3599000, 3600000);
		Assert.True(MinoLioTime.RefreshedSinceStartOrResume);
		Assert.InRange(MinoLioTime.GetServerUTCNow() - DateTime.UtcNow, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(61));
		// The offset is also saved as a string under this prefs key, which is where a later run
		// reads it back from.
		Assert.Equal(MinoLioTime.OffsetFromServerMilliseconds.ToString(), PlayerPrefs.GetString("MinoLio_Time_Delta_MS"));

		// Trusted up to the window past the last sync, not after.
		Assert.True(MinoLioTime.IsServerTimeTrustworthy());
		// Two days past server now lies outside the one-day window, so it is not trusted while
		// cheat detection is on.
		Assert.False(MinoLioTime.IsServerTimeTrustworthy(MinoLioTime.GetServerUTCNow().AddDays(2)));
		MinoLioTime.TimeCheatDetection = false;
		// With TimeCheatDetection off, the same time counts as trustworthy.
		Assert.True(MinoLioTime.IsServerTimeTrustworthy(MinoLioTime.GetServerUTCNow().AddDays(2)));
		// Restored because the flag is static and would otherwise carry into later tests.
		MinoLioTime.TimeCheatDetection = true;
	}

	[Fact]
	public void ServerTimeUsesTheOffsetSavedByAnEarlierRun()
	{
		// Seeds the prefs as an earlier run would have left them: a two-hour offset (7,200,000
		// ms).
		PlayerPrefs.SetString("MinoLio_Time_Delta_MS", "7200000");
		// A new run: nothing read from the prefs yet.
		typeof(MinoLioTime).GetField("needsCacheLoad", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
		// The in-memory offset is zeroed, so the two hours can only come from the prefs value
		// loaded once needsCacheLoad is set.
		typeof(MinoLioTime).GetField("offsetFromServerMilliseconds", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0L);

		// Reading server time is expected to load the saved offset first, landing about 120
		// minutes ahead of local UTC.
		Assert.InRange(MinoLioTime.GetServerUTCNow() - DateTime.UtcNow, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(121));
	}

	[Fact]
	public void ClientClockSetBackIsTimeTravel()
	{
		// On a fresh data folder no most-future time is recorded yet, so nothing counts as time
		// travel.
		Assert.False(MinoLioTime.CheckClientTimeTravel());
		// A recorded most-future time five hours ahead makes the present clock look set back.
		PlayerPrefs.SetString("MinoLio_Time_MostFutureTime", DateTime.UtcNow.AddHours(5).ToString());
		Assert.True(MinoLioTime.CheckClientTimeTravel());
		// The second call returns false: a set-back clock is reported once, not on every check.
		Assert.False(MinoLioTime.CheckClientTimeTravel());
	}

	[Fact]
	public void VersionsPackAndUnpack()
	{
		// Packing is major × 10000 + minor × 100 + patch: 1.2.3 gives 10000 + 200 + 3 = 10203.
		Assert.Equal(10203, VersionUtils.GetVersionInteger("1.2.3"));
		// A part that isn't a number makes the whole result 0.
		Assert.Equal(0, VersionUtils.GetVersionInteger("1.x"));
		Assert.Equal("1.2.3", VersionUtils.GetVersionString(10203));
		// Unpacking reverses it: 305 splits into 0, 3 and 5, and 7 into 0, 0 and 7.
		Assert.Equal("0.3.5", VersionUtils.GetVersionString(305));
		Assert.Equal("0.0.7", VersionUtils.GetVersionString(7));
		// A missing patch part is filled in with 0.
		Assert.Equal("1.2.0", VersionUtils.GetSafeVersionString("1.2"));
	}

	[Fact]
	public void CompressionRoundTrips()
	{
		// The 5,000 repeated characters make the text compressible; the accented characters check
		// that non-ASCII text comes back unchanged.
		string text = "{\"kitty\":\"Jude\",\"emoji\":\"\u00e9\u00e8\"}" + new string('x', 5000);
		byte[] packed = CompressionUtils.Compress(text);

		Assert.True(packed.Length < Encoding.UTF8.GetByteCount(text));
		Assert.Equal(text, CompressionUtils.DecompressToString(packed));
		// Null input gives null instead of throwing.
		Assert.Null(CompressionUtils.DecompressToBytes(null));
	}

	[Fact]
	public void ConditionsCompareStoredData()
	{
		var handler = new TestConditionHandler();
		MKUserData.SetInt("level", 5);
		MKUserData.SetBool("paid", true);
		MKUserData.SetFloat("ratio", 0.5f);
		MKUserData.SetLong("coins", 9000000000L);

		// The condition's string value is parsed and compared with the stored int: 5 > 4 holds and
		// 5 < 4 does not.
		Assert.True(handler.CheckCondition(Condition("level", ConditionOperator.GreaterThan, "4", ConditionType.Integer)));
		Assert.False(handler.CheckCondition(Condition("level", ConditionOperator.LessThan, "4", ConditionType.Integer)));
		// A value that doesn't parse as an integer makes the condition false.
		Assert.False(handler.CheckCondition(Condition("level", ConditionOperator.Equals, "five", ConditionType.Integer)));
		// A key that was never stored fails even a NotEquals check.
		Assert.False(handler.CheckCondition(Condition("missing", ConditionOperator.NotEquals, "1", ConditionType.Integer)));
		// Booleans order true above false, so the stored true is greater than "false".
		Assert.True(handler.CheckCondition(Condition("paid", ConditionOperator.GreaterThan, "false", ConditionType.Boolean)));
		Assert.True(handler.CheckCondition(Condition("ratio", ConditionOperator.LessThan, "1", ConditionType.Float)));
		// 9,000,000,000 is beyond int range, so only the Long type can compare it.
		Assert.True(handler.CheckCondition(Condition("coins", ConditionOperator.Equals, "9000000000", ConditionType.Long)));

		// A Custom condition is false until a handler is registered for its key; after that, the
		// handler's result decides.
		Assert.False(handler.CheckCondition(Condition("vip", ConditionOperator.Equals, "1", ConditionType.Custom)));
		handler.RegisterCustomHandler("vip", (key, op, value) => value == "1");
		Assert.True(handler.CheckCondition(Condition("vip", ConditionOperator.Equals, "1", ConditionType.Custom)));
	}

	static TestCondition Condition(string key, ConditionOperator op, string value, ConditionType type)
	{
		return new TestCondition { key = key, opr = op, value = value, type = type };
	}

	[Fact]
	public void RateLimiterRefillsOneTokenPerInterval()
	{
		// Each step advances 0.25 s, so four steps make up the 1 s refill interval.
		EngineHost.FixedStep = 0.25f;
		// A bucket of two tokens, with one added back each second.
		var limiter = new RateLimiter(2, 1f);
		limiter.ConsumeTokens(1);
		limiter.ConsumeTokens(1);
		Assert.False(limiter.HasTokens());

		// Five steps pass 1.25 s, which is enough for one token but not two.
		Frames(5);
		Assert.True(limiter.HasTokens());
		limiter.ConsumeTokens(1);
		Assert.False(limiter.HasTokens());

		// A long wait refills no more than the bucket holds.
		Frames(40);
		// Forty steps (10 s) would add ten tokens, yet taking two empties the bucket, so it
		// stopped filling at its size of two.
		Assert.True(limiter.HasTokens());
		limiter.ConsumeTokens(2);
		Assert.False(limiter.HasTokens());
		// UnlimitedRate reports tokens without any ever being added.
		Assert.True(new UnlimitedRate().HasTokens());
	}

	/// <summary>
	/// Steps the engine host count times; with the FixedStep set above, each step is 0.25 s of game
	/// time.
	/// </summary>
	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineHost.Step();
	}
}
