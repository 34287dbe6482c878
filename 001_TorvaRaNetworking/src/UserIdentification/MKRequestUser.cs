/*
 * User identification requests: a general one whose action picks the operation on an identifier
 * and user, a link request with an external user id, access token and disconnect flag, and a
 * request linking several identifiers.
 */
using System.Collections.Generic;

namespace TorvaRa.Networking.UserIdentification
{
	public class MKRequestUser : MKRequestBody
	{
		public UserDataSyncServiceAction action;
		public UserDataSyncServiceIdType idType;
		public MKIdentifier identifier;
		public MKUser user;

		/// <summary>
		/// Leaves action and idType at their first members, NewUnidentifiedUser and the first id
		/// type.
		/// </summary>
		public MKRequestUser()
		{
		}
		public MKRequestUser( UserDataSyncServiceAction action, UserDataSyncServiceIdType idType, MKIdentifier identifier, MKUser user )
		{
			this.action = action;
			this.idType = idType;
			this.identifier = identifier;
			this.user = user;
		}
	}

	public class MKRequestFacebookLink : MKRequestBody
	{
		public string facebookUserId;
		public string facebookAccessToken;
		public bool disconnect;
	}

	public class MKRequestUserIdLink : MKRequestBody
	{
		public List<MKIdentifier> identifiers;

		public MKRequestUserIdLink( List<MKIdentifier> identifiers )
			: base()
		{
			this.identifiers = identifiers;
		}
	}
}
