/*
 * Listing entry for one file: size, name, upload date and owner.
 */
using System;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles
{
	public class MKUserFileItem
	{
		public int size;
		public string name;
		public DateTime uploadDate;
		public MKIdentifier owner;
	}
}
