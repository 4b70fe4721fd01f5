/*
 * Builds push-notification payloads and talks to two back ends: Android registration goes through
 * native GCM or ADM bridge objects, while device-token registration, sending and localized sending
 * go over HTTP. RegisterForRemoteNotifications stores the sender id and gives the native side a
 * callback key. When registration succeeds, that callback calls RegisterDeviceToken, which PUTs
 * the token. Every HTTP call goes through ServiceCallJson, which serializes the payload, and then
 * ServiceCall, which picks the URL and headers from the current session and sends the request.
 * Replies come back through CommonCallback, which parses them into a response container. Static
 * fields keep the last request body, the last response text and the last registration debug
 * string.
 */
namespace Legacy.Wellezo.Dravalin
{
		using System;
using System.Collections.Generic;

	public class WellezoPushNotification {

		/// <summary>
		/// Base URL for calls that do not go through localization. ServiceCall looks for this host
		/// in the request URL to choose token authorization, so if the host here changes, requests
		/// fall back to the player headers.
		/// </summary>
		public static string ServiceUrl = "https://api.messaging-service.example/messaging/v1";

		/// <summary>
		/// Holds the debug text that ServiceCall returns for the most recent device-token
		/// registration.
		/// </summary>
		public static string DBG_PUSH_DBG_REGISTER_STR = string.Empty;
		/// <summary>
		/// Holds the body of the last request that ServiceCall sent; it is null when that request
		/// had no body.
		/// </summary>
		public static string pnrequest = string.Empty;
		/// <summary>
		/// Holds the raw text of the last response that was parsed, or null when the response had
		/// no text.
		/// </summary>
		public static string pnresponse = string.Empty;
		
		/// <summary>
		/// Native bridges, created on first use of the class. The GCM bridge handles standard
		/// Android, and the ADM bridge is used when isKindle is set.
		/// </summary>
		private static UnityEngine.AndroidJavaObject WellezoGCMManagerBridge = new UnityEngine.AndroidJavaObject("com.wellezo.GCM.WellezoGCMManager");
		
		private static UnityEngine.AndroidJavaObject WellezoADMManagerBridge = new UnityEngine.AndroidJavaObject("com.wellezo.ADM.WellezoADMManager");

		private static UnityEngine.AndroidJavaClass unityPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
		
		/// <summary>
		/// Static initializers run in the order they are written, so this line depends on
		/// unityPlayer being declared above it.
		/// </summary>
		private static UnityEngine.AndroidJavaObject currentActivity = unityPlayer.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");

		/// <summary>
		/// Describes one push. ToDictionary renders the per-platform message body, and
		/// GetParamsDictionary renders the template parameters that both send methods put next to
		/// localeString and templateID.
		/// </summary>
		public struct PushNotification {
			public string message;
			public bool isLocalized;
			public string localeString;
			public bool sandbox;
			public Dictionary<string, string> appData;
			public Dictionary<string, Dictionary<string, Dictionary<string, string>>> meta;
			public string badgeCount;
			public string sound;
			public Dictionary<string, string> vars;
			public string title;
			public string type;
			public string transportwindows;
			public string transportwp8;
			public int templateID;
			/// <summary>
			/// Maps message, title and type onto the template keys contents, subject and name. Null
			/// fields are stored as null values rather than left out.
			/// </summary>
			public Dictionary<string, object> GetParamsDictionary() {
				Dictionary<string, object> result = new Dictionary<string, object>();
				result.Add("contents", message);
				result.Add("subject", title);
				result.Add("name", type);
				return result;
			}
			/// <summary>
			/// ToDictionary calls this once per platform, so each body is a separate dictionary but
			/// all of them share the caller's appData instance. The title is written into that
			/// appData only when the key is missing, so repeat calls don't hit Dictionary.Add's
			/// duplicate-key exception. appData is left out when it is null or empty.
			/// </summary>
			private Dictionary<string, object> GetCommonMessageBody() {
				Dictionary<string, object> body = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(badgeCount)) {
					body.Add(PushNotificationKeys.kBadgeCount, badgeCount);
				}
				if (!string.IsNullOrEmpty(sound)) {
					body.Add(PushNotificationKeys.kSound, sound);
				}
				if (!string.IsNullOrEmpty(title) && appData != null && !appData.ContainsKey(PushNotificationKeys.kTitle)) {
					appData.Add(PushNotificationKeys.kTitle, title);
				}
				if (appData != null && appData.Count > 0) {
					body.Add(PushNotificationKeys.kAppData, appData);
				}
				return body;
			}
			/// <summary>
			/// Returns ios, android and windows bodies, plus vars when vars is non-empty. With an
			/// empty message, the bodies hold only the common fields, sandbox (ios) and type
			/// (windows). A plain message goes in as text. A localized one puts the "~return"
			/// placeholder where the text would go.
			/// </summary>
			public Dictionary<string, object> ToDictionary() {
				Dictionary<string, object> result = new Dictionary<string, object>();
				Dictionary<string, object> iosBody = GetCommonMessageBody();
				Dictionary<string, object> androidBody = GetCommonMessageBody();
				Dictionary<string, object> windowsBody = GetCommonMessageBody();
				Dictionary<string, string> wnsMessage = new Dictionary<string, string>();
				Dictionary<string, string> mpnsMessage = new Dictionary<string, string>();
				Dictionary<string, string> wp8Toast = new Dictionary<string, string>();
				Dictionary<string, object> windowsVisual = new Dictionary<string, object>();
				Dictionary<string, object> binding = new Dictionary<string, object>();
				Dictionary<string, string> bindingText = new Dictionary<string, string>();
				if (!string.IsNullOrEmpty(message)) {
					if (!isLocalized) {
						iosBody.Add(PushNotificationKeys.kMessage, message);
						androidBody.Add(PushNotificationKeys.kMessage, message);
						wp8Toast.Add(PushNotificationKeys.kWindowsText1, WellezoConstants.gameTitle);
						wp8Toast.Add(PushNotificationKeys.kWindowsText2, message);
						// The Windows Phone toast pairs the game title with the message and is
						// stored under mpns as a JSON string. The wns entry holds the toast JSON
						// string built below.
						string wp8Json = ZMiniJSON.Json.Serialize(wp8Toast);
						// The title and message go into this JSON text as escaped JSON strings.
						string toastJson = "{\"visual\":{\"binding\":{\"_attribute\":{\"template\":\"ToastText02\"}, \"text1\":{\"_attribute\":{\"id\":\"1\"},\"_value\":" + ZMiniJSON.Json.Serialize(title ?? string.Empty) + "}, \"text2\":{\"_attribute\":{\"id\":\"2\"}, \"_value\":" + ZMiniJSON.Json.Serialize(message) + "}}}}";
						mpnsMessage.Add(PushNotificationKeys.kMessage, wp8Json);
						wnsMessage.Add(PushNotificationKeys.kMessage, toastJson);
						windowsBody.Add(PushNotificationKeys.kTransportWP8, mpnsMessage);
						windowsBody.Add(PushNotificationKeys.kTransportWindows, wnsMessage);
					} else {
						// "~return" matches the key of the returnReplacement built in
						// GetLocalizedPushNotificationToZidPayload. In this branch the windows
						// parts stay nested dictionaries instead of JSON strings, and the first
						// binding text is empty.
						iosBody.Add(PushNotificationKeys.kMessage, "~return");
						androidBody.Add(PushNotificationKeys.kMessage, "~return");
						wp8Toast.Add(PushNotificationKeys.kWindowsText1, WellezoConstants.gameTitle);
						wp8Toast.Add(PushNotificationKeys.kWindowsText2, "~return");
						bindingText.Add(PushNotificationKeys.kWindowsBindingTextInner1, string.Empty);
						bindingText.Add(PushNotificationKeys.kWindowsBindingTextInner2, "~return");
						binding.Add(PushNotificationKeys.kWindowsBindingTemplate, "ToastText02");
						binding.Add(PushNotificationKeys.kWindowsBindingText, bindingText);
						windowsVisual.Add(PushNotificationKeys.kWindowsInner, binding);
						windowsBody.Add(PushNotificationKeys.kTransportWP8, wp8Toast);
						windowsBody.Add(PushNotificationKeys.kTransportWindows, windowsVisual);
					}
				}
				// sandbox is added only to the ios body, and only when it is true.
				if (sandbox) {
					iosBody.Add(PushNotificationKeys.kSandbox, sandbox);
				}
				// type is added to the windows body even when it is null.
				windowsBody.Add(PushNotificationKeys.kType, type);
				result.Add(PushNotificationKeys.kPlatformIOS, iosBody);
				result.Add(PushNotificationKeys.kPlatformAndroid, androidBody);
				result.Add(PushNotificationKeys.kPlatformWP8, windowsBody);
				if (vars != null && vars.Count > 0) {
					result.Add(PushNotificationKeys.kVars, vars);
				}
				return result;
			}
		}
		
		// @brief Push notification payload keys
		// @param Payload keys for push notifications
		// @discussion This is a list of keys used in payload of push
		// notifications
		public static class PushNotificationKeys {
			public static readonly string kMessage = "message";
			public static readonly string kSandbox = "sandbox";
			public static readonly string kAppData = "appData";
			public static readonly string kBadgeCount = "badgeCount";
			public static readonly string kSound = "sound";
			public static readonly string kVars = "vars";
			public static readonly string kPlatformIOS = "ios";
			public static readonly string kPlatformAndroid = "android";
			public static readonly string kPlatformWP8 = "windows";
			public static readonly string kTransportWindows = "wns";
			public static readonly string kTransportWP8 = "mpns";
			public static readonly string kTitle = "title";
			public static readonly string kType = "type";
			public static readonly string kWindowsText1 = "Text1";
			public static readonly string kWindowsText2 = "Text2";
			public static readonly string kWindowsInner = "binding";
			public static readonly string kWindowsBindingTemplate = "template";
			public static readonly string kWindowsBindingText = "text";
			public static readonly string kWindowsBindingTextInner1 = "1";
			public static readonly string kWindowsBindingTextInner2 = "2";
		}
		/// <summary>
		/// Key that the native registration reply uses for the device token.
		/// </summary>
		private static readonly string kDeviceToken = "deviceToken";
		/// <summary>
		/// Set by RegisterForRemoteNotifications and read by RegisterDeviceToken as the product id.
		/// It stays null until a registration has started.
		/// </summary>
		private static string androidSenderIdPassed = null;
		private static void _RegisterForADM(string senderId, string callbackKey) {
			UnityEngine.AndroidJNI.AttachCurrentThread();
			WellezoADMManagerBridge.CallStatic("_RegisterForADM", currentActivity, callbackKey);
		}
		/// <summary>
		/// Sends the sender id and the callback key to the GCM bridge, after attaching the thread
		/// to the Java VM as JNI requires.
		/// </summary>
		private static void _RegisterForGCM(string senderId, string callbackKey) {
			UnityEngine.AndroidJNI.AttachCurrentThread();
			WellezoGCMManagerBridge.CallStatic("_RegisterForGCM", currentActivity, senderId, callbackKey);
		}
		public static void RegisterForLocalNotifications() {
		}
		/// <summary>
		/// A null or empty androidSenderId throws before the sender id and the callback are stored.
		/// </summary>
		public static void RegisterForRemoteNotifications(string androidSenderId = "", BFCallback callback = null, bool isKindle = false) {
			if (string.IsNullOrEmpty(androidSenderId)) {
				throw new Exception("Registering for Pushnotfications for Android requires the android senderId");
			}
			androidSenderIdPassed = androidSenderId;
			// Runs when the native side reports back. An error is passed straight to the caller's
			// callback, if there is one. On success the flow moves on to the HTTP token
			// registration.
			BFCallback onRegistered = (Dictionary<string, object> data, string errorMessage) => {
				if (errorMessage != null) {
					if (callback != null) {
						callback(data, errorMessage);
					}
				} else {
					// On success the token must be in the reply, since GetOrThrow is used to read
					// it. The transport falls back to "GCM" when the reply has no transport key.
					string deviceToken = WellezoUtil.GetOrThrow<string>(data, kDeviceToken);
					string transport = "GCM";
					if (data.ContainsKey("transport")) {
						transport = WellezoUtil.GetOrThrow<string>(data, "transport");
					}
					RegisterDeviceToken(deviceToken, callback, transport);
				}
			};
			// The key stored here is what the native side receives, so its reply can be matched
			// back to onRegistered.
			string callbackKey = WellezoCallbackHelper.AddCallbackObjectToCallbackDictionary(onRegistered);
			if (isKindle) {
				_RegisterForADM(androidSenderId, callbackKey);
			} else {
				_RegisterForGCM(androidSenderId, callbackKey);
			}
		}
		/// <summary>
		/// With no session the callback gets an error and nothing is sent. A null token returns
		/// without calling the callback at all. A null user key calls the callback with an error.
		/// </summary>
		private static void RegisterDeviceToken(string deviceToken, BFCallback callback, string transport = null) {
			if (DapiClientV2.Singleton == null || DapiClientV2.Singleton.CurrentSessionObject == null) {
				string error = "Failed: Registering for remote notifications, dapi/session is null";
				if (callback != null) {
					callback(null, error);
				}
				return;
			}
			if (deviceToken == null) {
				return;
			}
			// The zid comes from the current session. For example, zid 42 gives the path
			// channel/pn/id/42.
			string zid = GetPushNotifID();
			string deviceId = WellezoUserKeyStore.Singleton.Userkey;
			if (deviceId == null) {
				string error = "Failed: Registering for push notifications, userKey is empty";
				if (callback != null) {
					callback(null, error);
				}
				return;
			}
			// The client id is cast to int and then formatted with the invariant culture.
			string clientId = WellezoConvert.ToStringInvariant((int)WellezoConstants.ClientId);
			// An empty sender id throws here; RegisterForRemoteNotifications refuses one before it
			// is stored.
			string productId = androidSenderIdPassed == null || androidSenderIdPassed.Length <= 0 ? string.Empty : androidSenderIdPassed;
			if (productId.Length < 1) {
				throw new Exception("Android senderId cannot be empty. Probably was dropped from the previous method. Please check.");
			}
			Dictionary<string, object> body = new Dictionary<string, object>();
			body.Add("client_id", clientId);
			body.Add("token", deviceToken);
			body.Add("device_id", deviceId);
			body.Add("product_id", productId);
			// An empty transport falls back to the platform constant; otherwise the transport from
			// the native reply, such as "GCM", is sent.
			body.Add("platform", string.IsNullOrEmpty(transport) ? WellezoConstants.PNClientPlatform : transport);
			string path = string.Format("channel/pn/id/{0}", zid);
			// The PUT goes to ServiceUrl/app/{AppId}/channel/pn/id/{zid}, and the debug text that
			// comes back is kept in DBG_PUSH_DBG_REGISTER_STR.
			DBG_PUSH_DBG_REGISTER_STR = ServiceCallJson("PUT", path, body, false, (HTTP.Request request) => {
				// A success whose Data.Data is a dictionary passes that dictionary on. A success
				// with any other data, and any result that is not a success, becomes an error
				// string. With no callback the reply is dropped.
				CommonCallback<LeaderboardsV2Model.GenericDataModel>(request, (LeaderboardsV2.CallbackArgs<LeaderboardsV2Model.GenericDataModel> args) => {
					if (callback == null) {
						return;
					}
					if (args.Result != LeaderboardsV2.ResultCode.Success) {
						callback(null, "Unsuccessful result from RegisterDeviceToken: " + args);
					} else {
						Dictionary<string, object> result = args.ResponseContainer.Data.Data as Dictionary<string, object>;
						if (result != null) {
							callback(result, null);
						} else {
							callback(null, "Unexpected result from PN registration service call: " + args);
						}
					}
				});
			});
		}
		/// <summary>
		/// Returns 0 when there is no client or no session, so GetPushNotifID then gives "0".
		/// </summary>
		public static long GetPushNotifIDLong() {
			if (DapiClientV2.Singleton != null && DapiClientV2.Singleton.CurrentSessionObject != null) {
				return DapiClientV2.Singleton.CurrentSessionObject.Zid;
			}
			return 0L;
		}
		
		// @brief GetPushNotifID
		// @discussion This is a method to get the PushNotifID
		// return : PushNotifID used to send push notifications to
		public static string GetPushNotifID() {
			return GetPushNotifIDLong().ToString();
		}
		/// <summary>
		/// Returns null when there is no session. Otherwise it builds a localization request. Its
		/// forward block names the messaging service and its SendPushNotification API, and carries
		/// the header, the URL params and the message payload. The replace entries map "~token" to
		/// header,Authorization and "~return" to payload,params,contents.
		/// </summary>
		public static Dictionary<string, object> GetLocalizedPushNotificationToZidPayload(long zid, int eventType, PushNotification pushNotification, string locale, string package, string key, Dictionary<string, object> replacements, Dictionary<string, object> objects) {
			if (DapiClientV2.Singleton == null || DapiClientV2.Singleton.CurrentSessionObject == null) {
				return null;
			}
			Dictionary<string, object> tokenReplacement = new Dictionary<string, object>();
			tokenReplacement.Add("~token", "header,Authorization");
			Dictionary<string, object> returnReplacement = new Dictionary<string, object>();
			returnReplacement.Add("~return", "payload,params,contents");
			Dictionary<string, object> header = new Dictionary<string, object>();
			header.Add("Authorization", "~token");
			Dictionary<string, object> urlParams = new Dictionary<string, object>();
			urlParams.Add("appId", WellezoConstants.AppId);
			urlParams.Add("id", zid);
			Dictionary<string, object> messagePayload = new Dictionary<string, object>();
			messagePayload.Add("locale", pushNotification.localeString);
			messagePayload.Add("params", pushNotification.GetParamsDictionary());
			messagePayload.Add("template_id", pushNotification.templateID);
			Dictionary<string, object> forward = new Dictionary<string, object>();
			forward.Add("replace", new Dictionary<string, object>[] { tokenReplacement, returnReplacement });
			forward.Add("service", "messaging");
			forward.Add("api", "SendPushNotification");
			forward.Add("header", header);
			forward.Add("url-params", urlParams);
			forward.Add("payload", messagePayload);
			// Each replacement and each object becomes its own one-pair hash. Both dictionaries
			// must be non-null for the loops, and an empty one leaves its key out of the
			// parameters.
			List<object> replacementList = new List<object>(0);
			foreach (KeyValuePair<string, object> pair in replacements) {
				replacementList.Add(DapiClientV2.ParamsToHash(new object[] { pair.Key, pair.Value }));
			}
			List<object> objectList = new List<object>(0);
			foreach (KeyValuePair<string, object> pair in objects) {
				objectList.Add(DapiClientV2.ParamsToHash(new object[] { pair.Key, pair.Value }));
			}
			// parameters holds names and values in alternating pairs, which is the form passed to
			// ParamsToHash.
			List<object> parameters = new List<object>();
			parameters.Add("locale");
			parameters.Add(locale);
			parameters.Add("package");
			parameters.Add(package);
			parameters.Add("key");
			parameters.Add(key);
			parameters.Add("forward");
			parameters.Add(forward);
			if (replacementList.Count > 0) {
				parameters.Add("replacements");
				parameters.Add(replacementList);
			}
			if (objectList.Count > 0) {
				parameters.Add("objects");
				parameters.Add(objectList);
			}
			Dictionary<string, object> localizationPayload = DapiClientV2.ParamsToHash(parameters.ToArray());
			// Wraps the whole localization hash once more, under a single payload key.
			return DapiClientV2.ParamsToHash(new object[] { "payload", localizationPayload });
		}
		
		/// <summary>
		/// Without a session nothing is sent and the callback is not called. The POST goes to
		/// LocalizationUrl/AppVersionForLocalizationService instead of ServiceUrl, so the path is
		/// empty.
		/// </summary>
		public static void SendPushNotificationToZidThroughLocalization(long zid, int eventType, PushNotification pushNotification, string locale, string package, string key, Dictionary<string, object> replacements, Dictionary<string, object> objects, LeaderboardsV2.Callback<LeaderboardsV2Model.GenericDataModel> callback) {
			if (DapiClientV2.Singleton != null && DapiClientV2.Singleton.CurrentSessionObject != null) {
				Dictionary<string, object> payload = GetLocalizedPushNotificationToZidPayload(zid, eventType, pushNotification, locale, package, key, replacements, objects);
				ServiceCallJson("POST", string.Empty, payload, true, (HTTP.Request request) => {
					CommonCallback<LeaderboardsV2Model.GenericDataModel>(request, callback);
				});
			}
		}
		
		// @brief SendPushNotificationToZid
		// @discussion This is a method to send push notifications
		// to a players zid
		public static void SendPushNotificationToZid(long zid, int eventType, PushNotification pushNotification, LeaderboardsV2.Callback<LeaderboardsV2Model.GenericDataModel> callback) {
			// Without a session nothing is sent and the callback is not called. For zid 42 the
			// POST goes to ServiceUrl/app/{AppId}/channel/pn/id/42/send, carrying locale, params
			// and template_id.
			if (DapiClientV2.Singleton != null && DapiClientV2.Singleton.CurrentSessionObject != null) {
				Dictionary<string, object> payload = new Dictionary<string, object>();
				payload.Add("locale", pushNotification.localeString);
				payload.Add("params", pushNotification.GetParamsDictionary());
				payload.Add("template_id", pushNotification.templateID);
				ServiceCallJson("POST", string.Format("channel/pn/id/{0}/send", zid), payload, false, (HTTP.Request request) => {
					CommonCallback<LeaderboardsV2Model.GenericDataModel>(request, callback);
				});
			}
		}
		
		
		// dapi service call helpers below this line ---------
		private static LeaderboardsV2Model.ResponseContainer<T> ParseResponseContainer<T>(HTTP.Request request) where T : ILoadJson, new() {
			pnresponse = request.response != null ? request.response.Text : null;
			if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
				LeaderboardsV2Model.ResponseContainer<T> empty = new LeaderboardsV2Model.ResponseContainer<T>();
				empty.StatusCode = "1";
				return empty;
			}
			return LeaderboardsV2Model.ResponseContainer<T>.FromJson(request.response.Text);
		}
		/// <summary>
		/// Logs the raw response, parses it, and wraps the request and the container in
		/// CallbackArgs. A null callback skips only the call itself; the parse still happens.
		/// </summary>
		private static void CommonCallback<T>(HTTP.Request request, LeaderboardsV2.Callback<T> callback, params LeaderboardsV2.ResultCode[] silentFailures) where T : ILoadJson, new() {
			UnityEngine.Debug.Log("PN callback: " + (request.response != null ? request.response.Text : "null"));
			LeaderboardsV2Model.ResponseContainer<T> container = ParseResponseContainer<T>(request);
			LeaderboardsV2.CallbackArgs<T> args = new LeaderboardsV2.CallbackArgs<T>(request, container);
			if (callback != null) {
				callback(args);
			}
		}
		/// <summary>
		/// A null payload stays null, so ServiceCall then attaches no body and no Content-Type.
		/// </summary>
		private static string ServiceCallJson(string method, string pathAndQuery, System.Collections.IDictionary payload, bool throughLocalization, Action<HTTP.Request> callback) {
			string json = payload == null ? null : ZMiniJSON.Json.Serialize(payload);
			return ServiceCall(method, pathAndQuery, json, throughLocalization, callback);
		}
		/// <summary>
		/// Chooses the URL by path. For example, method PUT with path channel/pn/id/42 gives
		/// ServiceUrl/app/{AppId}/channel/pn/id/42. With throughLocalization set, the path is
		/// ignored and the localization URL with the app version is used.
		/// </summary>
		private static string ServiceCall(string method, string pathAndQuery, string payload, bool throughLocalization, Action<HTTP.Request> callback) {
			string url;
			if (!throughLocalization) {
				url = string.Format("{0}/app/{1}/{2}", ServiceUrl, WellezoConstants.AppId, pathAndQuery);
			} else {
				url = string.Format("{0}/{1}", WellezoConstants.LocalizationUrl, WellezoConstants.AppVersionForLocalizationService);
			}
			HTTP.Request request = new HTTP.Request(method, url);
			// DapiClientV2.Singleton is read with no null check, so callers must check it first.
			// With no session, the callback runs at once on a request that was never sent, and an
			// empty string is returned.
			WellezoUsersession session = DapiClientV2.Singleton.CurrentSessionObject;
			if (session == null) {
				callback(request);
				return string.Empty;
			}
			request.headers.Add("app-id", WellezoConstants.AppId);
			// Messaging-service URLs get a token Authorization header. Any other URL, such as the
			// localization one, gets the player identity headers instead.
			if (url.Contains("api.messaging-service.example")) {
				request.headers.Add("Authorization", "Token " + session.SessionToken);
			} else {
				request.headers.Add("auth-type", "user");
				request.headers.Add("network-id", "24");
				request.headers.Add("network-player-id", session.Zid.ToString());
				request.headers.Add("zid", session.Zid.ToString());
				request.headers.Add("player-id", session.PlayerId);
			}
			if (payload != null) {
				request.headers.Add("Content-Type", "application/json");
				request.bytes = System.Text.Encoding.UTF8.GetBytes(payload);
			}
			// Builds a debug string from the URI, every header and the body, with the
			// Authorization value replaced by <hidden>. This string is the method's return value.
			string debugInfo = "PN Full request: " + request.uri;
			debugInfo += "\nRequest headers: ";
			Dictionary<string, string> headers = request.headers.ToDictionary();
			foreach (string name in headers.Keys) {
				debugInfo = debugInfo + "\n    " + name + "=" + (name == "Authorization" ? "<hidden>" : headers[name]);
			}
			if (payload != null) {
				debugInfo = debugInfo + "\nBytes: " + payload;
			}
			request.Send(callback);
			// pnrequest is set only after Send has been called, and only on this path; the early
			// return without a session leaves it unchanged.
			pnrequest = payload;
			return debugInfo;
		}
		public static void RemoveDeviceContactForZid(DapiResponseCallback onSuccess) {
		}
	}
}
