/*
 * Batched user data changes: typed values, keys to delete, a full-replace flag and the client
 * version. Merge folds a later batch into this one, with later values and deletions winning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorvaRa.Networking.UserData
{
	public class MKRequestUserDataChanges : MKRequestBody
	{
		public MKUserDataCollection changes;
		public List<string> deleteKeys;
		public bool fullReplace;
		public int clientVersion;

		public MKRequestUserDataChanges()
		{ }

		public MKRequestUserDataChanges( MKUserDataCollection changes, List<string> deleteKeys, bool fullReplace, int clientVersion )
		{
			this.changes = changes;
			this.deleteKeys = deleteKeys;
			this.fullReplace = fullReplace;
			this.clientVersion = clientVersion;
		}

		public void ClearAll()
		{
			if ( changes != null )
				changes.Clear();
			if ( deleteKeys != null )
				deleteKeys.Clear();
			clientVersion = 0;
			fullReplace = false;
		}

		/// <summary>
		/// Both objects need changes and deleteKeys set; fullReplace and clientVersion are left as
		/// they are.
		/// </summary>
		public void Merge( MKRequestUserDataChanges other )
		{
			if ( other == this )
				return;

			// merge the diff dictionaries
			MergeDict( this.changes.integers, other.changes.integers );
			MergeDict( this.changes.floats, other.changes.floats );
			MergeDict( this.changes.strings, other.changes.strings );

			// copy over any delete keys
			foreach ( var key in other.deleteKeys )
			{
				if ( changes.integers.ContainsKey( key ) ) changes.integers.Remove( key );
				if ( changes.floats.ContainsKey( key ) ) changes.floats.Remove( key );
				if ( changes.strings.ContainsKey( key ) ) changes.strings.Remove( key );
				if ( !deleteKeys.Contains( key ) )
					deleteKeys.Add( key );
			}
		}

		void MergeDict<T>( Dictionary<string, T> source, Dictionary<string, T> other )
		{
			if ( source == other )
				return;
			foreach ( var key in other.Keys )
			{
				if ( source.ContainsKey( key ) )
				{
					source[ key ] = other[ key ];
				}
				else
				{
					source.Add( key, other[ key ] );
				}
				// A key written again is dropped from the pending deletions, so a later set undoes
				// an earlier delete.
				if ( deleteKeys.Contains( key ) ) deleteKeys.Remove( key );
			}
		}
	}
}
