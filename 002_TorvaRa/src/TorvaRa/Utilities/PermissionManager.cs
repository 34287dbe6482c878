using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Device permissions, kept in this device's PlayerPrefs (not synced). This platform shows no permission
	/// dialog: a permission is held once it has been requested.
	/// </summary>
	public static class PermissionManager
	{
		private const string REQUESTED_KEY = "PermissionManager_Requested_";

		public static bool HasPermission(string permission)
		{
			return HasRequestedPermission(permission);
		}

		public static bool HasRequestedPermission(string permission)
		{
			return PlayerPrefs.GetInt(REQUESTED_KEY + permission, 0) == 1;
		}

		public static void RequestPermission(string permission)
		{
			PlayerPrefs.SetInt(REQUESTED_KEY + permission, 1);
			PlayerPrefs.Save();
		}
	}
}
