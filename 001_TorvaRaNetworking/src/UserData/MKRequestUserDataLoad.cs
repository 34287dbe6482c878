/*
 * Load request with the client version and an optional key list; specificKeys defaults to null.
 */
using System.Collections.Generic;

namespace TorvaRa.Networking.UserData
{
	public class MKRequestUserDataLoad : MKRequestBody
	{
		public int clientVersion;
		public List<string> specificKeys;

		public MKRequestUserDataLoad()
		{ }

		public MKRequestUserDataLoad( int clientVersion, List<string> specificKeys = null )
		{
			this.clientVersion = clientVersion;
			this.specificKeys = specificKeys;
		}
	}
}
