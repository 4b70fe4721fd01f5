namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// A model filled from parsed JSON.
	/// </summary>
	public interface ILoadJson
	{
		/// <summary>
		/// Fills the model; false when the JSON has the wrong shape.
		/// </summary>
		bool LoadJson(object json);
	}
}
