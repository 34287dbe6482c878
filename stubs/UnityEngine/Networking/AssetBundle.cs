// Stand-in for the Unity engine's AssetBundle, Hash128, Caching and WWW: no registry serves Unity.
namespace UnityEngine
{
	/// <summary>A downloaded bundle: its bytes, with nothing loaded out of them.</summary>
	public partial class AssetBundle : Object
	{
		private byte[] bytes;

		internal AssetBundle(byte[] bytes) { this.bytes = bytes; }

		public void Unload(bool unloadAllLoadedObjects) { bytes = null; }
	}

	public partial struct Hash128
	{
		private string hex;

		public static Hash128 Parse(string hashString) => new Hash128 { hex = (hashString ?? "").ToLowerInvariant() };

		public override string ToString() => hex ?? "";
	}

	/// <summary>No download cache is kept, so no version is ever cached.</summary>
	public static partial class Caching
	{
		public static bool IsVersionCached(string url, Hash128 hash) => false;
	}

	public partial class WWW
	{
		/// <summary>Percent-encodes a URL part, spaces as '+'.</summary>
		public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
	}
}
