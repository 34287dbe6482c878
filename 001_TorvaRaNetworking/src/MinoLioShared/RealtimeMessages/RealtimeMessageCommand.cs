/*
 * Realtime command message: a command string, with named constants for join, leave, ping, pong and
 * disconnect, plus a data string.
 */
namespace MinoLioShared.RealtimeMessages
{
	public class RealtimeMessageCommand : RealtimeMessage
	{
		public const string Join = "JOIN";
		public const string Leave = "LEAVE";
		public const string Ping = "PING";
		public const string Pong = "PONG";
		public const string Disconnect = "DISCONNECT";

		public string command;
		public string data;
	}
}
