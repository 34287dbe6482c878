/*
 * Empty request asking for the active donation requests.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	public class MKRequestActiveDonationRequests : MKRequestBody
	{
	}
}
