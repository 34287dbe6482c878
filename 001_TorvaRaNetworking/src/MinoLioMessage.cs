/*
 * Sealed wrapper that carries one request body.
 */
namespace TorvaRa.Networking
{
	public sealed class MinoLioMessage
	{
		public MKRequestBody body;

		public MinoLioMessage()
		{ }

		public MinoLioMessage( MKRequestBody body )
		{
			this.body = body;
		}
	}
}
