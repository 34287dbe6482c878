/*
 * Request asking for events, with a look-ahead window counted in hours.
 */
namespace TorvaRa.Networking.Events
{
	public class MKRequestActiveEvents : MKRequestBody
	{
		public int lookAheadHours;
	}
}
