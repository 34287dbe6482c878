/*
 * Delete request naming files and the user id; the constructor takes userId first.
 */
namespace TorvaRa.Networking.UserFiles
{
	public class MKRequestUserFilesDelete : MKRequestBody
	{
		public string[] filenames;
		public string userId;

		public MKRequestUserFilesDelete( string userId, string[] filenames )
		{
			this.userId = userId;
			this.filenames = filenames;
		}
	}
}
