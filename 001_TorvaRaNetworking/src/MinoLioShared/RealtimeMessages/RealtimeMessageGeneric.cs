/*
 * Realtime message carrying a sender client number and a text message.
 */
namespace MinoLioShared.RealtimeMessages
{
	public class RealtimeMessageGeneric : RealtimeMessage
	{
		public int clientFrom;
		public string message;
	}
}
