/*
 * Builds named tracking calls, each with an argument dictionary, and hands them to a DapiClientV2
 * instance shared through a static singleton. Each public Log method fills a few required keys,
 * merges the caller's optional keys over them with CombineRequiredAndOptionalArgs, and passes the
 * result to MakeTrackCallWithName. MakeTrackCallWithName runs PreSendHandler, adds timestamp and
 * client defaults, raises OnTrackCall, applies client-side sampling and then sends. The
 * deferred-track methods first need a successful InitDeferredTrack, which stores a list under the
 * returned batch key. AddDeferredTrack calls append entries to that list, and SetDeferredTrack
 * sends the whole list as one call.
 */
namespace Legacy.Wellezo.Dravalin
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class WellezoTrack
	{
		/// <summary>
		/// Backing field for Singleton; it stays null until Initialize runs, so Singleton returns
		/// null and IsInitialized is false before then.
		/// </summary>
		private static WellezoTrack instance;
		
		/// <summary>
		/// Optional hook that receives the argument dictionary of each sent call and of each
		/// deferred entry before defaults are added, so it can add or replace entries in place; any
		/// clientDeviceTs, clientId or zid it sets is kept, because the defaults are only added
		/// when missing.
		/// </summary>
		public WellezoTrackPreSendHandler PreSendHandler;
		
		/// <summary>
		/// Category strings passed through to the track call; visit, session, install, economy,
		/// payment and similar methods use the first, counts, messages and friend or social calls
		/// use the second, and deferred and perf calls pass an empty category.
		/// </summary>
		public const string ZTRACK_SAVE_CATEGORY        = "ztrackCallsToBeSavedOffline";
		public const string ZTRACK_TEMP_SAVE_CATEGORY   = "ztrackCallsToBeTempSavedOffline";

		/// <summary>
		/// Client that every sent call goes through; it also supplies Zid for deferred entries and
		/// raises CallsLost, which this class subscribes to.
		/// </summary>
		private DapiClientV2 dapi;
		
		/// <summary>
		/// Maps a batch key returned by the init call to the entries queued for it; each entry is a
		/// dictionary with a "callback" method name and a "params" dictionary.
		/// </summary>
		private Dictionary<string, List<Dictionary<string, object>>> deferredTrackSessions = new Dictionary<string, List<Dictionary<string, object>>>();
		
		/// <summary>
		/// Multicast delegate behind OnTrackCall; it is changed only inside the event accessors,
		/// under a lock on this instance.
		/// </summary>
		private WellezoTrackCallHandler callHandlers;
				
		/// <summary>
		/// Private so instances are created only through Initialize; subscribing to CallsLost here
		/// means lost-call reports start as soon as the singleton exists.
		/// </summary>
		private WellezoTrack(DapiClientV2 dapi)
		{
			this.dapi = dapi;
			
			// Set up dapi failure handling
			dapi.CallsLost += OnCallsLost;
		}
		
		/// <summary>
		/// Only the first call creates the instance; later calls return it unchanged and ignore
		/// their dapi argument, so the client passed first is the one used for the life of the
		/// process.
		/// </summary>
		public static WellezoTrack Initialize(DapiClientV2 dapi)
		{
			if (instance == null)
			{
				instance = new WellezoTrack(dapi);
			}
			
			return instance;
		}
		
		public static WellezoTrack Singleton
		{
			get { return instance; }
		}
		
		public static bool IsInitialized
		{
			get { return instance != null; }
		}
		
		/// <summary>
		/// Custom accessors lock on this instance so concurrent subscribe and unsubscribe calls do
		/// not lose each other's changes to callHandlers.
		/// </summary>
		public event WellezoTrackCallHandler OnTrackCall
		{
			add
			{
				lock (this)
				{
					callHandlers += value;
				}
			}
			remove
            {
				lock (this)
				{
					callHandlers -= value;
				}
			}
		}

		/// <summary>
		/// Convenience overload that sends without a response callback, so no DapiResponseCallback
		/// is built for the call.
		/// </summary>
		public void MakeTrackCallWithName(string name,
		                                  Dictionary<string, object> arguments,
		                                  string category,
		                                  float clientSideSampleRate)
		{
			MakeTrackCallWithName(name, arguments, category, clientSideSampleRate, null);
		}
		
		/// <summary>
		/// Mutates the passed dictionary in place; every public Log method passes a freshly
		/// combined dictionary, so the caller's optionalArgs are not changed by the defaults added
		/// here.
		/// </summary>
		public void MakeTrackCallWithName(string name,
		                                  Dictionary<string, object> arguments,
		                                  string category,
		                                  float clientSideSampleRate,
		                                  WellezoTrackResponseHandler callback)
		{
			// Append meta data to arguments
			double clientDeviceTs = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			
		    // Runs before the defaults below so the handler can preset or override them; the
		    // timestamp above is taken first, so the time spent in the handler is not reflected in
		    // it.
		    if (this.PreSendHandler != null)
		        this.PreSendHandler(arguments);

			// Seconds since 1970-01-01 with the fractional part kept, written as an
			// invariant-culture string so the decimal separator does not depend on the device
			// locale.
			if (!arguments.ContainsKey("clientDeviceTs"))
			{
				arguments.Add("clientDeviceTs", WellezoConvert.ToStringInvariant(clientDeviceTs));
			}
			if (!arguments.ContainsKey("clientId"))
			{
				// The client id is cast to int and formatted as a decimal string here, while the
				// deferred entries store it as an int.
				string clientId = string.Format("{0}", (int)WellezoConstants.ClientId);
				arguments.Add("clientId", clientId);
			}

			
			// fire a local event, don't care if there are no subscribers.
			WellezoTrackCallHandler handlers = callHandlers;
			// The handlers were copied to a local first, so an unsubscribe on another thread
			// cannot null the delegate between this check and the invoke; subscribers see every
			// call, including ones that sampling drops next.
			if (handlers != null)
			{
				// raise the TrackCall event.
				handlers(name, arguments, category);
			}


			// The rate is clamped to the range 0 to 1. A call is sent only when the rate is
			// greater than the random draw: with a rate of 0.25, a draw of 0.6 drops the call and
			// a draw of 0.1 sends it. A rate of 0 drops every call, because the draw is never
			// below 0.
			clientSideSampleRate = Mathf.Clamp01(clientSideSampleRate);
			float random = UnityEngine.Random.Range(0f,1f);
			if (clientSideSampleRate <= random)
			{
				return;
			}
			
			// The response callback is wrapped only when one was given; otherwise a null callback
			// is passed to the track call.
			DAPICallV2_Track t = new DAPICallV2_Track(name, arguments, category, DapiZTrackCallbackClosure(name, callback));
			this.dapi.Call(t, false);
		}
		
		/// <summary>
		/// Returns a new dictionary, so neither input is modified. Required keys are copied first
		/// and optional keys are written with the indexer, so on a shared key the optional value
		/// wins. For example, required {counter: a} and optional {counter: b} give {counter: b}. A
		/// null requiredArgs starts the result empty, and a null optionalArgs fails the type test
		/// and adds nothing.
		/// </summary>
		private Dictionary<string, object> CombineRequiredAndOptionalArgs(Dictionary<string, object> requiredArgs, Dictionary<string, object> optionalArgs)
		{
			Dictionary<string, object> args;
			if (requiredArgs != null)
			{
				args = new Dictionary<string, object>(requiredArgs);
			}
			else
			{
				args = new Dictionary<string, object>();
			}
			
			if (optionalArgs is Dictionary<string, object>)
			{
				// Add the variable args to the required dictionary
				foreach (KeyValuePair<string, object> pair in optionalArgs)
				{
					args[pair.Key] = pair.Value;
				}
			}
			
			return args;
		}
		
		/// <summary>
		/// Sends at rate 1.0 so sampling never drops it; the deferred session only exists once the
		/// response arrives and the wrapped handler stores its batch key.
		/// </summary>
		public void InitDeferredTrack(float statsUpdateInterval, float statsFlushInterval, WellezoTrackResponseHandler responseHandler = null)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("batchUpdateFrequency", statsUpdateInterval);
			requiredArgs.Add("batchFlushFrequency", statsFlushInterval);
			
			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, null);
			this.MakeTrackCallWithName("track.initDeferredTrack", args, string.Empty, 1.0f, this.InitDeferredTrackHandler(responseHandler));
		}

		/// <summary>
		/// Virtual so a subclass can change how the init response registers the session. The
		/// returned delegate gets the response data string as batchKey, or null with an error
		/// message on failure.
		/// </summary>
		protected virtual WellezoTrackResponseHandler InitDeferredTrackHandler(WellezoTrackResponseHandler handler)
		{
			return delegate(string trackMethod, string batchKey, string errorMessage)
			{
				// On an error response batchKey is null, so this returns before the caller's
				// handler runs; the handler is called only for a successful init with a non-empty
				// key.
				if (string.IsNullOrEmpty(batchKey))
				{
					return;
				}

				// Assigning by key replaces any list already stored under the same batch key,
				// discarding entries that were queued for it.
				deferredTrackSessions[batchKey] = new List<Dictionary<string, object>>(0);
				if (handler != null)
				{
					handler(trackMethod, batchKey, errorMessage);
				}
			};
		}

		/// <summary>
		/// Empties the queued entries but keeps the key, so later Add calls still queue under it;
		/// unknown ids are ignored.
		/// </summary>
		public void ResetDeferredTrack(string deferredTrackSessionId)
		{
		    if (deferredTrackSessions.ContainsKey(deferredTrackSessionId)) {
		        deferredTrackSessions[deferredTrackSessionId].Clear();
		    }
		}

		/// <summary>
		/// Sends the queued entries for a known id as one call at rate 1.0; unknown ids send
		/// nothing, and sending does not clear the list, which only ResetDeferredTrack does.
		/// </summary>
		public void SetDeferredTrack(string deferredTrackSessionId, WellezoTrackResponseHandler responseHandler = null)
		{
			if (deferredTrackSessions.ContainsKey(deferredTrackSessionId))
			{
				Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
				requiredArgs.Add("batchKey", deferredTrackSessionId);
				// The session's own list object is put in the arguments, not a copy of it.
				requiredArgs.Add("batchedTrackCalls", deferredTrackSessions[deferredTrackSessionId]);

				Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, null);
				this.MakeTrackCallWithName("track.setDeferredTrack", args, string.Empty, 1.0f, responseHandler);
			}
		}

		/// <summary>
		/// Queues a logCountDetail entry instead of sending it, so the entry goes through no
		/// sampling, OnTrackCall event or clientDeviceTs default until SetDeferredTrack sends the
		/// batch. Unknown session ids are ignored.
		/// </summary>
		public void AddDeferredTrackLogCountDetail(string deferredTrackSessionId, Dictionary<string, object> values)
		{
			if (deferredTrackSessions.ContainsKey(deferredTrackSessionId))
			{
				// The handler and the defaults below write into the caller's values dictionary
				// itself, and that dictionary is copied into params only afterwards.
				if (PreSendHandler != null)
					PreSendHandler(values);
				
				// add default clientId if not set already
				if (!values.ContainsKey("clientId"))
				{
					// Stored as an int rather than the string form used by MakeTrackCallWithName;
					// zid comes from the dapi client only when the caller did not supply one.
					values.Add("clientId", (int)WellezoConstants.ClientId);
				}
				
				// add zid if not already set
				if (!values.ContainsKey("zid")) {
					values.Add("zid", dapi.Zid);
				}
				
				List<Dictionary<string, object>> track = deferredTrackSessions[deferredTrackSessionId];
				
				Dictionary<string, object> call = new Dictionary<string, object>();
				call.Add("callback", "track.logCountDetail");
				// Merging with a null required set makes a shallow copy, so later changes to the
				// caller's dictionary do not alter the queued entry.
				call.Add("params", CombineRequiredAndOptionalArgs(null, values));
								
				track.Add(call);
			}
		}

		/// <summary>
		/// Same flow as AddDeferredTrackLogCountDetail, except the params come from
		/// CreateLogCountParams, so they also carry the counter name.
		/// </summary>
		public void AddDeferredTrackLogCount(string deferredTrackSessionId, string counter, Dictionary<string, object> values)
		{
			if (deferredTrackSessions.ContainsKey(deferredTrackSessionId))
			{
				if (PreSendHandler != null)
					PreSendHandler(values);

					
				// add default clientId if not set already
				if (!values.ContainsKey("clientId"))
				{
					values.Add("clientId", (int)WellezoConstants.ClientId);
				}
				
				// add zid if not already set
				if (!values.ContainsKey("zid")) {
					values.Add("zid", dapi.Zid);
				}
				
				// Because optional keys win in the merge, a "counter" entry in values replaces the
				// counter argument.
				Dictionary<string, object> logCountParams = CreateLogCountParams(counter, values);
				
				List<Dictionary<string, object>> track = deferredTrackSessions[deferredTrackSessionId];
				
				Dictionary<string, object> call = new Dictionary<string, object>();
				call.Add("callback", "track.logCount");
				call.Add("params", logCountParams);
				
				track.Add(call);
			}
			
		}
		
		/// <summary>
		/// Virtual so a subclass can shape deferred logCount params; the default puts the counter
		/// under "counter" and merges optionalParams over it.
		/// </summary>
		protected virtual Dictionary<string, object> CreateLogCountParams(string counter, Dictionary<string, object> optionalParams)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("counter", counter);		
			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, optionalParams);
			return args;
		}
			
		/// <summary>
		/// Builds the same params shape as the deferred logCount entries, but sends it right away
		/// with sampling applied.
		/// </summary>
		public void LogCount(string counter, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("counter", counter);
			
			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logCount", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogPerf(WellezoTrackPerfMetric metricType, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			// The metric is sent under the key "track.logPerf", as an invariant-culture string.
			requiredArgs.Add("track.logPerf", WellezoConvert.ToStringInvariant(metricType));
			
			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logPerf", args, string.Empty, clientSideSampleRate);
		}
		
		public void LogCountDetail(Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logCountDetail", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogLanguage(string identifier, bool isChanged, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("language", identifier);
			// The isChanged key is added only when true, so an unchanged language sends no
			// isChanged entry at all.
			if (isChanged)
			{
				requiredArgs.Add("isChanged", isChanged);
			}
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logLanguage", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogNumFriends(int numFriends, WellezoTrackPerfMetric metricType, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("numFriends", WellezoConvert.ToStringInvariant(numFriends));
			// Like LogPerf, the metric goes under the "track.logPerf" key, next to the friend
			// count, which is converted to a string.
			requiredArgs.Add("track.logPerf", WellezoConvert.ToStringInvariant(metricType));
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logNumFriends", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogAppFriends(WellezoTrackFriendAction action, List<long> zidList, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			string actionStr = string.Empty;
			// An action value with no case here leaves actionStr empty, and the call is still sent
			// with an empty "action".
			switch (action)
			{
				case WellezoTrackFriendAction.WellezoTrackFriendActionAdd:
					actionStr = "add";
					break;
				case WellezoTrackFriendAction.WellezoTrackFriendActionRemove:
					actionStr = "remove";
					break;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("action", actionStr);
			requiredArgs.Add("friendZidList", zidList);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logAppFriend", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogVisit(Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logVisit", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogVisitSendKey(string key, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("sendKey", key);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logVisitSendKey", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}

		/// <summary>
		/// ToUniversalTime treats Local and Unspecified values as local time before the epoch is
		/// subtracted. Convert.ToInt64 rounds the seconds to the nearest whole number, with halves
		/// going to even, so 12.5 seconds becomes 12 and 13.5 becomes 14.
		/// </summary>
		private static long ToUnixTime(DateTime date)
		{
			DateTime epoch = new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Utc);
			return Convert.ToInt64((date.ToUniversalTime() - epoch).TotalSeconds);
		}

		
		/// <summary>
		/// Both bounds are sent as whole Unix seconds in UTC; no check is made that endTS comes
		/// after startTS.
		/// </summary>
		public void LogSession(DateTime startTS, DateTime endTS, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("startTs", ToUnixTime(startTS));
			requiredArgs.Add("endTs", ToUnixTime(endTS));
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logSession", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogInstall(string channel, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{		
			string key = "dravalin.track.logInstallCallMade";
			// A stored preference flag lets this method build and send the call at most once per
			// stored preferences.
			if(Preferences.GetInt(key, 0) == 0)
			{
				Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
				requiredArgs.Add("channel", channel);
				
				// The flag is written and saved before sampling runs, so a call dropped by
				// sampling is not attempted again on a later LogInstall.
				Preferences.SetInt(key, 1);
				Preferences.Save();
				
				Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
				this.MakeTrackCallWithName("track.logInstall", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
			}
		}
		
		public void LogInstallSendKey(string key, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			// The type test is false only for null, so a null key sends nothing.
			if (key is string)
			{
				Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
				requiredArgs.Add("sendKey", key);
				
				Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
				this.MakeTrackCallWithName("track.logInstallSendKey", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
			}
		}
		
		public void LogUninstall(Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logUninstall", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogAssociate(string key, string value1, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			// Null key or value drops the call; empty strings are still sent.
			if (key == null || value1 == null)
			{
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("attribute", key);
			requiredArgs.Add("value1", value1);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logAssociate", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}

		public void LogMilestone(Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logMilestone", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogLevel(string level, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("level", level);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logLevel", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}

		public void LogDirectPermission(string permission, WellezoTrackPermissionAction action, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			if (permission == null) {
				return;
			}

			// Unrecognised actions return here, so the switch below always sets actionString and
			// "action" is always added.
			if (action != WellezoTrackPermissionAction.WellezoTrackPermissionActionGrant
				&& action != WellezoTrackPermissionAction.WellezoTrackPermissionActionDeny) {
				return;
			}

			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("key", permission);

			string actionString = null;
			switch (action) {
			case WellezoTrackPermissionAction.WellezoTrackPermissionActionGrant:
				actionString = "grant";
				break;
			case WellezoTrackPermissionAction.WellezoTrackPermissionActionDeny:
				actionString = "deny";
				break;
			}
			if (actionString.Length > 0) {
				requiredArgs.Add("action", actionString);
			}

			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			MakeTrackCallWithName("track.logDirectPermission", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		/// <summary>
		/// Sends a buildSendKey request; the handler receives the response data string on success
		/// or an error message on failure. A sampled-out call never reaches the server, so the
		/// handler is not called then.
		/// </summary>
		public void sendKey(string channel, WellezoTrackResponseHandler handler, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			if (channel == null) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("channel", channel);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.buildSendKey", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate, handler);
		}
		
		/// <summary>
		/// Uses a fixed rate of 1.0, so this request is never dropped by sampling; a null
		/// optionalArgs simply adds nothing.
		/// </summary>
		public void rebuildSendKey(string oldSendKey, WellezoTrackResponseHandler handler, Dictionary<string, object> optionalArgs = null)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("sendKeyOld", oldSendKey);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.rebuildSendKey", args, ZTRACK_TEMP_SAVE_CATEGORY, 1.0f, handler);
		}
		
		public void LogMessageSendKey(string sendKey, string status, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("sendKey", sendKey);
			requiredArgs.Add("status", status);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logMessageSendKey", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogMessage(List<long> zidList, string channel, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			// Null or empty recipient lists drop the call; the list object itself is placed in the
			// arguments.
			if (zidList == null || zidList.Count == 0) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("toZidList", zidList);
			requiredArgs.Add("channel", channel);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logMessage", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogMessageClickSendKey(string sendKey, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			if (sendKey == null || sendKey.Length == 0) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("sendKey", sendKey);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logMessageClickSendKey", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogMessageClick(Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logMessageClick", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogSocial(string action, List<long> zidList, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			// Needs both a non-empty action and a non-empty target list; either missing drops the
			// call silently.
			if (action == null || action.Length == 0) {
				return;
			}
			
			if (zidList == null || zidList.Count == 0) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("targetZidList", zidList);
			requiredArgs.Add("action", action);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logSocial", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		/// <summary>
		/// Copies args into a new dictionary, so the caller's dictionary is not changed; a null
		/// args throws from the copy constructor. Dictionary.Add throws ArgumentException when args
		/// already holds goodsName, or a goodsType or goodsSubType that is then added.
		/// </summary>
		public Dictionary<string, object> AddGoodsInfoWithName(string name, WellezoTrackGoodsType type, WellezoTrackGoodsSubType subType, Dictionary<string, object> args)
		{
			Dictionary<string, object> goodsArgs = new Dictionary<string, object>(args);
			
			goodsArgs.Add("goodsName", name);
			
			string typeString = string.Empty;
			switch (type) {
			case WellezoTrackGoodsType.WellezoTrackGoodsTypeConsumable:
				typeString = "consumable";
				break;
			case WellezoTrackGoodsType.WellezoTrackGoodsTypeDurable:
				typeString = "durable";
				break;
			}
			// An enum value with no case above leaves the string empty, so the goodsType key is
			// omitted rather than sent empty.
			if (typeString.Length > 0) {
				goodsArgs.Add("goodsType", typeString);
			}
			
			string subTypeString = string.Empty;
			switch (subType) {
			case WellezoTrackGoodsSubType.WellezoTrackGoodsSubTypePerpetual:
				subTypeString = "perpetual";
				break;
			// The Null subtype is sent as the literal text "null", not as a missing key.
			case WellezoTrackGoodsSubType.WellezoTrackGoodsSubTypeNull:
				subTypeString = "null";
				break;
			}
			if (subTypeString.Length > 0) {
				goodsArgs.Add("goodsSubType", subTypeString);
			}
			
			return goodsArgs;
		}
		
		/// <summary>
		/// Takes free-form type strings instead of the enums, and optionalArgs may override any of
		/// the three goods keys.
		/// </summary>
		public void LogGoodsPurchaseWithNameAndCustomTypes(string goodsName, string goodsType, string goodsSubType, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("goodsName", goodsName);
			requiredArgs.Add("goodsType", goodsType);
			requiredArgs.Add("goodsSubType", goodsSubType);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logGoodsPurchase", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogGoodsUse(string goodsName, WellezoTrackGoodsType goodsType, WellezoTrackGoodsSubType goodsSubType, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> mixedArgs = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			// Goods keys are added after the merge with Add, so optionalArgs that already contain
			// goodsName make this call throw instead of sending.
			Dictionary<string, object> args = this.AddGoodsInfoWithName(goodsName, goodsType, goodsSubType, mixedArgs);
			this.MakeTrackCallWithName("track.logGoodsUse", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogEconomy(int amount1, string currency1, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			// A zero amount or a missing currency drops the call; negative amounts are sent.
			if (amount1 == 0) {
				return;
			}
			
			if (currency1 == null || currency1.Length == 0) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("amount1", amount1);
			requiredArgs.Add("currency1", currency1);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logEconomy", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogPayment(string amount1, string currency1, WellezoTrackPaymentProvider provider, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			// Only the exact text "0" counts as zero, so an amount such as "0.00" is still sent.
			if (string.IsNullOrEmpty(amount1) || amount1 == "0") {
				return;
			}
			
			if (currency1 == null || currency1.Length == 0) {
				return;
			}
			
			// Provider values after TMobile are dropped. Values that match no case below are sent
			// without a provider key.
			if (provider > WellezoTrackPaymentProvider.WellezoTrackPaymentProviderTMobile) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("amount1", amount1);
			requiredArgs.Add("currency1", currency1);
			
			string providerName = string.Empty;
			switch (provider) {
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderAndroid:
				providerName = "android";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderATT:
				providerName = "att";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderFBCredits:
				providerName = "fb_credits";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderGameCard:
				providerName = "game_card";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderGlobalCollect:
				providerName = "global_collect";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderITunes:
				providerName = "itunes";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderOfferPal:
				providerName = "offerpal";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderPaymenTech:
				providerName = "paymentech";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderPayPal:
				providerName = "paypal";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderSprint:
				providerName = "sprint";
				break;
			case WellezoTrackPaymentProvider.WellezoTrackPaymentProviderTMobile:
				providerName = "tmobile";
				break;
			}
			// The provider key is left out when the switch matched no case.
			if (providerName.Length > 0) {
				requiredArgs.Add("provider", providerName);
			}
			
			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logPayment", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogUserAgent(string userAgent, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("userAgent", userAgent);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logUserAgent", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
		}

		public void setUserIp(string ipAddress, float clientSideSampleRate)
		{
			if (ipAddress == null || ipAddress.Length < 7) {
				return;
			}
			
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("userIp", ipAddress);
			
			// No optional arguments are merged here, so only userIp plus the defaults added by
			// MakeTrackCallWithName are sent.
			this.MakeTrackCallWithName("track.setUserIp", requiredArgs, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);	
		}
		
		public void LogPreInstallWithOptionalArgs(Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			
			Dictionary<string, object> args = CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			
			this.MakeTrackCallWithName("track.logPreInstall", args, ZTRACK_TEMP_SAVE_CATEGORY, clientSideSampleRate);
			
		}

		/// <summary>
		/// Same as LogPreInstallWithOptionalArgs with no extra keys.
		/// </summary>
		public void LogPreInstall(float clientSideSampleRate)
		{
			LogPreInstallWithOptionalArgs(null, clientSideSampleRate);
		}
		
		/// <summary>
		/// Sends only value2 and value3; zid stays a long, not a string.
		/// </summary>
		public void LogSocialNetworkTransitionFromSN(string snid, long zid, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("value2", snid);
			requiredArgs.Add("value3", zid);
			
			this.MakeTrackCallWithName("track.logSocialNetworkTransition", requiredArgs, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		public void LogDeviceInfo(string appVersion, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			// The app version goes under the key "kingdom", the same key TrackAssociateInternal
			// fills with the game SKU version.
			requiredArgs.Add("kingdom", appVersion);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logDeviceInfo", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);		
		}

		public void LogDemographic(string ipCountry, string locale, Dictionary<string, object> optionalArgs, float clientSideSampleRate)
		{
			Dictionary<string, object> requiredArgs = new Dictionary<string, object>();
			requiredArgs.Add("ipCountry", ipCountry);
			requiredArgs.Add("locale", locale);
			// These keys are sent as empty strings unless optionalArgs supplies them, because
			// optional values overwrite required ones in the merge.
			requiredArgs.Add("age", string.Empty);
			requiredArgs.Add("firstName", string.Empty);
			requiredArgs.Add("lastName", string.Empty);
			requiredArgs.Add("userName", string.Empty);
			requiredArgs.Add("gender", string.Empty);
			requiredArgs.Add("email", string.Empty);
			requiredArgs.Add("timezone", string.Empty);
			
			Dictionary<string, object> args = this.CombineRequiredAndOptionalArgs(requiredArgs, optionalArgs);
			this.MakeTrackCallWithName("track.logDemographic", args, ZTRACK_SAVE_CATEGORY, clientSideSampleRate);
		}
		
		/// <summary>
		/// Returns null when no callback is given, so nothing is wrapped. Otherwise the wrapper
		/// passes the track name with either null data and the error message, or the response data
		/// as an invariant-culture string and a null error.
		/// </summary>
		private DapiResponseCallback DapiZTrackCallbackClosure(string trackName, WellezoTrackResponseHandler callback) 
		{
			DapiResponseCallback extCallback = null;
			if (callback != null) 
			{
				extCallback = delegate(DapiResponse r) 
				{
					if (r.Error) 
					{
						if (callback != null) 
						{
							callback(trackName, null, r.ErrorMessage);
						}
					}
					else {
						if (callback != null) 
						{
							callback(trackName, WellezoConvert.ToStringInvariant(r.Data), null);
						}
					}
				};
			}
			return extCallback;
		}
		
		public void TrackAssociateInternal(string key, string deviceId, Dictionary<string, object> args, float clientSideSampleRate)
		{
			// Without a client singleton and a current session there is no player id to report, so
			// the call is skipped.
			if (DapiClientV2.Singleton == null || DapiClientV2.Singleton.CurrentSessionObject == null) 
			{
				return;
			}

			if (args == null)
				args = new Dictionary<string, object>();
		
			// These keys are written with the indexer, so they replace any values the caller set,
			// and a non-null args passed in is modified in place.
			AppendArgs(args, "kingdom", WellezoConstants.GameSkuVersion);
			AppendArgs(args, "phylum", SystemInfo.operatingSystem);
			AppendArgs(args, "class", SystemInfo.deviceModel);
			AppendArgs(args, "family", WellezoConvert.ToStringInvariant(DapiClientV2.Singleton.CurrentSessionObject.PlayerId));
			// The device id becomes value1, so a null deviceId or key is dropped by LogAssociate's
			// guard.
			LogAssociate(key, deviceId, args, clientSideSampleRate);
		}

		public void AppendArgs(Dictionary<string, object> args, string key, object val)
		{
			// A null or empty key is ignored; an existing key is overwritten.
			if (!string.IsNullOrEmpty(key)) 
			{
				args[key] = val;
			}
		}
		
		/// <summary>
		/// Called when the dapi client reports lost calls; it logs a milestone at rate 1.0, so the
		/// report is never sampled out, with the count sent as an invariant-culture string.
		/// </summary>
		private void OnCallsLost(string milestoneName, int overCount)
		{
			Dictionary<string, object> optionalArgs = new Dictionary<string, object>();
			optionalArgs.Add("milestone", milestoneName);
			optionalArgs.Add("value", WellezoConvert.ToStringInvariant(overCount));
			this.LogMilestone(optionalArgs, 1.0f);
		}
	}
}
