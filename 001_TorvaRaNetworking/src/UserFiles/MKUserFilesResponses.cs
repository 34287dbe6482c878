/*
 * Upload and access modes, list and download replies, and error texts for user files.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TorvaRa.Networking;

namespace TorvaRa.Networking.UserFiles
{
	public enum UploadMode
	{
		/// <summary>
		/// ReplaceExisting is 0, so a mode field left unset means replace.
		/// </summary>
		ReplaceExisting, ErrorIfExists
	}

	public enum FileAccessMode
	{
		Private, Public,
		/// <summary>
		/// Aliases share values, so IsPrivate equals Private.
		/// </summary>
		IsPrivate = Private, IsPublic = Public
	}

	public class MKUserFileListResponse
	{
		/// <summary>
		/// Starts as an empty list, so a fresh response lists no files rather than null.
		/// </summary>
		public List<MKUserFileItem> files = new List<MKUserFileItem>();
	}

	public class MKUserFileDownloadResponse
	{
		public string base64Data;
		public DateTime uploadDate;
	}

	public static class UserFilesErrors
	{
		public const string LIMIT_REACHED = "User allowance for file uploads reached, delete files before uploading more.";
		public const string FILE_NOT_FOUND = "Unable to locate requested file.";
		public const string FAILED_TO_LOAD = "Failed to load file from storage.";
		public const string FAILED_TO_UPLOAD = "Failed to upload file to server.";
		public const string FILE_ALREADY_EXISTS = "File already exists, delete first or upload with UploadMode.ReplaceExisting.";
	}
}
