using System;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The sign-in events that the social networks and the install tracker listen to.
	/// </summary>
	public static class WellezoAuth
	{
		/// <summary>
		/// Every network but the one given is to log out.
		/// </summary>
		public static event Action<ZDKSNID> OnLogoutExcept;

		/// <summary>
		/// A network's user now maps to this player.
		/// </summary>
		public static event Action<string, ZDKSNID> OnNetworkMapForUser;

		public static void LogoutExcept(ZDKSNID snid)
		{
			if (OnLogoutExcept != null)
			{
				OnLogoutExcept(snid);
			}
		}

		internal static void NetworkMapForUser(string networkUserId, ZDKSNID snid)
		{
			if (OnNetworkMapForUser != null)
			{
				OnNetworkMapForUser(networkUserId, snid);
			}
		}
	}
}
