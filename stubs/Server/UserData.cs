// Stand-in for the game's server: "userdata", each user's key/value data with its version.
using System.Collections.Generic;
using TorvaRa.Networking.UserData;

namespace MinoLioServer
{
	public partial class MinoLioStandInServer
	{
		void RegisterUserData()
		{
			On<MKRequestUserDataLoad>( "userdata", ( caller, body ) =>
			{
				var record = DataOf( Need( caller ) );
				return new MKUserDataResponse( record.version, record.data );
			} );
			On<MKRequestUserDataChanges>( "userdata", SaveUserData );
		}

		/// <summary>
		/// A save made from the server's current version (or a full replace, or onto no data) is
		/// applied and answered with a null serverData and the new version; any other is a conflict,
		/// answered with the stored data and version, and nothing applied.
		/// </summary>
		object SaveUserData( string caller, MKRequestUserDataChanges body )
		{
			var record = DataOf( Need( caller ) );
			if ( !body.fullReplace && body.clientVersion != record.version && record.version != 0 )
				return new MKUserDataResponse( record.version, record.data );

			var changes = body.changes ?? new MKUserDataCollection();
			if ( body.fullReplace ) record.data = new MKUserDataCollection();
			Upsert( record.data.integers, changes.integers );
			Upsert( record.data.floats, changes.floats );
			Upsert( record.data.strings, changes.strings );
			foreach ( var key in body.deleteKeys ?? new List<string>() )
			{
				record.data.integers.Remove( key );
				record.data.floats.Remove( key );
				record.data.strings.Remove( key );
			}
			record.version++;
			return new MKUserDataResponse( record.version, null );
		}

		static void Upsert<T>( Dictionary<string, T> target, Dictionary<string, T> changes )
		{
			if ( changes == null ) return;
			foreach ( var pair in changes ) target[ pair.Key ] = pair.Value;
		}

		UserDataRecord DataOf( string userId )
		{
			if ( !State.userData.TryGetValue( userId, out var record ) )
				State.userData[ userId ] = record = new UserDataRecord();
			return record;
		}
	}
}
