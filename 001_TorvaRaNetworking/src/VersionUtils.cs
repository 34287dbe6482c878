/*
 * Converts between dotted version strings and packed integers that hold two decimal digits per
 * part, with major in the ten-thousands.
 */
using System;
using System.Linq;

namespace TorvaRa.Networking
{
	public static class VersionUtils
	{
		public static string GetSafeVersionString( string versionString )
		{
			var version = new Version( versionString );
			// Version reports missing parts as -1, so the clamp turns "1.2" into "1.2.0"; any
			// revision is dropped.
			return String.Format( "{0}.{1}.{2}", Math.Max( 0, version.Major ), Math.Max( 0, version.Minor ), Math.Max( 0, version.Build ) );
		}

		public static string GetVersionString( int packedVersionInt )
		{
			if ( packedVersionInt >= 10000 )
			{
				// 10203 gives major 1, then minor 2, leaving 3: "1.2.3".
				var major = packedVersionInt / 10000;
				packedVersionInt -= major * 10000;
				var minor = packedVersionInt / 100;
				packedVersionInt -= minor * 100;
				return String.Format( "{0}.{1}.{2}", major, minor, packedVersionInt );
			}
			else if ( packedVersionInt >= 100 )
			{
				var minor = packedVersionInt / 100;
				var bug = packedVersionInt - (minor * 100);
				return String.Format( "0.{0}.{1}", minor, bug );
			}
			else
			{
				return String.Format( "0.0.{0}", packedVersionInt );
			}
		}

		public static int GetVersionInteger( string versionString )
		{
			try
			{
				var chunks = versionString.Split( '.' );
				var chunksPower = 0;
				var value = 0;
				for ( int chunkIndex = chunks.Length - 1; chunkIndex >= 0; chunkIndex-- )
				{
					var chunkValue = Int32.Parse( chunks[ chunkIndex ] );
					// Parts are read right to left, each worth 100 times the one after it: "1.2.3"
					// becomes 3 + 200 + 10000 = 10203. Any part that cannot be parsed makes the
					// method return 0.
					value += (int) (chunkValue * Math.Pow( 10, chunksPower ));
					chunksPower += 2;
				}
				return value;
			}
			catch
			{
				return 0;
			}
		}
	}
}
