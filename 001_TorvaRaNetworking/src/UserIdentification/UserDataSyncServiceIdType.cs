/*
 * Identifier kinds; DevicePlatform and UserIdentifier alias Device and User.
 */
namespace TorvaRa.Networking.UserIdentification
{
	public enum UserDataSyncServiceIdType
	{
		Facebook,
		GameCenter,
		GooglePlay,
		Device,
		User,
		DevicePlatform = Device,
		UserIdentifier = User
	}
}
