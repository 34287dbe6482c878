/*
 * Request sending gifts, each a JSON payload addressed to one target user identifier.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking
{
	public class MKRequestSendGifts : MKRequestBody
	{
		public Gift[] gifts;

		public struct Gift
		{
			public string json;
			public MKIdentifier targetUser;
		}
	}
}
