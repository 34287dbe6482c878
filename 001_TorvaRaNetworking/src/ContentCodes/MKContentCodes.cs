/*
 * Request and reply shapes for redeeming a content code: the request carries the code string, the
 * reply a JSON payload, and fixed messages name each failure.
 */
namespace TorvaRa.Networking.ContentCodes
{
	public class MKContentCode
	{
		public string json;
	}

	public class MKRequestContentCode : MKRequestBody
	{
		public string code;
		public MKRequestContentCode()
		{ }
		public MKRequestContentCode( string code )
		{
			this.code = code;
		}
	}

	public static class ContentCodeErrors
	{
		public const string NOT_FOUND = "Unable to locate matching code on server.";
		public const string LIMIT_REACHED = "This code has no more uses remaining.";
		public const string INELIGIBLE = "UserID not eligible to redeem this code.";
		public const string ALREADY_REDEEMED = "This code has already been redeemed.";
	}
}
