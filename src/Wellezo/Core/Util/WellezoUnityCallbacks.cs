using System.Collections.Generic;
using Legacy.Wellezo.Dravalin;
using Legacy.Wellezo.Dravalin.ZMiniJSON;
using UnityEngine;

namespace Wellezo.Core.Util
{
	/// <summary>
	/// Where the native side answers: each message is one JSON object with the callback key, and its data or error.
	/// </summary>
	public class WellezoUnityCallbacks : MonoBehaviour
	{
		public const string kCallbackKey = "callbackKey";
		public const string kData = "data";
		public const string kError = "error";

		/// <summary>
		/// Runs the callback stored under the message's key, once.
		/// </summary>
		public void NativeCallback(string message)
		{
			Dictionary<string, object> answer = Json.Deserialize(message) as Dictionary<string, object>;
			if (answer == null)
			{
				return;
			}
			BFCallback callback = WellezoCallbackHelper.TakeCallback(answer.GetOrDefault(kCallbackKey, (string)null));
			if (callback != null)
			{
				callback(answer.GetDictionary(kData), answer.GetOrDefault(kError, (string)null));
			}
		}
	}
}
