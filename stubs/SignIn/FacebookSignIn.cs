// Stand-in for the Facebook sign-in SDK: the signed-in user, permissions, sign-out and the request dialog, as a run sets them; nobody is signed in by default.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook
{
	public static class FacebookSignIn
	{
		public static string UserId;
		public static string AccessToken;

		/// <summary>
		/// The permissions the user grants when asked.
		/// </summary>
		public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

		public static bool IsSignedIn
		{
			get { return !string.IsNullOrEmpty(UserId); }
		}

		public static void AskPermission(string permission, Action<bool> callback)
		{
			callback(IsSignedIn && GrantedPermissions.Contains(permission));
		}

		public static void SignOut()
		{
			UserId = null;
			AccessToken = null;
		}

		/// <summary>
		/// The request dialog: the signed-in user sends the request to the friends given, and the callback gets them; null when it can't be sent.
		/// </summary>
		public static void RequestDialog(string[] to, string title, string message, Dictionary<string, string> data, Action<List<string>> callback)
		{
			callback(IsSignedIn && to != null ? to.ToList() : null);
		}
	}
}
