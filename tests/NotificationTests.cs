/*
 * xUnit tests for the install tracker, local notifications and push registration, run against the
 * in-process GameServer from Sdk.Start and the recorded AndroidJavaObject bridge log. Each
 * server-backed test runs inside a using block. It triggers SDK calls, then answers the latest
 * matching bridge call with Sdk.DeviceAnswers as the device would. It pumps frames with
 * Sdk.RunUntil and finally inspects the recorded HTTP requests or the DAPI calls unpacked from
 * them. Bridge checks compare counts taken before and after an action, or slice the tail of the
 * log, so calls made earlier in the run do not affect them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Legacy.Wellezo.Dravalin;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	/// <summary>
	/// Counts every recorded bridge call with this method name. Callers compare two counts rather
	/// than trusting an absolute number.
	/// </summary>
	private static int BridgeCalls(string method)
	{
		return AndroidJavaObject.Calls.Count(c => c.Method == method);
	}

	[Fact]
	public void InstallTrackerPublishesFirstLaunchOnceAndNetworkMaps()
	{
		using (GameServer server = Sdk.Start())
		{
			// Removing the flag puts the tracker into first-launch mode. The RunUntil below waits
			// for the flag to turn to 1 once the publish has happened.
			PlayerPrefs.DeleteKey("app_first_fire");
			// Fetching the Singleton may already start the first-launch request. FirstLaunch is
			// called by hand only when no new default-args call appeared, so a pending call exists
			// either way for DeviceAnswers to answer.
			int before = BridgeCalls("_GetDefaultArgsFromNativeCode");
			WellezoInstalltracker tracker = WellezoInstalltracker.Singleton;
			if (BridgeCalls("_GetDefaultArgsFromNativeCode") == before)
			{
				tracker.FirstLaunch();
			}
			// This answer nests advertisingId under data. The first publish is expected to carry
			// ad-1 taken from it.
			Sdk.DeviceAnswers("_GetDefaultArgsFromNativeCode", "{\"data\": {\"advertisingId\": \"ad-1\"}}");
			Sdk.RunUntil(() => PlayerPrefs.GetInt("app_first_fire", 0) == 1);

			// With the flag at 1, a second FirstLaunch must not ask the device again, so the
			// default-args count stays the same.
			int asked = BridgeCalls("_GetDefaultArgsFromNativeCode");
			tracker.FirstLaunch();
			Assert.Equal(asked, BridgeCalls("_GetDefaultArgsFromNativeCode"));

			// Adding a Google session that has a user id is expected to cause a networkMap publish
			// once the device answers again. That publish is the second server request.
			WellezoUsersession session = Sdk.Session(ZDKSNID.Google);
			session.UserId = "g-77";
			WellezoUsersessionManager.Singleton.AddSession(session);
			Sdk.DeviceAnswers("_GetDefaultArgsFromNativeCode", "{\"advertisingId\": \"ad-1\"}");
			Sdk.RunUntil(() => server.Requests.Count == 2);

			List<GameServer.Seen> requests = server.Requests;
			// Neither install tracker request may carry an Authorization header, even though
			// Sdk.Start set a signed-in Facebook context.
			Assert.All(requests, r => Assert.False(r.Headers.ContainsKey("Authorization")));
			JsonNode first = Sdk.DapiCalls(server)[0];
			Assert.Equal("installtracker.publish", (string)first["method"]);
			Assert.Equal("AppFireFirstTime", (string)first["params"]["userAction"]);
			Assert.Equal("ad-1", (string)first["params"]["advertisingId"]);
			Assert.Equal("24", (string)first["params"]["snId"]);
			JsonNode map = Sdk.DapiCalls(server)[1]["params"];
			Assert.Equal("networkMap", (string)map["userAction"]);
			// The network id is sent as the numeric value of ZDKSNID.Google, and the user id as
			// the session's UserId.
			Assert.Equal((int)ZDKSNID.Google, (int)map["gameNetworkId"]);
			Assert.Equal("g-77", (string)map["gameNetworkUserId"]);
		}
	}

	[Fact]
	public void InstallTrackerReportsAdClicksConversionsAndTheAndroidId()
	{
		using (GameServer server = Sdk.Start())
		{
			// Marking the first launch as already done keeps the tracker from adding its own
			// publish, so only the two calls under test reach the server.
			PlayerPrefs.SetInt("app_first_fire", 1);
			PlayerPrefs.DeleteKey("installTracker.adNetworkConfirmDownload");
			// Each tracker call is answered right after it is made, because DeviceAnswers always
			// answers the last call to that method.
			WellezoInstalltracker.Singleton.ReportAdClick(7, "Farm", "feed", "aff", "banner", "spring");
			Sdk.DeviceAnswers("_GetDefaultArgsFromNativeCode", "{}");
			WellezoInstalltracker.Singleton.AdNetworkConfirmDownload();
			Sdk.DeviceAnswers("_GetDefaultArgsFromNativeCode", "{}");
			Sdk.RunUntil(() => PlayerPrefs.GetInt("installTracker.adNetworkConfirmDownload", 0) == 1 && server.Requests.Count == 2);
			// With the confirm flag now 1, this repeat must send nothing. The later check for
			// exactly two DAPI calls depends on that.
			WellezoInstalltracker.Singleton.AdNetworkConfirmDownload();
			// The same callback key is answered twice, and the test expects AndroidId to keep the
			// first value.
			WellezoInstalltracker.FetchAndroidId();
			Sdk.DeviceAnswers("GetAndroidId", "{\"data\": \"android-1\"}");
			Sdk.DeviceAnswers("GetAndroidId", "{\"data\": \"android-2\"}");

			Assert.Equal("android-1", WellezoInstalltracker.AndroidId);
			List<JsonNode> calls = Sdk.DapiCalls(server);
			Assert.Equal(2, calls.Count);
			// The click and the conversion go to differently named methods, installtracker.publish
			// and installTracker.adNetworkOptimize, so each is picked out by its exact spelling.
			JsonNode click = calls.Single(c => (string)c["method"] == "installtracker.publish")["params"];
			Assert.Equal("AdClick", (string)click["userAction"]);
			Assert.Equal(7, (int)click["targetGameId"]);
			Assert.Equal("spring", (string)click["campaign"]);
			Assert.Equal("conversion", (string)calls.Single(c => (string)c["method"] == "installTracker.adNetworkOptimize")["params"]["userAction"]);
		}
	}

	[Fact]
	public void LocalNotificationsReachTheAndroidBridge()
	{
		// This test needs no Sdk.Start: only the bridge log is checked.
		WellezoLocalNotifications.UILocalNotification notification = new WellezoLocalNotifications.UILocalNotification();
		notification.alertBody = "Crops are ready";
		notification.id = "7";
		notification.soundName = "";
		notification.userInfo = new Dictionary<string, string>();
		WellezoLocalNotifications.QueueNotification(notification);
		WellezoLocalNotifications.CancelLocalNotifications("1,2");
		WellezoLocalNotifications.EnableBadging(true);

		// Takes the last three bridge calls, which the three calls above are expected to produce
		// in order.
		AndroidJavaObject.JavaCall[] calls = AndroidJavaObject.Calls.Skip(AndroidJavaObject.Calls.Count - 3).ToArray();
		Assert.Equal("com.wellezo.LocalNotification.WellezoLocalNotification", calls[0].ClassName);
		Assert.Equal("_QueueLocalNotification", calls[0].Method);
		// Args[1] holds the serialized notification. An empty soundName and an empty userInfo are
		// left out, and hasAction appears as the string False.
		Assert.Equal("{\"hasAction\":\"False\",\"alertBody\":\"Crops are ready\",\"id\":\"7\"}", calls[0].Args[1]);
		Assert.Equal("1,2", calls[1].Args[1]);
		Assert.Equal(true, calls[2].Args[1]);
	}

	[Fact]
	public void PushRegistrationSendsTheDeviceTokenAndItsTransport()
	{
		// The only configured reply is keyed by verb and path. The id 1001 there is the Zid that
		// Sdk.Session gives the signed-in session.
		using (GameServer server = Sdk.Start("{\"PUT /messaging/v1/app/" + WellezoConstants.AppId + "/channel/pn/id/1001\": {\"status\": 200, \"body\": {\"status\": 0, \"data\": {\"registered\": true}}}}"))
		{
			List<string> results = new List<string>();
			// Records the error text when present, otherwise the serialized data, so both kinds of
			// outcome land in one list.
			BFCallback callback = (data, error) => results.Add(error ?? JsonSerializer(data));
			WellezoPushNotification.RegisterForRemoteNotifications("sender-1", callback);
			Sdk.DeviceAnswers("_RegisterForGCM", "{\"deviceToken\": \"gcm-token\"}");
			// Passing true selects the ADM route, answered through _RegisterForADM with an
			// explicit transport.
			WellezoPushNotification.RegisterForRemoteNotifications("sender-1", callback, true);
			Sdk.DeviceAnswers("_RegisterForADM", "{\"deviceToken\": \"adm-token\", \"transport\": \"ADM\"}");
			Sdk.RunUntil(() => results.Count == 2);

			Assert.Equal(new[] { "{\"registered\":true}", "{\"registered\":true}" }, results);
			// Sorting by body gives a fixed order for two requests that may finish in either
			// order. The assertions expect the ADM body first.
			List<GameServer.Seen> puts = server.Requests.OrderBy(r => r.Body).ToList();
			// The header comes from the session token tok set by Sdk.Session.
			Assert.Equal("Token tok", puts[0].Headers["Authorization"]);
			Assert.Equal("adm-token", (string)puts[0].Json["token"]);
			Assert.Equal("ADM", (string)puts[0].Json["platform"]);
			Assert.Equal("gcm-token", (string)puts[1].Json["token"]);
			Assert.Equal("GCM", (string)puts[1].Json["platform"]);
			Assert.Equal("sender-1", (string)puts[1].Json["product_id"]);
			Assert.Equal(WellezoUserKeyStore.Singleton.Userkey, (string)puts[1].Json["device_id"]);

			// Without a user context, registration fails as soon as the device answers. The
			// message is checked without running any frames.
			DapiClientV2.Singleton.SetToPublic();
			WellezoPushNotification.RegisterForRemoteNotifications("sender-1", callback);
			Sdk.DeviceAnswers("_RegisterForGCM", "{\"deviceToken\": \"gcm-token\"}");
			Assert.Equal("Failed: Registering for remote notifications, dapi/session is null", results[2]);
		}
	}

	/// <summary>
	/// Serializes with ZMiniJSON so the expected strings match that serializer's output format.
	/// </summary>
	private static string JsonSerializer(Dictionary<string, object> data)
	{
		return Legacy.Wellezo.Dravalin.ZMiniJSON.Json.Serialize(data);
	}

	[Fact]
	public void PushToAZidPostsItsPayloadDirectlyOrThroughLocalization()
	{
		// The reply is keyed by the send path for zid 2002. Any other path the server receives
		// gets no configured reply.
		string send = "POST /messaging/v1/app/" + WellezoConstants.AppId + "/channel/pn/id/2002/send";
		using (GameServer server = Sdk.Start("{\"" + send + "\": {\"status\": 200, \"body\": {\"status\": 0, \"data\": \"queued\"}}}"))
		{
			WellezoPushNotification.PushNotification push = new WellezoPushNotification.PushNotification();
			push.message = "Your crops are ready";
			push.title = "Farm";
			push.type = "harvest";
			push.localeString = "en_US";
			push.templateID = 12;
			List<LeaderboardsV2.CallbackArgs<Legacy.Wellezo.Dravalin.LeaderboardsV2Model.GenericDataModel>> answers = new List<LeaderboardsV2.CallbackArgs<Legacy.Wellezo.Dravalin.LeaderboardsV2Model.GenericDataModel>>();
			WellezoPushNotification.SendPushNotificationToZid(2002, 1, push, answers.Add);
			Sdk.RunUntil(() => answers.Count == 1);

			Assert.Equal(LeaderboardsV2.ResultCode.Success, answers[0].Result);
			Assert.Equal("queued", answers[0].ResponseContainer.Data.Data);
			JsonNode body = server.Requests[0].Json;
			// message, title and type map to contents, subject and name inside params. templateID
			// goes to a top-level template_id, and localeString does not appear in params.
			Assert.Equal("{\"contents\":\"Your crops are ready\",\"subject\":\"Farm\",\"name\":\"harvest\"}", body["params"].ToJsonString());
			Assert.Equal(12, (int)body["template_id"]);

			// With an empty replacements dictionary the payload has no replacements key. A
			// non-empty one is wrapped as a one-element list.
			Dictionary<string, object> plain = WellezoPushNotification.GetLocalizedPushNotificationToZidPayload(2002, 1, push, "fr_FR", "push", "harvest", new Dictionary<string, object>(), new Dictionary<string, object>());
			Dictionary<string, object> replaced = WellezoPushNotification.GetLocalizedPushNotificationToZidPayload(2002, 1, push, "fr_FR", "push", "harvest", new Dictionary<string, object> { { "name", "Ann" } }, new Dictionary<string, object>());
			Assert.False(((Dictionary<string, object>)plain["payload"]).ContainsKey("replacements"));
			Assert.Equal("{\"name\":\"Ann\"}", JsonSerializer((Dictionary<string, object>)((List<object>)((Dictionary<string, object>)replaced["payload"])["replacements"])[0]));

			// The localized send posts to the localize endpoint with the player-id header and a
			// forward to messaging. The server has no reply configured for that path, and the test
			// expects MethodFail.
			WellezoPushNotification.SendPushNotificationToZidThroughLocalization(2002, 1, push, "fr_FR", "push", "harvest", new Dictionary<string, object>(), new Dictionary<string, object>(), answers.Add);
			Sdk.RunUntil(() => answers.Count == 2);
			GameServer.Seen localized = server.Requests[1];
			Assert.Equal("/localization/v1/localize/1", localized.Path);
			Assert.Equal("p1001", localized.Headers["player-id"]);
			Assert.Equal("messaging", (string)localized.Json["payload"]["forward"]["service"]);
			Assert.Equal(LeaderboardsV2.ResultCode.MethodFail, answers[1].Result);
		}
	}
}
