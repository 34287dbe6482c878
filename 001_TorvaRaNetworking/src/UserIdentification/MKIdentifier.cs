/*
 * An id of one identifier type, linked to a user id.
 */
namespace TorvaRa.Networking.UserIdentification
{
	public class MKIdentifier
	{
		public UserDataSyncServiceIdType type { get; set; }
		public string id { get; set; }
		public string userId { get; set; }
	}
}
