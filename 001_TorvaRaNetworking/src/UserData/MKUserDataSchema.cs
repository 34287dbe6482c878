/*
 * Typed key/value store for user data, kept as three dictionaries for ints, floats and strings.
 * The typed setters add or overwrite, and the typed getters fall back to a default the caller
 * supplies; each routes through one generic helper over the matching dictionary. A key can live in
 * more than one dictionary at once, since each type is stored apart.
 */
using System;
using System.Collections.Generic;

namespace TorvaRa.Networking.UserData
{
	public enum ValueTypes
	{
		Int, Float, String
	}

	public class MKUserDataCollection
	{
		public Dictionary<string, int> integers = new Dictionary<string, int>();
		public Dictionary<string, float> floats = new Dictionary<string, float>();
		public Dictionary<string, string> strings = new Dictionary<string, string>();

		/// <summary>
		/// Checks for null because the public fields can be reassigned; a key held in two
		/// dictionaries counts twice.
		/// </summary>
		public int TotalPrefs {
			get
			{
				var total = 0;
				if ( integers != null ) total += integers.Count;
				if ( floats != null ) total += floats.Count;
				if ( strings != null ) total += strings.Count;
				return total;
			}
		}

		public MKUserDataCollection()
		{
			integers = new Dictionary<string, int>();
			floats = new Dictionary<string, float>();
			strings = new Dictionary<string, string>();
		}

		/// <summary>
		/// True if the key exists under any of the three types; all three dictionaries must be
		/// non-null.
		/// </summary>
		public bool HasKey( string key )
		{
			return integers.ContainsKey( key ) || floats.ContainsKey( key ) || strings.ContainsKey( key );
		}

		public void Clear()
		{
			integers.Clear();
			floats.Clear();
			strings.Clear();
		}

		public void SetInt( string key, int value )
		{
			Set<int>( key, value, integers );
		}

		public void SetFloat( string key, float value )
		{
			Set<float>( key, value, floats );
		}

		public void SetString( string key, string value )
		{
			Set<string>( key, value, strings );
		}

		public int GetInt( string key, int defaultValue )
		{
			return Get<int>( key, defaultValue, integers );
		}

		public float GetFloat( string key, float defaultValue )
		{
			return Get<float>( key, defaultValue, floats );
		}

		public string GetString( string key, string defaultValue = null )
		{
			return Get<string>( key, defaultValue, strings );
		}

		private void Set<T>( string key, T value, Dictionary<string, T> dict )
		{
			if ( dict.ContainsKey( key ) )
			{
				dict[ key ] = value;
			}
			else
			{
				dict.Add( key, value );
			}
		}

		/// <summary>
		/// A missing key returns defaultValue unchanged, so GetInt("x", 5) on an empty store gives
		/// 5.
		/// </summary>
		private T Get<T>( string key, T defaultValue, Dictionary<string, T> dict )
		{
			if ( dict.ContainsKey( key ) )
			{
				return dict[ key ];
			}
			else
			{
				return defaultValue;
			}
		}
	}

	public static class UserDataErrors
	{
		public const string FAILED_TO_LOAD_ERROR = "Failed to load user data.";
	}
}
