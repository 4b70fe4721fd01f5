using System;
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Looks up, for each zid, its network id, its player ids by app and its other networks.
	/// </summary>
	public class WellezoIdentityManager
	{
		private static WellezoIdentityManager sInstance;

		public static WellezoIdentityManager Singleton
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new WellezoIdentityManager();
				}
				return sInstance;
			}
		}

		/// <summary>
		/// The answer is {"list": [{"networkId": {"zid": ...}, "playerIds": {appId: {zid: {"playerId": ...}}}, "otherNetworkIds": [{"snId": ...}]}]};
		/// null appIds and snIds ask for every app and every network.
		/// </summary>
		public void GetUserPlayerIdsInNetwork(List<string> zids, List<string> appIds, List<string> snIds, bool sendImmediately, Action<Dictionary<string, object>, string> callback)
		{
			Dictionary<string, object> args = DapiClientV2.ParamsToHash("zids", zids);
			if (appIds != null)
			{
				args["appIds"] = appIds;
			}
			if (snIds != null)
			{
				args["snIds"] = snIds;
			}
			DapiClientV2.Singleton.Call("identity.getUserPlayerIdsInNetwork", string.Empty, args, sendImmediately, response => {
				callback(response.Error ? null : response.Data as Dictionary<string, object>, response.ErrorMessage);
			});
		}
	}
}
