/*
 * Sends DAPI calls as one JSON POST of {"calls": [{"method", "params"}, ...]}, adding a token
 * header when a session is set. Queued calls wait in mQueue until the per-frame update that the
 * constructor hooks up, and are then sent together. Immediate calls go out alone. Answers are
 * matched to calls by position in the answer's "calls" list. A missing answer, a non-2xx status or
 * a count mismatch fails the whole batch, and Fail then decides for each call whether to answer
 * it, retry it or drop it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

namespace Legacy.Wellezo.Dravalin
{
	public delegate void DapiResponseCallback(DapiResponse response);

	/// <summary>
	/// A job queue based client for DAPI: queued calls go out together on the next frame, immediate ones at once.
	/// </summary>
	public class DapiClientV2
	{
		/// <summary>
		/// A failed call with a category is re-queued while its incremented RetryCount stays at
		/// most 3; the next failure drops it.
		/// </summary>
		private const int kMaxRetries = 3;
		/// <summary>
		/// Every call retried from one failed batch waits this long, counted from the moment the
		/// failure was handled.
		/// </summary>
		private const long kRetryDelayMilliseconds = 500;

		/// <summary>
		/// Holds both new queued calls and calls waiting for a retry.
		/// </summary>
		private readonly List<DapiCallV2> mQueue = new List<DapiCallV2>();

		/// <summary>
		/// The client of the running DRAVALIN system.
		/// </summary>
		public static DapiClientV2 Singleton { get; internal set; }

		/// <summary>
		/// Raised with a category and the number of its calls dropped after their retries ran out.
		/// </summary>
		public event Action<string, int> CallsLost;

		/// <summary>
		/// Subscribes to the static PerFrameUpdate event, so each frame sends whatever queued calls
		/// are ready.
		/// </summary>
		public DapiClientV2()
		{
			DRAVALINComponent.PerFrameUpdate += SendQueued;
		}

		public WellezoUsersession CurrentSessionObject { get; private set; }

		public long Zid
		{
			// Zid is 0 while no session is set.
			get { return CurrentSessionObject == null ? 0 : CurrentSessionObject.Zid; }
		}

		public void SetToUserContext(WellezoUsersession session)
		{
			CurrentSessionObject = session;
		}

		/// <summary>
		/// Drops the session, so that the next calls go out anonymously.
		/// </summary>
		public void SetToPublic()
		{
			CurrentSessionObject = null;
		}

		public static Dictionary<string, object> ParamsToHash(params object[] keysAndValues)
		{
			Dictionary<string, object> hash = new Dictionary<string, object>();
			// Reads the arguments as key/value pairs, with keys converted to invariant strings. A
			// trailing odd element is ignored, and a repeated key keeps its last value. For
			// example, ("a", 1, "b") gives {"a": 1}.
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				hash[WellezoConvert.ToStringInvariant(keysAndValues[i])] = keysAndValues[i + 1];
			}
			return hash;
		}

		public void CallImmediate(string method, Dictionary<string, object> args, DapiResponseCallback callback)
		{
			// With an empty category, a failure answers the callback at once and is never retried.
			Call(method, string.Empty, args, true, callback);
		}

		public void Call(string method, string category, Dictionary<string, object> args, bool sendImmediately, DapiResponseCallback callback)
		{
			Call(new DapiCallV2(method, args, category, callback), sendImmediately);
		}

		public void Call(DapiCallV2 call, bool sendImmediately)
		{
			// An immediate call goes out on its own, skipping the queue's CanSendNow and
			// retry-time checks.
			if (sendImmediately)
			{
				Send(new List<DapiCallV2> { call });
			}
			else
			{
				mQueue.Add(call);
			}
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		private void SendQueued()
		{
			// Every queued call gets its Update first. It is picked only if it can be sent now and
			// its retry time has been reached, and all picked calls share one request.
			List<DapiCallV2> ready = new List<DapiCallV2>();
			foreach (DapiCallV2 call in mQueue)
			{
				call.Update(this);
				if (call.CanSendNow(this) && call.NextRetryTimeStamp <= Now())
				{
					ready.Add(call);
				}
			}
			if (ready.Count > 0)
			{
				// Picked calls leave the queue before sending, so a failed call comes back only
				// through Fail, carrying its new retry time.
				mQueue.RemoveAll(ready.Contains);
				Send(ready);
			}
		}

		private void Send(List<DapiCallV2> calls)
		{
			List<object> body = new List<object>();
			foreach (DapiCallV2 call in calls)
			{
				body.Add(ParamsToHash("method", call.MethodName, "params", call.Arguments));
			}
			HTTP.Request request = new HTTP.Request("POST", WellezoConstants.DapiUrl);
			request.headers.Add("Content-Type", "application/json");
			// After SetToPublic, no Authorization header is sent.
			if (CurrentSessionObject != null)
			{
				request.headers.Add("Authorization", "Token " + CurrentSessionObject.SessionToken);
			}
			request.bytes = Encoding.UTF8.GetBytes(Json.Serialize(ParamsToHash("calls", body)));
			request.Send(delegate(HTTP.Request done) {
				List<object> results = null;
				// A missing response or a non-2xx status leaves results null, which fails every
				// call in the batch.
				if (done.response != null && done.response.status >= 200 && done.response.status < 300)
				{
					Dictionary<string, object> answer = Json.Deserialize(done.response.Text) as Dictionary<string, object>;
					results = answer == null ? null : answer.GetList<object>("calls");
				}
				// Answers are paired with calls by index, so a list of the wrong length cannot be
				// matched and the whole batch fails.
				if (results == null || results.Count != calls.Count)
				{
					Fail(calls);
					return;
				}
				for (int i = 0; i < calls.Count; i++)
				{
					// A result that is not a JSON object becomes an empty dictionary, so every
					// callback still gets a DapiResponse.
					Respond(calls[i], new DapiResponse(results[i] as Dictionary<string, object> ?? new Dictionary<string, object>()));
				}
			});
		}

		private static void Respond(DapiCallV2 call, DapiResponse response)
		{
			if (call.Callback != null)
			{
				call.Callback(response);
			}
		}

		/// <summary>
		/// A call without a category fails at once; one with a category is retried, and dropped once its retries run out.
		/// </summary>
		private void Fail(List<DapiCallV2> calls)
		{
			// Counts the calls dropped per category in this batch; CallsLost fires once per
			// category after the loop. For example, two "track" calls running out of retries give
			// CallsLost("track", 2).
			Dictionary<string, int> lost = new Dictionary<string, int>();
			DapiResponse failure = new DapiResponse("Network failure", "network", null);
			long retryTime = Now() + kRetryDelayMilliseconds;
			foreach (DapiCallV2 call in calls)
			{
				if (string.IsNullOrEmpty(call.Category))
				{
					// A call without a category gets the "Network failure" response immediately.
					Respond(call, failure);
				}
				else if (++call.RetryCount > kMaxRetries)
				{
					int count;
					lost.TryGetValue(call.Category, out count);
					lost[call.Category] = count + 1;
					// A dropped call is still answered with the failure response.
					Respond(call, failure);
				}
				else
				{
					// SendQueued sends the call again once Now() reaches retryTime.
					call.NextRetryTimeStamp = retryTime;
					mQueue.Add(call);
				}
			}
			foreach (KeyValuePair<string, int> category in lost)
			{
				if (CallsLost != null)
				{
					CallsLost(category.Key, category.Value);
				}
			}
		}
	}
}
