/*
 * Request listing the files of several owners, each given by an identifier.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles
{
	public class MKRequestUserFilesList : MKRequestBody
	{
		public MKIdentifier[] fileOwnerIdentifiers;

		public MKRequestUserFilesList( MKIdentifier[] fileOwnerIdentifiers )
		{
			this.fileOwnerIdentifiers = fileOwnerIdentifiers;
		}
	}
}
