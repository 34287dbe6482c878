/*
 * Empty request asking for donated items.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	public class MKRequestDonatedItems : MKRequestBody
	{
	}
}
