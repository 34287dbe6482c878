/*
 * Starts the client's connection poll against the fixture's server and checks that the poll's
 * replies set the server clock offset, and that a closed port makes the poll report the connection
 * lost.
 */
using System.Net;
using System.Net.Sockets;
using TorvaRa.Networking;
using UnityEngine;
using Xunit;

namespace Tests.Networking;

public class ConnectivityTests : NetworkingTest
{
	public ConnectivityTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void ThePollFollowsTheServerAndItsRepliesSetTheServerClock()
	{
		// The server's clock runs one hour ahead, so the offset should come out near 3,600,000 ms.
		Server.ClockSkewMs = 3600000;
		SetSetting("connectionTestFrequency", 1);
		EngineHost.RunInitializeHooks(typeof(MinoLio).Assembly);

		Assert.True(Run(() => MKConnect.Connected));
		Assert.True(MinoLioTime.RefreshedSinceStartOrResume);
		Assert.InRange(MinoLioTime.GetServerUTCNowTimestamp() - MinoLioTime.GetLocalUTCNowTimestamp(), 3590000, 3610000);
		Assert.True(MinoLioTime.IsServerTimeTrustworthy());
		Assert.False(MinoLioTime.IsServerTimeTrustworthy(MinoLioTime.GetServerUTCNow().AddDays(2)));
		Server.ClockSkewMs = 0;
		// With the skew back at zero, one connect reply moves the offset back to near zero.
		Post("connect", new MKRequestBody());
		Assert.InRange(MinoLioTime.GetServerUTCNowTimestamp() - MinoLioTime.GetLocalUTCNowTimestamp(), -1000, 1000);

		// Nothing listening: the next poll reports the connection lost.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		// Starting and stopping a listener on port 0 yields a free local port with nothing
		// listening on it.
		probe.Start();
		string deadUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		PointAt(deadUrl);
		Assert.True(Run(() => !MKConnect.Connected));
	}
}
