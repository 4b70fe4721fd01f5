namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Whether a network may log in by itself; stored in a preference whose unset value allows it.
	/// </summary>
	public enum PreferenceLoginState
	{
		Login_Enable = 0,
		Login_Optout = 1,
	}
}
