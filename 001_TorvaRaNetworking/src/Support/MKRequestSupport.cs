/*
 * Support request carrying an email, a message and device metadata, plus a message length cap and
 * error texts.
 */
namespace TorvaRa.Networking.Support
{
	public class MKRequestSupport : MKRequestBody
	{
		/// <summary>
		/// A const, so it can be read without an instance; the constructors store message as given.
		/// </summary>
		public const int MAX_MESSAGE_LENGTH = 1000;

		public string email;
		public string message;
		public MetaData metaData;

		public MKRequestSupport()
		{ }

		public MKRequestSupport( string email, string message, MetaData metaData )
		{
			this.email = email;
			this.message = message;
			this.metaData = metaData;
		}
	}

	/// <summary>
	/// A struct, so assigning it copies every field.
	/// </summary>
	public struct MetaData
	{
		public string model;
		public int gfxDeviceId;
		public int gfxDeviceVendorId;
		public int gfxMemory;
		public int systemMemory;
		public string processor;
		public string source;
	}

	public static class SupportErrors
	{
		public const string EMAIL_FAILED = "Failed to reach provided email address.";
		public const string TOO_MANY_TICKETS = "Open support ticket limit reached.";
	}
}
