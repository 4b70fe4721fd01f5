namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The social networks a player can log in with.
	/// </summary>
	public enum ZDKSNID
	{
		Facebook = 1,
		Google,
		WellezoWithFriends,
	}
}
