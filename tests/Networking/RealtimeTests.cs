/*
 * Connects two realtime TCP clients to the server's socket port, puts both in one room and sends
 * three messages through a limiter holding one token, refilled every 0.2 s. The local run helper
 * updates both clients on each frame, because their queues and message handlers advance in Update.
 * Both clients are closed in finally, so a failing assert leaves no open sockets.
 */
using System.Collections.Generic;
using System.Linq;
using MinoLioShared.RealtimeMessages;
using Newtonsoft.Json;
using TorvaRa.Networking.Realtime;
using Xunit;

namespace Tests.Networking;

public class RealtimeTests : NetworkingTest
{
	public RealtimeTests(ServerFixture fixture) : base(fixture) { }

	[Fact]
	public void ClientsInARoomExchangeMessagesAtTheLimitersRate()
	{
		string me = NewUser();
		SignIn(me);
		var limiter = new RateLimiter(1, 0.2f);
		var sender = new MinoLioTcpClient("127.0.0.1", Server.TcpPort, limiter);
		var receiver = new MinoLioTcpClient("127.0.0.1", Server.TcpPort);
		var received = new List<RealtimeMessageGeneric>();
		// Messages of this type are collected in arrival order for the asserts.
		receiver.SetMessageHandler(typeof(RealtimeMessageGeneric), m => received.Add((RealtimeMessageGeneric)m));
		System.Func<System.Func<bool>, bool> run = done => Run(() =>
		{
			sender.Update();
			receiver.Update();
			return done();
		});
		try
		{
			Assert.True(run(() => sender.Ready && receiver.Ready));
			int pongs = Server.Realtime.Pongs;
			sender.JoinRoom("lobby", "cat race");
			receiver.JoinRoom("lobby", "cat race");
			// Joining, each is PINGed and its client answers PONG by itself.
			Assert.True(run(() => Server.Realtime.Rooms.Count(r => r == "lobby cat_race") == 2 && Server.Realtime.Pongs >= pongs + 2));

			// One token: the first message goes at once, the others wait in the queue for Update.
			Assert.True(run(() => limiter.HasTokens()));
			// TypeNameHandling.All writes the message's type name into the JSON.
			var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
			var sent = new[] { "one", "two", "three" }.Select(text => sender.SendRawMessage(JsonConvert.SerializeObject(new RealtimeMessageGeneric { userId = me, message = text }, settings))).ToList();
			// SendRawMessage returns true only for the message sent at once; the two queued ones
			// return false.
			Assert.Equal(new[] { true, false, false }, sent);
			Assert.True(run(() => received.Count == 3));
			Assert.Equal(new[] { "one", "two", "three" }, received.Select(m => m.message));
			Assert.All(received, m => Assert.Equal(me, m.userId));
			// Each message arrives with a positive clientFrom, which the sender never set.
			Assert.All(received, m => Assert.True(m.clientFrom > 0));
		}
		finally
		{
			sender.Close();
			receiver.Close();
		}
	}
}
