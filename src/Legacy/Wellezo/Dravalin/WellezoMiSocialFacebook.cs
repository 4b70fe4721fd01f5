/*
 * Implements the friend, request and story channels over Facebook. Login needs an existing
 * Facebook sign-in. It asks WellezoMiSocial.GetZids for the user's zid, then registers a session
 * whose token is the Facebook access token. Login, permission and logout results are reported by
 * callbackId through DRAVALINComponent. Graph calls go through GraphCall, which adds a
 * WellezoHttpCall component to the DRAVALIN object for each call and removes it once that call is
 * answered.
 */
using System;
using System.Collections.Generic;
using Facebook;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// The Facebook channel: login through the Facebook sign-in, friends, app requests and stories through the Graph API.
	/// </summary>
	public class WellezoMiSocialFacebook : WellezoMiSocial.IFriendChannel, WellezoMiSocial.IRequestChannel, WellezoMiSocial.IStoryChannel
	{
		private const string kGraphUrl = "https://graph.facebook.com/";
		private const string kReadPermission = "user_friends";
		private const string kPublishPermission = "publish_actions";

		public void Login(string callbackId)
		{
			// Login does not start a sign-in itself: without one, it reports an error straight
			// away.
			if (!FacebookSignIn.IsSignedIn)
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}
			string userId = FacebookSignIn.UserId;
			// The map holds one node for the user, marked "me". Once GetZids succeeds, Login reads
			// "zid" back from that same node.
			Dictionary<string, Dictionary<string, string>> me = new Dictionary<string, Dictionary<string, string>>();
			me[userId] = new Dictionary<string, string>();
			me[userId]["me"] = "true";
			WellezoMiSocial.GetZids(ZDKSNID.Facebook, me, () =>
			{
				string zid;
				long lZid;
				// A missing zid, or one that is not a number, reports an error instead of creating
				// a session.
				if (!me[userId].TryGetValue("zid", out zid) || !long.TryParse(zid, out lZid))
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}
				WellezoUsersession session = new WellezoUsersession(ZDKSNID.Facebook, WellezoConstants.AppId);
				session.Zid = lZid;
				session.UserId = userId;
				session.SessionToken = FacebookSignIn.AccessToken;
				// The session is added to the manager before completion is reported, so it is in
				// place when the callback runs.
				WellezoUsersessionManager.Singleton.AddSession(session);
				DRAVALINComponent.Singleton.CallbackComplete(callbackId);
			}, () =>
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
			});
		}

		public void EnsureRead(string callbackId)
		{
			AskPermission(kReadPermission, callbackId);
		}

		public void EnsurePost(string callbackId)
		{
			AskPermission(kPublishPermission, callbackId);
		}

		private static void AskPermission(string permission, string callbackId)
		{
			// A granted permission reports complete; a refused one reports an error.
			FacebookSignIn.AskPermission(permission, granted =>
			{
				if (granted)
				{
					DRAVALINComponent.Singleton.CallbackComplete(callbackId);
				}
				else
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
			});
		}

		public void Logout(string callbackId)
		{
			// Completion is reported as soon as SignOut returns, without waiting for anything
			// else.
			FacebookSignIn.SignOut();
			DRAVALINComponent.Singleton.CallbackComplete(callbackId);
		}

		/// <summary>
		/// One node a friend, with "installed" when the friend plays the game; more reads the next page while pages come full.
		/// </summary>
		public void Friends(int offset, int limit, WellezoMiSocial.CacheFriendsCallback cacheFriends)
		{
			string query = string.Format("me/friends?fields=id,name,installed&offset={0}&limit={1}", offset, limit);
			GraphCall("GET", query, null, answer =>
			{
				List<Dictionary<string, object>> page = answer == null ? null : answer.GetList("data");
				if (page == null)
				{
					// A failed call, or an answer without a "data" list, gives null friends and no
					// further page.
					cacheFriends(ZDKSNID.Facebook, null, null);
					return;
				}
				Dictionary<string, Dictionary<string, string>> friends = new Dictionary<string, Dictionary<string, string>>();
				foreach (Dictionary<string, object> friend in page)
				{
					Dictionary<string, string> node = new Dictionary<string, string>();
					// A missing name becomes an empty string. Friends are keyed by id, so a
					// repeated id keeps its last node, and a missing id uses the empty key.
					node["name"] = friend.GetOrDefault("name", string.Empty);
					if (friend.GetOrDefault("installed", false))
					{
						node["installed"] = "true";
					}
					friends[friend.GetOrDefault("id", string.Empty)] = node;
				}
				Action more = null;
				// For example, with limit 100, a page of 100 sets more to read from offset 100,
				// while a page of 40 ends the paging. A full last page costs one extra call, which
				// returns an empty page and stops there.
				if (page.Count >= limit)
				{
					more = () => Friends(offset + limit, limit, cacheFriends);
				}
				cacheFriends(ZDKSNID.Facebook, friends, more);
			});
		}

		public void Request(string[] snuids, string title, string body, Dictionary<string, string> mapOfArgs, Action<List<string>> reqCb, Action errCb)
		{
			FacebookSignIn.RequestDialog(snuids, title, body, mapOfArgs, sent =>
			{
				// A null list of sent requests calls errCb; any list, even an empty one, goes to
				// reqCb.
				if (sent == null)
				{
					errCb();
				}
				else
				{
					reqCb(sent);
				}
			});
		}

		public void GetRequests(Action<List<object>> callback)
		{
			GraphCall("GET", "me/apprequests", null, answer =>
			{
				// Null when the Graph call failed or the answer had no "data" list.
				callback(answer == null ? null : answer.GetList<object>("data"));
			});
		}

		public void DeleteRequest(string requestId)
		{
			// The request id is encoded and used as the whole path. The answer is ignored.
			GraphCall("DELETE", HTTP.URL.Encode(requestId), null, answer => { });
		}

		public void PostStory(string actionPath, string objectType, string objectPath, Action<bool> callback = null, Dictionary<string, string> optionalArgs = null)
		{
			Dictionary<string, object> story = new Dictionary<string, object>();
			// The object type is the key and the object path its value. Optional arguments are
			// added afterwards, so one with the same key overwrites it.
			story[objectType] = objectPath;
			if (optionalArgs != null)
			{
				foreach (KeyValuePair<string, string> arg in optionalArgs)
				{
					story[arg.Key] = arg.Value;
				}
			}
			GraphCall("POST", "me/" + actionPath, story, answer =>
			{
				if (callback != null)
				{
					// True for any 2xx answer, whatever its body.
					callback(answer != null);
				}
			});
		}

		/// <summary>
		/// Calls the Graph API with the user's access token; the callback gets the answer, or null when the call failed.
		/// </summary>
		private static void GraphCall(string method, string pathAndQuery, Dictionary<string, object> payload, Action<Dictionary<string, object>> callback)
		{
			// Appends the token with "&" when the path already has a query and with "?" otherwise;
			// a null token is sent as an empty value.
			string url = kGraphUrl + pathAndQuery + (pathAndQuery.Contains("?") ? "&" : "?") + "access_token=" + HTTP.URL.Encode(FacebookSignIn.AccessToken ?? string.Empty);
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			WellezoHttpCall call = DRAVALINComponent.Singleton.gameObject.AddComponent<WellezoHttpCall>();
			call.ZGCall(url, payload, headers, method, request =>
			{
				// ZGCall sends without destroyWhenDone, so the component is removed here, before
				// the callback runs.
				UnityEngine.Object.Destroy(call);
				bool ok = request.response != null && request.response.status >= 200 && request.response.status < 300;
				// A 2xx body that is not a JSON object becomes an empty dictionary, so success
				// never reaches the callback as null.
				callback(ok ? (Json.Deserialize(request.response.Text) as Dictionary<string, object> ?? new Dictionary<string, object>()) : null);
			});
		}
	}
}
