/*
 * Upload request carrying a file name, its content as base64 text, what to do if the name already
 * exists, and whether the file is private or public.
 */
namespace TorvaRa.Networking.UserFiles
{
	public class MKRequestUserFilesUpload : MKRequestBody
	{
		public string fileName;
		public string base64Data;
		public UploadMode uploadMode;
		public FileAccessMode fileMode;

		public MKRequestUserFilesUpload( string fileName, string base64Data, UploadMode uploadMode, FileAccessMode fileMode )
		{
			this.fileName = fileName;
			this.base64Data = base64Data;
			this.uploadMode = uploadMode;
			this.fileMode = fileMode;
		}
	}
}
