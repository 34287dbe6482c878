/*
 * Request naming the ids of the gifts to remove.
 */
using System.Collections.Generic;

namespace TorvaRa.Networking
{
	public class MKRequestRemoveGifts : MKRequestBody
	{
		public List<int> giftIds;
	}
}
