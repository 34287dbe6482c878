/*
 * Groups gifts into those the user sent and those received.
 */
using System.Collections.Generic;

namespace TorvaRa.Networking
{
	public class MKGiftCollection
	{
		public List<MKGift> sent;
		public List<MKGift> received;
	}
}
