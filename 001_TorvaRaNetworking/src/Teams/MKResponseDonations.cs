/*
 * Reply records for team donations: a single donated item with its donor and count, and a donation
 * request tracking requested against donated counts, with an optional expiry.
 */
using System;

using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.Teams
{
	public class MKDonatedItem
	{
		public int id;
		public MKUser donor;
		public DateTime donationTime;
		public int donationCount;
		public string donationData;
	}

	public class MKDonationRequest
	{
		public int id;
		public MKUser requestingUser;
		public DateTime created;
		public DateTime? expires;
		public int requestedCount;
		public int donatedCount;
		public string requestdata;
	}
}
