/*
 * User sync actions; each alias reuses an earlier value, so Set equals AssignIdentifier.
 */
namespace TorvaRa.Networking.UserIdentification
{
	public enum UserDataSyncServiceAction
	{
		NewUnidentifiedUser,
		NewIdentifiedUser,
		UnassignIdentifier,
		AssignIdentifier,
		Sync,
		GetUserById,
		DeleteUser,
		ReassignIdentifier,
		Get = GetUserById,
		PostOnly = NewIdentifiedUser,
		PostNew = ReassignIdentifier,
		Remove = UnassignIdentifier,
		Set = AssignIdentifier,
	}
}
