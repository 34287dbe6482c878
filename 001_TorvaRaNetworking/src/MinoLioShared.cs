/*
 * Shared pieces: the IVersioned contract, which MKBundleManifest and MKConfigResponse implement,
 * and fixed error texts for general and config failures.
 */
using System;
using System.Linq;

namespace TorvaRa.Networking
{
	public interface IVersioned
	{
		int Version { get; }
	}

	/// <summary>
	/// These are compile-time constants, so their text is copied into any code that references
	/// them.
	/// </summary>
	public static class Errors
	{
		public const string SERVER_EXCEPTION = "An exception occurred whilst processing this request.";
		public const string UNABLE_TO_PARSE_BODY = "Unable to parse request body.";
		public const string BAD_REQUEST_HEADER = "Bad request headers.";
		public const string USER_NOT_FOUND = "Failed to locate userID for specified identifier.";
		public const string BAD_REQUEST_DATA = "Request had some invalid data.";
	}

	public static class ConfigErrors
	{
		public const string NOT_FOUND = "Failed to load config from database.";
	}
}
