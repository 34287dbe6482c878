/*
 * A gift record: category, id, sender and recipient users, send time and JSON payload.
 */
using System;

using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking
{
	public class MKGift
	{
		public string category;
		public int id;

		public MKUser sender;
		public MKUser recipient;
		public DateTime sendTime;
		public string json;
	}
}
