// Replacement for the Unity HTTP client library: real requests over System.Net.Http, answered on the main thread during a frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		private static readonly HttpClient sClient = new HttpClient();

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = new Uri(uri);
		}

		public string method;
		public Uri uri;
		public Headers headers = new Headers();
		public byte[] bytes;
		public Response response;
		public bool isDone;
		public int artificialLatencyMilliseconds;
		public bool artificialFailure;

		/// <summary>
		/// Starts the request and returns at once; the callback runs on the main thread in a later frame.
		/// </summary>
		public void Send(Action<Request> callback)
		{
			Dispatcher.Ensure();
			Task.Run(async () =>
			{
				await Task.Delay(artificialLatencyMilliseconds);
				response = artificialFailure ? null : await Fetch();
				Dispatcher.Enqueue(() =>
				{
					isDone = true;
					if (callback != null)
					{
						callback(this);
					}
				});
			});
		}

		private async Task<Response> Fetch()
		{
			try
			{
				Uri target = uri;
				// Reading HTTP_REDIRECT to send the path and query to another host belongs to this
				// stub only; the Unity HTTP library sends to the uri as given.
				string redirect = Environment.GetEnvironmentVariable("HTTP_REDIRECT");
				if (!string.IsNullOrEmpty(redirect))
				{
					target = new Uri(new Uri(redirect), uri.PathAndQuery);
				}
				HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), target);
				if (bytes != null)
				{
					message.Content = new ByteArrayContent(bytes);
				}
				foreach (KeyValuePair<string, string> header in headers.ToDictionary())
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				HttpResponseMessage answer = await sClient.SendAsync(message);
				Response result = new Response();
				result.status = (int)answer.StatusCode;
				result.bytes = await answer.Content.ReadAsByteArrayAsync();
				return result;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}

	public class Headers
	{
		private readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>();

		public void Add(string name, string value)
		{
			mHeaders[name] = value;
		}

		public Dictionary<string, string> ToDictionary()
		{
			return new Dictionary<string, string>(mHeaders);
		}
	}

	public class Response
	{
		public int status;
		public byte[] bytes;

		public string Text
		{
			get { return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes); }
		}
	}

	public static class URL
	{
		public static string Encode(string value)
		{
			return Uri.EscapeDataString(value);
		}
	}

	/// <summary>
	/// Runs the finished requests' callbacks on the main thread, from the player loop.
	/// </summary>
	public class Dispatcher : MonoBehaviour
	{
		private static Dispatcher sInstance;
		private static readonly Queue<Action> sPending = new Queue<Action>();

		internal static void Ensure()
		{
			if (sInstance == null)
			{
				sInstance = new GameObject("HTTP").AddComponent<Dispatcher>();
			}
		}

		internal static void Enqueue(Action action)
		{
			lock (sPending)
			{
				sPending.Enqueue(action);
			}
		}

		private void Update()
		{
			Action[] ready;
			lock (sPending)
			{
				ready = sPending.ToArray();
				sPending.Clear();
			}
			foreach (Action action in ready)
			{
				action();
			}
		}
	}
}
