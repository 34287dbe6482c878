/*
 * Empty base class from which the request types derive; MinoLioMessage holds one as its body.
 */
namespace TorvaRa.Networking
{
	public class MKRequestBody
	{
	}
}
