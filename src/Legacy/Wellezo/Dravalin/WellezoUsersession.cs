namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// A player's session on one network, and how far its login has come.
	/// </summary>
	public class WellezoUsersession
	{
		public WellezoUsersession(ZDKSNID snId, string appId)
		{
			SnId = snId;
			AppId = appId;
			Gated = true;
		}

		public ZDKSNID SnId { get; private set; }
		public string AppId { get; private set; }
		public long Zid { get; set; }
		public string UserId { get; set; }
		public string PlayerId { get; set; }
		public string SessionToken { get; set; }
		public string Expires { get; set; }

		/// <summary>
		/// True until the player id is known.
		/// </summary>
		public bool Gated { get; set; }
		public bool New { get; set; }
		public bool Processed { get; set; }
		public bool Suspended { get; set; }
	}
}
