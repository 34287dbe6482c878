// Stand-in for the Unity engine's UploadHandler and DownloadHandler family: no registry serves Unity.
namespace UnityEngine.Networking
{
	public partial class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}

	public partial class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	/// <summary>Holds the response body once the request is done.</summary>
	public partial class DownloadHandler
	{
		public byte[] data { get; private set; }

		internal virtual void SetData(byte[] body) { data = body; }
	}

	public partial class DownloadHandlerBuffer : DownloadHandler
	{
	}

	/// <summary>The body becomes an AssetBundle holding the downloaded bytes.</summary>
	public partial class DownloadHandlerAssetBundle : DownloadHandler
	{
		public AssetBundle assetBundle { get; private set; }

		internal override void SetData(byte[] body)
		{
			base.SetData(body);
			assetBundle = body == null ? null : new AssetBundle(body);
		}
	}
}
