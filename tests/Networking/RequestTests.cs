using System.Collections.Generic;
using TorvaRa.Networking;
using Xunit;

namespace Tests.Networking;

/// <summary>
/// MinoLio's request plumbing, then the error paths the jobs rest on.
/// </summary>
public class RequestTests : NetworkingTest
{
	public RequestTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void NetworkErrorsAreRetriedUpToTheAttemptsAndHttpErrorsAreNot()
	{
		// With three attempts, a dropping server sees three connections, while a 500 reply sees
		// one: only network failures are retried.
		SetSetting("sendAttempts", 3);
		using (var dropping = new BrokenServer())
		{
			PointAt(dropping.Url);
			Assert.True(Post("connect", new MKRequestBody()).IsError);
			Assert.Equal(3, dropping.Connections);
		}
		using (var failing = new BrokenServer(BrokenServer.Http("500 Internal Server Error", "")))
		{
			PointAt(failing.Url);
			var response = Post("connect", new MKRequestBody());
			Assert.Contains("500", response.error);
			Assert.Equal(1, failing.Connections);
		}
	}

	[Fact]
	public void KilledRequestsCallNothingBackAndLeaveNoProgress()
	{
		// These stay null unless a callback runs, so the final check proves no killed request
		// called back.
		var responses = new MinoLio.Response[3];
		using (var hanging = new BrokenServer(hang: true))
		{
			PointAt(hanging.Url);
			var ids = new int[3];
			for (int i = 0; i < 3; i++)
			{
				int n = i;
				ids[i] = MinoLio.SendPostRequest("connect", null, new MKRequestBody(), r => responses[n] = r);
			}
			// While the hanging server holds the request open, progress is below one; once killed
			// it reads -1.
			Assert.InRange(MinoLio.GetUploadProgress(ids[0]), 0f, 0.99f);
			Assert.InRange(MinoLio.GetDownloadProgress(ids[0]), 0f, 0.99f);

			Assert.True(MinoLio.KillRequest(ids[0]));
			Assert.False(MinoLio.KillRequest(ids[0]));
			Assert.Equal(-1f, MinoLio.GetUploadProgress(ids[0]));
			MinoLio.KillAllRequests();
			Assert.Equal(-1f, MinoLio.GetDownloadProgress(ids[2]));
		}
		// A request sent after them ends after their aborts have.
		PointAt(Server.Url);
		Assert.False(Post("connect", new MKRequestBody()).IsError);
		Assert.All(responses, Assert.Null);
	}

	[Fact]
	public void ReservedHeadersAreRefusedOthersSent()
	{
		bool called = false;
		// A return of -1 marks a refused request; its callback never runs, so called stays false.
		Assert.Equal(-1, MinoLio.SendPostRequest("connect", new Dictionary<string, string> { { "appVersion", "9.9.9" } }, new MKRequestBody(), r => called = true));
		MinoLio.Response response = null;
		Assert.NotEqual(-1, MinoLio.SendPostRequest("connect", new Dictionary<string, string> { { "X-Trace", "1" } }, new MKRequestBody(), r => response = r));
		Assert.True(Run(() => response != null));
		Assert.Equal("true", response.json);
		Assert.False(called);
	}

	[Fact]
	public void AnHttpErrorHandsOnTheServersMessage()
	{
		var response = Post("gift", new MKRequestConfig(1));
		Assert.Equal("No handler for MKRequestConfig at /gift", response.error);
		Assert.Null(response.json);
	}

	[Fact]
	public void AReplyThatIsNotMKResponseDataIsAnError()
	{
		// An empty body and an HTML page, both under 200, fail parsing alike.
		foreach (var body in new[] { "", "<html>Service moved</html>" })
		{
			using (var other = new BrokenServer(BrokenServer.Http("200 OK", body)))
			{
				PointAt(other.Url);
				var response = Post("connect", new MKRequestBody());
				Assert.Equal("Failed to parse response as MKResponseData.", response.error);
				Assert.Null(response.json);
			}
		}
	}
}
