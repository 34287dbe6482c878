/*
 * Base realtime message carrying a user id and a carriage-return line-feed end tag.
 */
namespace MinoLioShared.RealtimeMessages
{
	public class RealtimeMessage
	{
		public string userId;
		public const string END_MESSAGE_TAG = "\r\n";
	}
}
