/*
 * Gift fetch request with a flag to remove received gifts when they are fetched.
 */
namespace TorvaRa.Networking
{
	public class MKRequestGetGifts : MKRequestBody
	{
		public bool removeReceivedOnGet;
	}
}
