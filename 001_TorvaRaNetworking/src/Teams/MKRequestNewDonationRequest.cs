/*
 * Request opening a donation request; expires is nullable, so it can be left unset.
 */
using System;

using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	public class MKRequestNewDonationRequest : MKRequestBody
	{
		public string requestData;
		public int requestCount;
		public DateTime? expires;
	}
}
