using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Holds the logged-in sessions, one a network.
	/// </summary>
	public class WellezoUsersessionManager
	{
		private readonly Dictionary<ZDKSNID, WellezoUsersession> mSessions = new Dictionary<ZDKSNID, WellezoUsersession>();

		public static WellezoUsersessionManager Singleton { get; internal set; }

		public void AddSession(WellezoUsersession session)
		{
			mSessions[session.SnId] = session;
			if (!string.IsNullOrEmpty(session.UserId))
			{
				WellezoAuth.NetworkMapForUser(session.UserId, session.SnId);
			}
		}

		/// <summary>
		/// The network's session; without includePending only one that has finished logging in.
		/// </summary>
		public WellezoUsersession GetSession(ZDKSNID snid, bool includePending)
		{
			WellezoUsersession session;
			if (!mSessions.TryGetValue(snid, out session))
			{
				return null;
			}
			return includePending || (session.Processed && !session.Gated && !session.Suspended) ? session : null;
		}

		public void ClearSession(ZDKSNID snid)
		{
			mSessions.Remove(snid);
		}
	}
}
