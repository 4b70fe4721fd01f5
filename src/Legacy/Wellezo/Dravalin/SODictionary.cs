using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// A dictionary of T keyed by string, as the social networks keep friends and achievements.
	/// </summary>
	public class SODictionary<T> : Dictionary<string, T>
	{
	}
}
