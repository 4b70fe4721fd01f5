using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	public delegate void BFCallback(Dictionary<string, object> data, string errorMessage);

	/// <summary>
	/// Keeps the callbacks that the native side answers by key, through WellezoUnityCallbacks.
	/// </summary>
	public static class WellezoCallbackHelper
	{
		private static int sNextKey = 0;
		private static readonly Dictionary<string, BFCallback> sCallbacks = new Dictionary<string, BFCallback>();

		public static string AddCallbackObjectToCallbackDictionary(BFCallback callback)
		{
			string key = "bf" + WellezoConvert.ToStringInvariant(sNextKey++);
			sCallbacks[key] = callback;
			return key;
		}

		/// <summary>
		/// The callback stored under the key, taken out so that it runs once.
		/// </summary>
		public static BFCallback TakeCallback(string key)
		{
			BFCallback callback;
			if (key == null || !sCallbacks.TryGetValue(key, out callback))
			{
				return null;
			}
			sCallbacks.Remove(key);
			return callback;
		}
	}
}
