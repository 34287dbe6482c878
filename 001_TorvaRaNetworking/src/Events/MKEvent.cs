/*
 * An event record with a time window, a leaderboard link and key/value data.
 */
using System;
using System.Collections.Generic;

namespace TorvaRa.Networking.Events
{
	public class MKEvent
	{
		public int id;
		public string name;
		public DateTime start;
		public DateTime end;
		public int leaderboardId;
		public Dictionary<string, object> data;
		public bool isLocalTime;

		/// <summary>
		/// Zero counts as a leaderboard id; only a negative id reports none.
		/// </summary>
		public bool HasLeaderboard { get { return leaderboardId >= 0; } }

		public T TryGetValue<T>( string key, T defaltValue ) where T : IConvertible
		{
			if ( data != null && data.ContainsKey( key ) )
			{
				// A present value that Convert.ChangeType cannot turn into T throws; the default
				// comes back only for a missing key or null data.
				return (T) Convert.ChangeType( data[ key ], typeof( T ) );
			}
			return defaltValue;
		}

		public bool HasData( string key )
		{
			return data != null && data.ContainsKey( key );
		}

		public TimeSpan Duration { get { return end - start; } }
	}
}
