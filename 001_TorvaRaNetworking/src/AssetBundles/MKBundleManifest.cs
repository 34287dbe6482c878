/*
 * A bundle manifest whose entries are looked up by position or name, with buildVersion exposed
 * through IVersioned, plus the request that asks for a manifest by platform.
 */
using System;

namespace TorvaRa.Networking.AssetBundles
{
	public class MKBundleManifest : IVersioned
	{
		public ManifestEntry[] bundles;
		public int buildVersion;

		public int Length { get { return bundles == null ? 0 : bundles.Length; } }

		public ManifestEntry this[ int index ] { get { return bundles[ index ]; } }

		/// <summary>
		/// A linear scan by name; an unknown name yields a default entry whose bundle is null and
		/// whose crc is 0.
		/// </summary>
		public ManifestEntry this[ string bundleName ]
		{
			get
			{
				foreach ( var b in bundles ) if ( b.bundle == bundleName ) return b;
				return default ( ManifestEntry );
			}
		}

		public int Version
		{
			get { return buildVersion; }
		}

		public bool Contains( string bundleName )
		{
			for ( int j = 0; j < bundles.Length; j++ )
			{
				if ( bundles[ j ].bundle == bundleName ) return true;
			}

			return false;
		}

		public struct ManifestEntry
		{
			public DateTime buildTime;
			public string bundle;
			public string hash;
			public uint crc;
		}
	}

	public class MKRequestBundleManifest : MKRequestBody
	{
		public string platform;

		/// <summary>
		/// A call of new MKRequestBundleManifest() binds to this constructor rather than the one
		/// with an optional argument; both leave platform null.
		/// </summary>
		public MKRequestBundleManifest()
		{ }

		public MKRequestBundleManifest( string platform = null )
			: base()
		{
			this.platform = platform;
		}
	}

	public class BundleErrors
	{
		public const string NO_MANIFEST = "Unable to find appropriate manifest for requested version.";
	}
}
