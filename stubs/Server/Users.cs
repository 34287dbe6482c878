// Stand-in for the game's server: "users", user ids and the identifiers (device, platform, Facebook) linked to them.
using System;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		void RegisterUsers()
		{
			On<MKRequestUser>( "users", UserAction );
			On<MKRequestFacebookLink>( "users", FacebookLink );
			On<MKRequestUserIdLink>( "users", ( caller, body ) =>
				( body.identifiers ?? new System.Collections.Generic.List<MKIdentifier>() ).Select( i => new MKIdentifier { type = i.type, id = i.id, userId = ResolveUser( i ) } ).ToList() );
		}

		/// <summary>
		/// The client's action names map onto 001's numbers: Get = GetUserById, PostOnly =
		/// NewIdentifiedUser, PostNew = ReassignIdentifier, Set = AssignIdentifier, Remove =
		/// UnassignIdentifier. "Not found" is a success with a null user.
		/// </summary>
		object UserAction( string caller, MKRequestUser body )
		{
			var identifier = body.identifier;
			switch ( body.action )
			{
				case UserDataSyncServiceAction.GetUserById:
					return UserOf( ResolveUser( identifier ) );

				case UserDataSyncServiceAction.NewIdentifiedUser:
					string userId = Guid.NewGuid().ToString( "N" );
					State.users[ userId ] = new UserRecord { name = body.user?.name };
					if ( identifier != null && !string.IsNullOrEmpty( identifier.id ) )
						State.identifiers[ Key( identifier ) ] = userId;
					return UserOf( userId );

				case UserDataSyncServiceAction.ReassignIdentifier:
					if ( !IsLinkable( identifier ) ) return false;
					State.identifiers[ Key( identifier ) ] = identifier.userId;
					return true;

				case UserDataSyncServiceAction.AssignIdentifier:
					if ( !IsLinkable( identifier ) ) return false;
					if ( State.identifiers.TryGetValue( Key( identifier ), out var owner ) && owner != identifier.userId ) return false;
					State.identifiers[ Key( identifier ) ] = identifier.userId;
					return true;

				case UserDataSyncServiceAction.UnassignIdentifier:
					if ( identifier == null || !State.identifiers.TryGetValue( Key( identifier ), out owner ) || owner != identifier.userId ) return false;
					return State.identifiers.Remove( Key( identifier ) );

				case UserDataSyncServiceAction.Sync:
					if ( body.user == null || body.user.userId != caller ) return false;
					State.users[ caller ].name = body.user.name;
					return true;
			}
			throw new ServerError( Errors.BAD_REQUEST_DATA );
		}

		/// <summary>
		/// The token can't be checked here, so it is trusted. Connect answers the Facebook id's owner,
		/// linking it to the caller when it has none; disconnect unlinks it from the caller.
		/// </summary>
		object FacebookLink( string caller, MKRequestFacebookLink body )
		{
			Need( caller );
			if ( string.IsNullOrEmpty( body.facebookUserId ) ) throw new ServerError( Errors.BAD_REQUEST_DATA );
			string key = Key( UserDataSyncServiceIdType.Facebook, body.facebookUserId );
			State.identifiers.TryGetValue( key, out var owner );
			if ( body.disconnect )
			{
				if ( owner == caller ) State.identifiers.Remove( key );
				return null;
			}
			if ( owner == null ) State.identifiers[ key ] = owner = caller;
			return UserOf( owner );
		}

		bool IsLinkable( MKIdentifier identifier )
		{
			return identifier != null && !string.IsNullOrEmpty( identifier.id ) && identifier.userId != null && State.users.ContainsKey( identifier.userId )
				&& identifier.type != UserDataSyncServiceIdType.User;
		}

		/// <summary>
		/// A User identifier names the user itself; any other type goes through its link, falling back
		/// on the userId it carries.
		/// </summary>
		string ResolveUser( MKIdentifier identifier )
		{
			if ( identifier == null ) return null;
			if ( identifier.type == UserDataSyncServiceIdType.User )
				return identifier.id != null && State.users.ContainsKey( identifier.id ) ? identifier.id : null;
			if ( identifier.id != null && State.identifiers.TryGetValue( Key( identifier ), out var userId ) ) return userId;
			return identifier.userId != null && State.users.ContainsKey( identifier.userId ) ? identifier.userId : null;
		}

		MKUser UserOf( string userId )
		{
			return userId != null && State.users.TryGetValue( userId, out var user ) ? new MKUser( userId, user.name ) : null;
		}

		/// <summary>
		/// The key of a linked identifier in ServerState.identifiers.
		/// </summary>
		public static string Key( UserDataSyncServiceIdType type, string id ) { return (int) type + ":" + id; }
		static string Key( MKIdentifier identifier ) { return Key( identifier.type, identifier.id ); }
	}
}
