/*
 * Request donating a count toward one donation request.
 */
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	public class MKRequestMakeDonation : MKRequestBody
	{
		public int donationRequestId;
		public int donationCount;
	}
}
