using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The DRAVALIN system: the DAPI client, the user key store and the session manager, and the managers that use them.
	/// </summary>
	public class DRAVALIN
	{
		public DRAVALIN(DRAVALINComponent component, Dictionary<string, object> config)
		{
			Component = component;
			Config = config;
		}

		public DRAVALINComponent Component { get; private set; }
		public Dictionary<string, object> Config { get; private set; }
		public DapiClientV2 Dapi { get; private set; }
		public WellezoUserKeyStore KeyStore { get; private set; }
		public WellezoUsersessionManager SessionManager { get; private set; }

		public virtual void SetUp()
		{
			Dapi = DapiClientV2.Singleton = new DapiClientV2();
			KeyStore = WellezoUserKeyStore.Singleton = new WellezoUserKeyStore();
			SessionManager = WellezoUsersessionManager.Singleton = new WellezoUsersessionManager();
			WellezoExperimentManager.Initialize(Dapi);
			WellezoTrack.Initialize(Dapi);
		}
	}
}
