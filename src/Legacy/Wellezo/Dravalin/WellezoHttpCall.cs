using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// A component that sends one HTTP request and hands the finished request to its callback.
	/// </summary>
	public class WellezoHttpCall : MonoBehaviour
	{
		public delegate void WellezoHttpCallback(HTTP.Request request);

		/// <summary>
		/// Sends the payload as JSON (no body when null) with the given headers.
		/// </summary>
		public void ZGCall(string url, Dictionary<string, object> payload, Dictionary<string, string> headers, string method, WellezoHttpCallback callback)
		{
			HTTP.Request request = new HTTP.Request(method, url);
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					request.headers.Add(header.Key, header.Value);
				}
			}
			if (payload != null)
			{
				request.bytes = Encoding.UTF8.GetBytes(ZMiniJSON.Json.Serialize(payload));
			}
			Send(request, callback, false);
		}

		/// <summary>
		/// Sends a ready body; with destroyWhenDone the component goes once the callback has run.
		/// </summary>
		public void ZGCallEncodedPayload(string url, string payload, string method, WellezoHttpCallback callback, bool destroyWhenDone)
		{
			HTTP.Request request = new HTTP.Request(method, url);
			if (!string.IsNullOrEmpty(payload))
			{
				request.bytes = Encoding.UTF8.GetBytes(payload);
			}
			Send(request, callback, destroyWhenDone);
		}

		private void Send(HTTP.Request request, WellezoHttpCallback callback, bool destroyWhenDone)
		{
			request.Send(delegate(HTTP.Request done) {
				if (callback != null)
				{
					callback(done);
				}
				if (destroyWhenDone)
				{
					Destroy(this);
				}
			});
		}
	}
}
