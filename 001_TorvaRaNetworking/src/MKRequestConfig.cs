/*
 * Config request carrying the client's version number; the parameterless constructor leaves it at
 * 0.
 */
namespace TorvaRa.Networking
{
	public class MKRequestConfig : MKRequestBody
	{
		public int clientVersion;

		public MKRequestConfig()
		{ }

		public MKRequestConfig( int clientVersion )
			: base()
		{
			this.clientVersion = clientVersion;
		}
	}
}
