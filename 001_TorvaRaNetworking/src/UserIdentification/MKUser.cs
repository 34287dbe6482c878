/*
 * User id and name, able to build identifiers tied to itself.
 */
namespace TorvaRa.Networking.UserIdentification
{
	public class MKUser
	{
		public string userId;
		public string name;

		public MKUser ()
		{
		}

		public MKUser (string userId, string name)
		{
			this.userId = userId;
			this.name = name;
		}

		/// <summary>
		/// The new identifier copies this.userId, so call it after userId is set.
		/// </summary>
		public MKIdentifier CreateIdentifier( UserDataSyncServiceIdType platform, string id )
		{
			return new UserIdentification.MKIdentifier()
			{
				id = id,
				type = platform,
				userId = this.userId,
			};
		}
	}
}
