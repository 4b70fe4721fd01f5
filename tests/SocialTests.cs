/*
 * xUnit tests for WellezoMiSocial and its networks: email login and account creation, Google Play,
 * Facebook login and friend lists, requests and stories, achievements, player-id lookup, batching
 * and HTML entity decoding. Each server-backed test starts through the local Start. Start wraps
 * Sdk.Start, then clears every session, signs out of Facebook and Social and empties the cached
 * zid map, both in Preferences and in the private static field. This keeps state from an earlier
 * test from leaking in. Outcome turns a DRAVALINComponent callback id into "ok" or "error" by
 * pumping frames until one registered handler runs. kIdentity is a canned identity reply shared by
 * the Facebook and player-id tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Facebook;
using Legacy.Wellezo.Dravalin;
using UnityEngine;
using Wellezo.Core.AndroidPermissions;
using Xunit;

public class SocialTests
{
	/// <summary>
	/// zid 5005 has one player id. zid 6006 lists two, p6006 and p0001, which lets tests check
	/// which one is chosen and that reassignment is flagged.
	/// </summary>
	private static readonly string kIdentity = "\"identity.getUserPlayerIdsInNetwork\": {\"data\": {\"list\": ["
		+ "{\"networkId\": {\"zid\": 5005}, \"playerIds\": {\"" + WellezoConstants.AppId + "\": {\"5005\": {\"playerId\": \"p5005\"}}}},"
		+ "{\"networkId\": {\"zid\": 6006}, \"playerIds\": {\"" + WellezoConstants.AppId + "\": {\"6006\": {\"playerId\": \"p6006\"}, \"6007\": {\"playerId\": \"p0001\"}}}}]}}";

	/// <summary>
	/// Starts the system and the social networks with nobody signed in anywhere.
	/// </summary>
	private static GameServer Start(string replies, string zidMap = "")
	{
		GameServer server = Sdk.Start(replies);
		// Clears a session for every ZDKSNID value, including the Facebook session that Sdk.Start
		// just put in place.
		foreach (ZDKSNID snid in Enum.GetValues(typeof(ZDKSNID)))
		{
			WellezoUsersessionManager.Singleton.ClearSession(snid);
		}
		FacebookSignIn.SignOut();
		Social.localUser.authenticated = false;
		Preferences.DeleteKey("wfnEmail");
		// Seeds the stored zid map, which defaults to empty. Tests pass JSON keyed by network
		// name, then by network user id.
		Preferences.SetString("zidsMap", zidMap);
		((System.Collections.IDictionary)typeof(WellezoMiSocial).GetField("sZidMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		// Reset comes before InitializeWithZLiveAppId so that initialization starts from a cleared
		// state.
		WellezoMiSocial.Reset();
		WellezoMiSocial.InitializeWithZLiveAppId("zlive");
		return server;
	}

	/// <summary>
	/// Registers one handler for success and one for error, hands the callback id to the call, then
	/// pumps frames until either fires. Sdk.RunUntil fails the test after 10 seconds.
	/// </summary>
	private static string Outcome(Action<string> call)
	{
		string outcome = null;
		call(DRAVALINComponent.RegisterCallback(() => outcome = "ok", () => outcome = "error"));
		Sdk.RunUntil(() => outcome != null);
		return outcome;
	}

	[Fact]
	public void WellezoWithFriendsLogsInAndReadsTheProfile()
	{
		// The login reply supplies zid 3003 and a token. The profile reply encodes a space as
		// &#x20; to exercise decoding.
		using (GameServer server = Start("{\"account.getOrMigrateAndLogin\": {\"data\": {\"zid\": 3003, \"token\": \"wfn-tok\", \"expires\": \"2030\"}},"
			+ "\"Profile.get\": {\"data\": {\"3003\": {\"firstName\": \"Ann&#x20;Lee\", \"image\": \"http://pic/ann\"}}}}"))
		{
			Assert.Equal("ok", Outcome(id => WellezoMiSocialWFN.Login("ann@example.com", "secret", id)));

			List<GameServer.Seen> requests = server.Requests;
			// The login call is sent without Authorization. The follow-up Profile.get carries
			// Token tok, the token from Sdk.Start's session, not the new wfn-tok.
			Assert.False(requests[0].Headers.ContainsKey("Authorization"));
			// Parameters are expected in this exact order: appId, password, email.
			Assert.Equal("{\"appId\":\"" + WellezoConstants.AppId + "\",\"password\":\"secret\",\"email\":\"ann@example.com\"}", Sdk.DapiCalls(server)[0]["params"].ToJsonString());
			Assert.Equal("{\"zids\":[\"3003\"]}", Sdk.DapiCalls(server)[1]["params"].ToJsonString());
			Assert.Equal("Token tok", requests[1].Headers["Authorization"]);
			WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.WellezoWithFriends, true);
			Assert.Equal(3003, session.Zid);
			Assert.Equal("wfn-tok", session.SessionToken);
			// The profile name arrives with the entity decoded to a plain space.
			Assert.Equal("Ann Lee", WellezoMiSocial.PlayerName);
			Assert.Equal("http://pic/ann", WellezoMiSocial.PictureURL);
			Assert.Equal("ann@example.com", Preferences.GetString("wfnEmail", null));

			// Logging out must clear both the saved email and the session.
			WellezoMiSocial.Logout(ZDKSNID.WellezoWithFriends, () => { }, () => { }, true);
			Assert.Equal("", Preferences.GetString("wfnEmail", ""));
			Assert.Null(WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.WellezoWithFriends, true));
		}
	}

	[Fact]
	public void WellezoWithFriendsCreatesTheAccountThenLogsIn()
	{
		using (GameServer server = Start("{\"account.getOrMigrateAndLogin\": {\"data\": {\"zid\": 3004, \"token\": \"t\", \"expires\": \"\"}}}"))
		{
			Assert.Equal("ok", Outcome(id => WellezoMiSocialWFN.CreateAccountAndLogin("bo@example.com", "pw", "Bo", id)));

			// Only getOrMigrateAndLogin has a configured reply, yet the expected order is create,
			// then login, then profile.
			Assert.Equal(new[] { "account.createAndLogin", "account.getOrMigrateAndLogin", "Profile.get" }, Sdk.DapiCalls(server).Select(c => (string)c["method"]));
			Assert.Equal("Bo", (string)Sdk.DapiCalls(server)[0]["params"]["username"]);
			Assert.Equal(3004, WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.WellezoWithFriends, true).Zid);
		}
	}

	[Fact]
	public void GooglePlayLogsInWithTheNativeTokenAndReadsTheProfile()
	{
		// zids.map maps g-1 to 4004. The people reply supplies the picture URL and a given and
		// family name, which are joined into PlayerName.
		using (GameServer server = Start("{\"zids.map\": {\"data\": {\"g-1\": {\"18\": 4004}}},"
			+ "\"GET /plus/v1/people/g-1\": {\"status\": 200, \"body\": {\"image\": {\"url\": \"http://img/g\"}, \"name\": {\"givenName\": \"Gina\", \"familyName\": \"Park\"}}}}"))
		{
			Social.localUser.authenticated = true;
			Social.localUser.id = "g-1";
			// With GetAccounts not granted, Login is expected to finish without creating a Google
			// session, even though AcquireUserSession reported ok.
			AndroidPermissionsHelper.Granted.Clear();
			Assert.Equal("ok", Outcome(id => WellezoMiSocial.AcquireUserSession(ZDKSNID.Google, () => DRAVALINComponent.Singleton.CallbackComplete(id), () => DRAVALINComponent.Singleton.CallbackError(id))));
			string outcome = null;
			WellezoMiSocial.Login(() => outcome = "denied");
			Sdk.RunUntil(() => outcome != null);
			Assert.Null(WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true));

			AndroidPermissionsHelper.Granted.Add(PermissionTypes.GetAccounts);
			// The auth token request may be issued on a later frame, so the test waits for a new
			// call before answering it.
			int asked = AndroidJavaObject.Calls.Count(c => c.Method == "_GetGoogleAuthToken");
			outcome = null;
			WellezoMiSocial.Login(() => outcome = "done");
			Sdk.RunUntil(() => AndroidJavaObject.Calls.Count(c => c.Method == "_GetGoogleAuthToken") > asked);
			Sdk.DeviceAnswers("_GetGoogleAuthToken", "{\"data\": \"google-token\"}");
			Sdk.RunUntil(() => WellezoMiSocial.PlayerName != null && outcome == "done");

			WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
			Assert.Equal(4004, session.Zid);
			Assert.Equal("g-1", session.UserId);
			Assert.Equal("google-token", session.SessionToken);
			Assert.Equal("Gina Park", WellezoMiSocial.PlayerName);
			Assert.Equal("http://img/g", WellezoMiSocial.PictureURL);
			GameServer.Seen profile = server.Requests.Single(r => r.Path == "/plus/v1/people/g-1");
			// The Google token reaches the profile request as the access_token query parameter.
			Assert.Contains("access_token=google-token", profile.Query);

			Assert.True(WellezoMiSocialGooglePlay.CouldConnect());
			WellezoMiSocial.Logout(ZDKSNID.Google, () => { }, () => { }, true);
			// Logout records the logged-out user id and an opt-out state, after which CouldConnect
			// turns false.
			Assert.Equal("g-1", Preferences.GetString("googlePlayLoggedOutId", null));
			Assert.Equal((int)PreferenceLoginState.Login_Optout, Preferences.GetInt("googlePlayDisableAutoLogin", 0));
			Assert.False(WellezoMiSocialGooglePlay.CouldConnect());
			// Start does not clear this key, so it is deleted here to keep auto-login disabled
			// only for this test.
			Preferences.DeleteKey("googlePlayDisableAutoLogin");
		}
	}

	[Fact]
	public void FacebookLoginReachesProcessedAndRebuildsTheFriendLists()
	{
		// f1's zid is a number, f2's a string and f3 has none. The preset map already links fb-1
		// to 5005.
		using (GameServer server = Start("{\"zids.map\": {\"data\": {\"f1\": {\"18\": 6006}, \"f2\": {\"18\": \"7007\"}, \"f3\": {}}}, " + kIdentity + ","
			+ "\"GET /me/friends\": {\"status\": 200, \"body\": {\"data\": [{\"id\": \"f1\", \"name\": \"Fay\", \"installed\": true}, {\"id\": \"f2\", \"name\": \"Gus\"}, {\"id\": \"f3\", \"name\": \"Hal\"}]}}}",
			"{\"Facebook\": {\"fb-1\": \"5005\"}}"))
		{
			FacebookSignIn.UserId = "fb-1";
			FacebookSignIn.AccessToken = "fb-tok";
			List<string> resolved = new List<string>();
			// Records the conflicting player id, clears New and retries. The test expects exactly
			// one conflict, for p5005.
			WellezoMiSocial.ResolveIdentityConflicts = (session, retry, giveUp) => {
				resolved.Add(session.PlayerId);
				session.New = false;
				retry();
			};
			// This is a static field, so it is set back to 500 right after the login it is meant
			// to affect.
			WellezoMiSocial.kMaxFriendsToCache = 1;
			// Google counts as not connected only after the Facebook login, which this check and
			// the one after the login verify.
			Assert.False(WellezoMiSocial.IsNotConnected(ZDKSNID.Google));
			bool done = false;
			WellezoMiSocial.Login(() => done = true);
			Sdk.RunUntil(() => done && WellezoMiSocial.Friends.Count == 2);
			WellezoMiSocial.kMaxFriendsToCache = 500;

			Assert.True(WellezoMiSocial.IsConnected(ZDKSNID.Facebook));
			Assert.True(WellezoMiSocial.IsNotConnected(ZDKSNID.Google));
			Assert.Equal(new[] { "p5005" }, resolved);
			WellezoUsersession fb = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
			Assert.Equal(5005, fb.Zid);
			Assert.True(fb.Processed);
			// f1 (zid 6006) is listed under p0001, one of the two player ids kIdentity gives 6006.
			// f2 has a zid but no player id and becomes a non-app friend. f3, with no zid, appears
			// in neither list.
			Assert.Equal(new[] { "p0001" }, WellezoMiSocial.AppFriends.Keys);
			Assert.Equal("Fay", WellezoMiSocial.AppFriends["p0001"]["name"]);
			Assert.Equal(new[] { "f2" }, WellezoMiSocial.NonAppFriends.Keys);
			Assert.Equal("7007", WellezoMiSocial.NonAppFriends["f2"]["zid"]);
			Assert.Contains("access_token=fb-tok", server.Requests.Single(r => r.Path == "/me/friends").Query);
			JsonNode map = Sdk.DapiCalls(server).Single(c => (string)c["method"] == "zids.map")["params"];
			// All three friend ids are sent for mapping, including f3, which gets no zid back.
			Assert.Equal("{\"fromNetwork\":\"1\",\"uids\":[\"f1\",\"f2\",\"f3\"]}", map.ToJsonString());
			// The stored map gains f1 and f2 as strings alongside fb-1. f3 is not stored.
			Assert.Equal("{\"Facebook\":{\"fb-1\":\"5005\",\"f1\":\"6006\",\"f2\":\"7007\"}}", Preferences.GetString("zidsMap", null));

			// Logging out every network except Google signs Facebook out, which the test waits for
			// over frames.
			WellezoAuth.LogoutExcept(ZDKSNID.Google);
			Sdk.RunUntil(() => !WellezoMiSocial.IsConnected(ZDKSNID.Facebook));
			Assert.False(FacebookSignIn.IsSignedIn);
		}
	}

	[Fact]
	public void RequestsAndStoriesGoThroughTheFacebookChannel()
	{
		using (GameServer server = Start("{\"GET /me/apprequests\": {\"status\": 200, \"body\": {\"data\": [{\"id\": \"r1\"}]}}}"))
		{
			FacebookSignIn.UserId = "fb-1";
			FacebookSignIn.AccessToken = "fb-tok";
			// Granting publish_actions lets the later EnsurePost report ok.
			FacebookSignIn.GrantedPermissions.Add("publish_actions");
			List<string> sent = null;
			// The sent-to callback runs before the call returns, so sent is checked without
			// running frames.
			WellezoMiSocial.SendRequestToFriendsWithSnuids(new List<string> { "f1", "f2" }, ZDKSNID.Facebook, "Help!", "Send water", null, to => sent = to, () => { });
			Assert.Equal(new[] { "f1", "f2" }, sent);

			List<object> requests = null;
			// The handler gets the request list and a delete function. Calling delete with r1
			// issues DELETE /r1.
			WellezoMiSocial.GetRequests((data, delete) => {
				requests = data;
				delete("r1");
			});
			Sdk.RunUntil(() => requests != null && server.Requests.Any(r => r.Method == "DELETE"));
			Assert.Equal("r1", ((Dictionary<string, object>)requests[0])["id"]);
			Assert.Equal("/r1", server.Requests.Single(r => r.Method == "DELETE").Path);

			Assert.Equal("ok", Outcome(id => WellezoMiSocial.EnsurePost(ZDKSNID.Facebook, () => DRAVALINComponent.Singleton.CallbackComplete(id), () => DRAVALINComponent.Singleton.CallbackError(id))));
			bool? posted = null;
			// The story posts to /me/ followed by the action. The object type keys the URL, and
			// the extra parameters follow in the body.
			WellezoMiSocial.PostStory("farm:harvest", "crop", "http://crops/1", p => posted = p, new Dictionary<string, string> { { "amount", "3" } });
			Sdk.RunUntil(() => posted != null);
			Assert.True(posted);
			GameServer.Seen story = server.Requests.Single(r => r.Method == "POST");
			Assert.Equal("/me/farm:harvest", story.Path);
			Assert.Equal("{\"crop\":\"http://crops/1\",\"amount\":\"3\"}", story.Body);
		}
	}

	[Fact]
	public void AchievementsAreReportedAndReset()
	{
		using (Start(null))
		{
			Social.localUser.authenticated = true;
			Social.Achievements.Clear();
			// A suspended Google session must be resumed before the success callback runs. The
			// callback records this by noting !Suspended.
			WellezoUsersession google = Sdk.Session(ZDKSNID.Google);
			google.Suspended = true;
			WellezoUsersessionManager.Singleton.AddSession(google);
			List<bool> resumed = new List<bool>();
			Assert.Equal("ok", Outcome(id => WellezoMiSocial.AcquireUserSession(ZDKSNID.Google, () => { resumed.Add(!google.Suspended); DRAVALINComponent.Singleton.CallbackComplete(id); }, () => DRAVALINComponent.Singleton.CallbackError(id))));
			Assert.Equal(new[] { true }, resumed);
			bool reset = false;
			Action onReset = () => reset = true;
			// The handler is removed at the end because the event is static and would otherwise
			// outlive the test.
			WellezoMiSocialGooglePlay.OnGooglePlayAchievementsReset += onReset;

			int reported = 0;
			// Moving from 0 to 100 stores 100.0 in Social.Achievements, and GetProgress reads 100
			// back.
			WellezoMiSocial.ReportProgress("a1", 0f, 100f, () => reported++);
			Assert.Equal(100.0, Social.Achievements["a1"]);
			Assert.Equal(100f, WellezoMiSocial.GetProgress("a1"));
			// Moving from 100 to 0 is expected to raise OnGooglePlayAchievementsReset and bring
			// progress back to 0.
			WellezoMiSocial.ReportProgress("a1", 100f, 0f, () => reported++);
			WellezoMiSocialGooglePlay.OnGooglePlayAchievementsReset -= onReset;

			Assert.Equal(2, reported);
			Assert.True(reset);
			Assert.Equal(0f, WellezoMiSocial.GetProgress("a1"));

			// A mapped id of "hide" marks an achievement as hidden, and null marks it as not a
			// system achievement. The delegate is cleared afterwards because it is static.
			WellezoMiSocial.CommonIdToAchievementId = (snid, id) => id == "secret" ? "hide" : id == "local" ? null : id;
			Assert.True(WellezoMiSocial.IsAchievementHidden("secret"));
			Assert.False(WellezoMiSocial.IsAchievementSystem("local"));
			Assert.True(WellezoMiSocial.IsAchievementSystem("a1"));
			WellezoMiSocial.CommonIdToAchievementId = null;
		}
	}

	[Fact]
	public void PlayerIdsTakeTheSmallestAndFlagReassignment()
	{
		using (Start("{" + kIdentity + "}"))
		{
			Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();
			data["6006"] = new Dictionary<string, string>();
			bool done = false;
			// GetPlayerIds fills the dictionary in place. For zid 6006 it is expected to pick
			// p0001 and set needsAssignment to "true", since two player ids exist.
			WellezoMiSocial.GetPlayerIds(data, () => done = true, () => { });
			Sdk.RunUntil(() => done);

			Assert.Equal("p0001", data["6006"]["playerId"]);
			Assert.Equal("true", data["6006"]["needsAssignment"]);
		}
	}

	[Fact]
	public void CallBatchedSplitsAndReportsOneFailure()
	{
		// CallBatched is private, so it is invoked through reflection with a batch size, the data,
		// a per-batch action and the done and failed callbacks.
		MethodInfo callBatched = typeof(WellezoMiSocial).GetMethod("CallBatched", BindingFlags.NonPublic | BindingFlags.Static);
		// 120 entries at a batch size of 50 give batches of 50, 50 and 20, and done runs once
		// after the last.
		Dictionary<string, Dictionary<string, string>> data = Enumerable.Range(0, 120).ToDictionary(i => "u" + i, i => new Dictionary<string, string>());
		List<int> sizes = new List<int>();
		int done = 0;
		int failed = 0;
		Action<Dictionary<string, Dictionary<string, string>>, Action, Action> succeed = (batch, ok, err) => { sizes.Add(batch.Count); ok(); };
		callBatched.Invoke(null, new object[] { 50, data, succeed, (Action)(() => done++), (Action)(() => failed++) });
		Assert.Equal(new[] { 50, 50, 20 }, sizes);
		Assert.Equal(1, done);

		Action<Dictionary<string, Dictionary<string, string>>, Action, Action> fail = (batch, ok, err) => err();
		// Every batch fails here, yet failed rises only once. done stays at 1 from the first run,
		// showing it is not called again.
		callBatched.Invoke(null, new object[] { 50, data, fail, (Action)(() => done++), (Action)(() => failed++) });
		Assert.Equal(1, failed);
		Assert.Equal(1, done);
	}

	[Fact]
	public void DecodeHtmlCharsReplacesHexEntities()
	{
		// Hex entities with a closing semicolon become their characters. The test expects "a41"
		// when the semicolon is missing, and null for null.
		Assert.Equal("Ann Lee!", WellezoMiSocial.DecodeHtmlChars("Ann&#x20;Lee&#x21;"));
		Assert.Equal("a41", WellezoMiSocial.DecodeHtmlChars("a&#x41"));
		Assert.Null(WellezoMiSocial.DecodeHtmlChars(null));
	}
}
