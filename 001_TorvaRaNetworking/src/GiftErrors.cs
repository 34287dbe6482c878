/*
 * Fixed error messages for gift requests: an empty list, a missing user id, or a partial posting
 * failure.
 */
using TorvaRa.Networking;

namespace TorvaRa.Networking
{
	public static class GiftErrors
	{
		public const string NO_GIFTS = "Gift list was empty.";
		public const string NULL_USER_ID = "Request must specify a userId.";
		public const string ONE_OR_MORE_FAILED = "Failed to post one or more of the gifts.";
	}
}
