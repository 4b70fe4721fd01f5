namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The kinds of device the game runs on.
	/// </summary>
	public enum DRAVALINClientID
	{
		iPad,
		Kindle,
		AndroidTablet,
		AndroidPhone,
	}
}
