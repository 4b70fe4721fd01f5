// Stand-in for the Google Play Games plugin: the platform answers for the Social local user that a run signs in.
using UnityEngine;

namespace GooglePlayGames
{
	public static class PlayGamesPlatform
	{
		public static bool DebugLogEnabled;

		public static void Activate()
		{
		}

		/// <summary>
		/// True when the user is signed in; the token itself comes from the native side.
		/// </summary>
		public static bool GetToken(out string authToken, out string email, out AndroidJavaObject activity)
		{
			authToken = null;
			email = null;
			activity = null;
			return Social.localUser.authenticated;
		}
	}
}

namespace GooglePlayGames.OurUtils
{
	public static class PlayGamesHelperObject
	{
		public static void CreateObject()
		{
		}
	}
}
