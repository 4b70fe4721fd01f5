/*
 * Connects the app to Google Play Games on Android by implementing WellezoMiSocial's connect,
 * pause and achievement channels. The first instance activates the platform and auto-authenticates
 * when the stored login state allows it. A static staleConnection flag and the Google session's
 * Suspended flag together decide Connected. Pause sets both flags, and a successful authentication
 * or token fetch clears them. Login runs a callback chain. It checks the local user and the stored
 * preference, then resolves a zid through WellezoMiSocial.GetZids, then gets an auth token from
 * the native bridge, requesting GET_ACCOUNTS when needed. It then stores a new session, starts a
 * profile lookup and completes the callback id through DRAVALINComponent. Logout records the
 * logged-out user and opts out of auto-login, and EnsureRead clears that record and authenticates
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.OurUtils;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

using Wellezo.Core.AndroidPermissions;

namespace Legacy.Wellezo.Dravalin
{
    public class WellezoMiSocialGooglePlay : WellezoMiSocial.IConnectChannel, WellezoMiSocial.IPauseChannel, WellezoMiSocial.IAchievementChannel
    {
        public delegate void GooglePlayAuthenticationHandler(bool authSuccess);
        /// <summary>
        /// Raised with the result of each authentication attempt, whether it came from the
        /// constructor or from EnsureRead.
        /// </summary>
        public static event GooglePlayAuthenticationHandler OnGooglePlayAuthenticate;

        /// <summary>
        /// The shared authentication callback. Because it is static, the last assignment wins: each
        /// construction resets it, and EnsureRead replaces it with one that completes its own
        /// callback id.
        /// </summary>
        private static System.Action<bool> authenticate;

        /// <summary>
        /// Ensures that Activate and the auto-login attempt run only for the first instance created
        /// in the process.
        /// </summary>
        private static bool sFirst = true;
        /// <summary>
        /// Preferences key holding a PreferenceLoginState value. Login requires Login_Enable,
        /// Logout writes Login_Optout, and a successful EnsureRead writes Login_Enable back.
        /// </summary>
        private const string kLoginState = "googlePlayDisableAutoLogin";
        /// <summary>
        /// Starts true, so Connected, CouldConnect and Login all treat the user as not connected
        /// until an authentication or token fetch succeeds.
        /// </summary>
        private static bool staleConnection = true;

        public WellezoMiSocialGooglePlay()
        {
            PlayGamesHelperObject.CreateObject();

                // On success it un-suspends any existing Google session and marks the connection
                // fresh. On failure it only raises the event.
                authenticate = new System.Action<bool>((bool result) =>
                {
                    RaiseGooglePlayAuthenticateEvent(result);
                    if(!result)
                        return;

                    WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
                    if (session != null)
                    {
                        session.Suspended = false;
                    }
                    staleConnection = false;
                });
            if (sFirst)
            {
                sFirst = false;

                PlayGamesPlatform.DebugLogEnabled = true;
                PlayGamesPlatform.Activate();

                // Auto-authenticates only when the stored state equals Login_Enable. After Logout
                // has written Login_Optout, reconnecting goes through EnsureRead.
                Int32 val = Preferences.GetInt(kLoginState, 0);
                if(val == (int)PreferenceLoginState.Login_Enable)
                {
                    Social.localUser.Authenticate(authenticate);
                }
            }
        }

        public static void RaiseGooglePlayAuthenticateEvent(bool authSuccess)
        {
            if (OnGooglePlayAuthenticate != null)
                OnGooglePlayAuthenticate(authSuccess);
        }

        public static event System.Action OnGooglePlayAchievementsReset;

        public static void RaiseGooglePlayAchievementsReset()
        {
            if(OnGooglePlayAchievementsReset != null)
                OnGooglePlayAchievementsReset();
        }

        /// <summary>
        /// True only when a Google session exists, is not suspended and the connection is fresh.
        /// The achievement methods skip all remote calls otherwise.
        /// </summary>
        private static bool Connected
        {
            get
            {
                    WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
                    return (session != null && !session.Suspended && !staleConnection);
            }
        }

        /// <summary>
        /// Also rejects the account recorded by Logout, so that user does not count as connectable
        /// until EnsureRead deletes the stored id.
        /// </summary>
        public static bool CouldConnect()
        {
                string loggedOutId = Preferences.GetString("googlePlayLoggedOutId", string.Empty);
                return (Social.localUser != null && Social.localUser.authenticated && !staleConnection && Social.localUser.id != loggedOutId);
        }

        /// <summary>
        /// Gets the token in two steps. PlayGamesPlatform.GetToken must succeed to supply the
        /// activity context, then the native "_GetGoogleAuthToken" call returns the token through
        /// the registered callback. The callback receives null on every failure path, and nothing
        /// happens at all when callback is null.
        /// </summary>
        private void GetToken(System.Action<string> callback)
        {
                if (callback == null)
                {
                    return;
                }

                string authToken = null;
                string email = null;

                AndroidJavaObject activityContext = null;
                if (PlayGamesPlatform.GetToken(out authToken, out email, out activityContext))
                {
                    BFCallback callbackObj = new BFCallback((data, error) => {
                        // The native reply must be a dictionary with a "data" entry, or the caller
                        // receives null.
                        if (data == null)
                        {
                            callback(null);
                            return;
                        }

                        if (!data.ContainsKey("data"))
                        {
                            callback(null);
                            return;
                        }

                        // A well-formed native reply marks the connection fresh, even before the
                        // token's type is checked.
                        staleConnection = false;

                        // "as string" yields null for a non-string value, and Login treats that as
                        // a failure.
                        string token = data["data"] as string;
                        callback(token);
                    });

                    // Registered before the permission check, so both the granted path and the
                    // already-held path can pass the same key.
                    string callbackKey = WellezoCallbackHelper.AddCallbackObjectToCallbackDictionary(callbackObj);

                    AndroidJavaObject WellezoMisocialBridge = new AndroidJavaObject("com.wellezo.Misocial.WellezoMisocial");

                    // Request permissions GET_ACCOUNTS (Android)
                    if (AndroidPermissionsHelper.Controller == null)
                    {
                        AndroidPermissionsHelper.Initialize();
                    }

                    IAndroidPermissions permissionController = AndroidPermissionsHelper.Controller;

                    // Requests GET_ACCOUNTS only when it is not already held. A denial reports a
                    // null token instead of calling native code.
                    bool havePermission = permissionController.CheckPermission(PermissionTypes.GetAccounts);
                    if (!havePermission)
                    {
                        if (permissionController.ShouldShowRequestPermissionRationale(PermissionTypes.GetAccounts))
                        {
                        }

                        permissionController.RequestPermissions(new PermissionTypes[] { PermissionTypes.GetAccounts },
                            (response) =>
                            {
                                bool accessHasBeenGranted = AndroidPermissionsHelper.ValidatePermissions(response);
                                if (accessHasBeenGranted)
                                {
                                    WellezoMisocialBridge.CallStatic("_GetGoogleAuthToken", activityContext, callbackKey);
                                    return;
                                }
                                callback(null);
                            });
                    }
                    else
                    {
                        WellezoMisocialBridge.CallStatic("_GetGoogleAuthToken", activityContext, callbackKey);
                    }
                }
                else
                {
                    callback(null);
                }
        }

        public void Pause(bool pause)
        {
            // Resuming does nothing here. The connection stays stale until authentication or
            // GetToken succeeds again.
            if (pause)
            {
                    WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
                    if (session != null)
                    {
                        session.Suspended = true;
                    }
                    staleConnection = true;
            }
        }

        public void Login(string callbackId)
        {
                // Fails at once unless the local Play Games user is authenticated and the
                // connection is fresh.
                if (Social.localUser == null || staleConnection || !Social.localUser.authenticated)
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                bool canConnect = true;

                string loggedOutId = Preferences.GetString("googlePlayLoggedOutId", string.Empty);
                string snuid = Social.localUser.id;
                if (canConnect && snuid == loggedOutId)
                {
                }

                Int32 val = Preferences.GetInt(kLoginState, 0);
                if(val != (int)PreferenceLoginState.Login_Enable)
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                // A request map keyed by the Google user id with a "me" flag. The success callback
                // reads the resolved value back from ret[snuid]["zid"].
                Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();
                ret[snuid] = new Dictionary<string, string>();
                ret[snuid]["me"] = "true";

                WellezoMiSocial.GetZids(ZDKSNID.Google, ret, () =>
                {
                    if (this == null)
                        return;

                    string zid;
                    ret[snuid].TryGetValue("zid", out zid);
                    if (string.IsNullOrEmpty(zid))
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                        return;
                    }

                    long lZid;
                    // The zid must parse as a long. For example, "12345" passes, while "abc"
                    // reports an error.
                    if (!long.TryParse(zid, out lZid))
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                        return;
                    }

                    GetToken((string token) =>
                    {
                        if (this == null)
                            return;

                        if (token == null)
                        {
                            DRAVALINComponent.Singleton.CallbackError(callbackId);
                            return;
                        }

                        // The new session uses the zid, the Google user id and the fetched token,
                        // with no expiry. AddSession makes it available to GetSession.
                        WellezoUsersession session = new WellezoUsersession(ZDKSNID.Google, WellezoConstants.AppId);
                        session.Zid = lZid;
                        session.UserId = snuid;
                        session.SessionToken = token;
                        session.Expires = null;

                        WellezoUsersessionManager.Singleton.AddSession(session);

                        if (!canConnect)
                        {
                            session.PlayerId = DapiClientV2.Singleton.CurrentSessionObject.PlayerId;
                            session.New = false;
                            session.Gated = false;
                        }

                        // Starts the profile lookup unless PictureURL is already a non-empty URL
                        // with the fixed prefix checked here, which keeps a picture that came from
                        // that source.
                        if (string.IsNullOrEmpty(WellezoMiSocial.PictureURL) || !WellezoMiSocial.PictureURL.StartsWith("http://graph.facebook.com/"))
                        {
                            // Get the player profile picture.
                            var profilePicHttpCall = DRAVALINComponent.Singleton.gameObject.AddComponent<WellezoHttpCall>();
                            var profilePicQuery = "https://www.googleapis.com/plus/v1/people/" + Social.localUser.id + "?fields=image,name&access_token=" + token;
                            profilePicHttpCall.ZGCallEncodedPayload(profilePicQuery, string.Empty, "GET", (profilePicRequest) =>
                            {
                                if (this == null || profilePicRequest == null || profilePicRequest.response == null)
                                {
                                    UnityEngine.Object.Destroy(profilePicHttpCall);
                                    return;
                                }

                                string json = profilePicRequest.response.Text;
                                var obj = Json.Deserialize(json) as IDictionary;
                                if (obj != null)
                                {
                                    // The non-generic IDictionary indexer returns null for a
                                    // missing key, so a response without "error" takes the else
                                    // branch.
                                    var jsonError = (obj["error"] as IDictionary);
                                    if (jsonError != null)
                                    {
                                        var errMessage = jsonError["message"] as string;
                                    }
                                    else
                                    {
                                        string profilePicUrl = string.Empty;
                                        string profileLastName = string.Empty;
                                        string profileFirstName = string.Empty;
                                        string profileFullName = string.Empty;

                                        var picture = (obj["image"] as IDictionary);
                                        if (picture != null)
                                        {
                                            profilePicUrl = picture["url"] as string;
                                        }

                                        var name = (obj["name"] as IDictionary);
                                        if (name != null)
                                        {
                                            profileLastName = name["familyName"] as string;
                                            profileFirstName = name["givenName"] as string;
                                            // Given "Ana" and family name "Ruiz", this gives "Ana
                                            // Ruiz". If "name" is absent, the full name stays
                                            // empty and still replaces PlayerName below.
                                            profileFullName = profileFirstName + " " + profileLastName;
                                        }

                                        if (string.IsNullOrEmpty(WellezoMiSocial.PlayerName) || WellezoMiSocial.PlayerName != profileFullName)
                                        {
                                            WellezoMiSocial.PlayerName = profileFullName;
                                        }

                                        if (string.IsNullOrEmpty(WellezoMiSocial.PictureURL) || WellezoMiSocial.PictureURL != profilePicUrl)
                                        {
                                            WellezoMiSocial.PictureURL = profilePicUrl;
                                        }
                                    }
                                }

                                UnityEngine.Object.Destroy(profilePicHttpCall);
                            }, false);
                        }

                        // Completes right away without waiting for the profile request, so name
                        // and picture may update later.
                        DRAVALINComponent.Singleton.CallbackComplete(callbackId);
                    });
                }, () =>
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                });
        }

        /// <summary>
        /// Records the current Google user id so CouldConnect rejects it, and opts out of
        /// auto-login. The session itself is left in place.
        /// </summary>
        public void Logout(string callbackId)
        {
                WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
                if (session != null)
                {
                    Preferences.SetString("googlePlayLoggedOutId", session.UserId);
                }

                Preferences.SetInt(kLoginState, (int)PreferenceLoginState.Login_Optout);

            DRAVALINComponent.Singleton.CallbackComplete(callbackId);
        }

        public void EnsureRead(string callbackId)
        {
            Preferences.DeleteKey("googlePlayLoggedOutId");

            // The new callback completes or fails this callbackId. Login_Enable is stored only
            // when authentication succeeds.
            authenticate = new System.Action<bool>((bool result) =>
            {
                RaiseGooglePlayAuthenticateEvent(result);
                if (!result)
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                Preferences.SetInt(kLoginState, (int)PreferenceLoginState.Login_Enable);

                WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
                if (session != null)
                {
                    session.Suspended = false;
                }

                staleConnection = false;

                DRAVALINComponent.Singleton.CallbackComplete(callbackId);
            });

            Social.localUser.Authenticate(authenticate);
     }

        public void Friends(int offset, int limit, WellezoMiSocial.CacheFriendsCallback cacheFriends)
        {
        }

        /// <summary>
        /// Returns an empty dictionary when not connected. Otherwise it maps each achievement id to
        /// its percentCompleted as a float.
        /// </summary>
        public void LoadAchievements(System.Action<SODictionary<float>> callback)
        {
                if (!Connected)
                {
                    callback(new SODictionary<float>());
                    return;
                }

                Social.LoadAchievements((remoteAchievements) =>
                {
                    SODictionary<float> achievements = new SODictionary<float>();
                    if (remoteAchievements.Length > 0)
                    {
                        foreach (var achievement in remoteAchievements)
                        {
                            achievements[achievement.id] = (float)achievement.percentCompleted;
                        }
                    }

                    callback(achievements);
                });
        }

        public void ReportProgress(string id, float oldProgress, float progress)
        {
                if (!Connected)
                {
                    return;
                }

                // Skipped in the editor. The success flag of the report is ignored.
                if (Application.isEditor)
                {
                    return;
                }

                Social.ReportProgress(id, progress, (bool success) => { });
        }

        /// <summary>
        /// Makes no platform call. It only raises the reset event for listeners and reports true,
        /// or reports false when not connected.
        /// </summary>
        public void ResetProgress(List<string> oldKeys, System.Action<bool> callback)
        {
                if (!Connected)
                {
                    callback(false);
                    return;
                }

                RaiseGooglePlayAchievementsReset();
                callback(true);
        }

        /// <summary>
        /// Yields until the request finishes, then hands it to the callback if one was given.
        /// </summary>
        System.Collections.IEnumerator WaitForRequest(HTTP.Request wwwRequest, System.Action<HTTP.Request> callback)
        {
            while (!wwwRequest.isDone)
                yield return wwwRequest;

            if (callback != null)
                callback(wwwRequest);
        }

        System.Collections.IEnumerator CallLater(float seconds, System.Action callback)
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 delays the callback until
            // scaling resumes.
            yield return new WaitForSeconds(seconds);

            if (callback != null)
                callback();
        }
    }
}
