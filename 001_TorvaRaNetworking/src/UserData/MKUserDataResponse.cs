/*
 * Reply pairing the server's stored user data with its version number.
 */
namespace TorvaRa.Networking.UserData
{
	public class MKUserDataResponse
	{
		public MKUserDataCollection serverData;
		public int serverVersion;

		public MKUserDataResponse()
		{ }

		public MKUserDataResponse( int serverVersion, MKUserDataCollection serverData )
		{
			this.serverVersion = serverVersion;
			this.serverData = serverData;
		}
	}
}
