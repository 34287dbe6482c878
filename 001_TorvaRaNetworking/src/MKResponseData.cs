/*
 * Response envelope pairing a server timestamp with an untyped payload object.
 */
namespace TorvaRa.Networking
{
	public class MKResponseData
	{
		public long serverTimestamp;
		public object responseData;

		public MKResponseData()
		{ }

		public MKResponseData( long serverTimestamp, object responseData )
		{
			this.serverTimestamp = serverTimestamp;
			this.responseData = responseData;
		}
	}
}
