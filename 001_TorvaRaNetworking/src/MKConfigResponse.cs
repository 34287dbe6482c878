/*
 * A config string paired with its version, which IVersioned exposes through Version.
 */
using System;

namespace TorvaRa.Networking
{
	public class MKConfigResponse : IVersioned
	{
		public int version;
		public string config;

		public int Version { get { return version; } }

		public MKConfigResponse()
		{ }

		public MKConfigResponse( int version, string config )
		{
			this.version = version;
			this.config = config;
		}
	}
}
