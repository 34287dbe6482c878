/*
 * Request to download a named file owned by the given identifier, passing the version the client
 * already has cached.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles
{
	public class MKRequestUserFileDownload : MKRequestBody
	{
		public MKIdentifier fileOwnerIdentifier;
		public string filename;
		public long localCachedVersion;

		public MKRequestUserFileDownload( MKIdentifier fileOwnerIdentifier, string filename, long localCachedVersion )
		{
			this.fileOwnerIdentifier = fileOwnerIdentifier;
			this.filename = filename;
			this.localCachedVersion = localCachedVersion;
		}
	}
}
