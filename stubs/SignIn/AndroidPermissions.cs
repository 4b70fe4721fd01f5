// Stand-in for the Android runtime permissions plugin: grants what a run grants, nothing by default.
using System;
using System.Collections.Generic;

namespace Wellezo.Core.AndroidPermissions
{
	public enum PermissionTypes
	{
		GetAccounts,
	}

	public interface IAndroidPermissions
	{
		bool CheckPermission(PermissionTypes permission);
		bool ShouldShowRequestPermissionRationale(PermissionTypes permission);
		void RequestPermissions(PermissionTypes[] permissions, Action<Dictionary<PermissionTypes, bool>> callback);
	}

	public static class AndroidPermissionsHelper
	{
		/// <summary>
		/// The permissions the user grants when asked.
		/// </summary>
		public static readonly HashSet<PermissionTypes> Granted = new HashSet<PermissionTypes>();

		public static IAndroidPermissions Controller { get; private set; }

		public static void Initialize()
		{
			Controller = new Permissions();
		}

		public static bool ValidatePermissions(Dictionary<PermissionTypes, bool> response)
		{
			return response != null && !response.ContainsValue(false);
		}

		private class Permissions : IAndroidPermissions
		{
			public bool CheckPermission(PermissionTypes permission)
			{
				return Granted.Contains(permission);
			}

			public bool ShouldShowRequestPermissionRationale(PermissionTypes permission)
			{
				return false;
			}

			/// <summary>
			/// Answers at once from Granted and shows no dialog; on a device Android asks the user
			/// and answers later.
			/// </summary>
			public void RequestPermissions(PermissionTypes[] permissions, Action<Dictionary<PermissionTypes, bool>> callback)
			{
				Dictionary<PermissionTypes, bool> response = new Dictionary<PermissionTypes, bool>();
				foreach (PermissionTypes permission in permissions)
				{
					response[permission] = Granted.Contains(permission);
				}
				callback(response);
			}
		}
	}
}
