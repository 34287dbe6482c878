/*
 * Request listing the ids of the donations to collect.
 */
using System.Collections.Generic;

using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	public class MKRequestCollectDonations : MKRequestBody
	{
		public List<int> ids;
	}
}
