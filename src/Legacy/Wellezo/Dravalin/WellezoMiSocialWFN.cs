/*
 * Implements the email-and-password connect channel. Account calls are made in a public context:
 * the current session is backed up, DapiClientV2 is switched to public, and the user context is
 * restored first thing in the response handler. A successful login returns zid, token and expiry.
 * CheckSession then loads the profile to fill the name and picture before the session is added.
 * Credentials are kept in Preferences so that Login(callbackId) can reuse them. EnsureRead tries
 * the stored credentials and, on failure, hands the request to SurfaceDialog.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Legacy.Wellezo.Dravalin
{
    public class WellezoMiSocialWFN : WellezoMiSocial.IConnectChannel
    {
        public delegate void SurfaceDialogDelegate(string callbackId);
        /// <summary>
        /// Set from outside. EnsureRead calls it after a failed stored login and passes the pending
        /// callback id, which CancelLogin, Login or CreateAccountAndLogin can later complete.
        /// </summary>
        public static SurfaceDialogDelegate SurfaceDialog;

        /// <summary>
        /// Ends a pending request, such as one handed to SurfaceDialog, with an error.
        /// </summary>
        public static void CancelLogin(string callbackId)
        {
            DRAVALINComponent.Singleton.CallbackError(callbackId);
        }

        /// <summary>
        /// Requires an existing session to restore afterwards, and fails immediately without one.
        /// After the account is created it calls Login with the same credentials, which does its
        /// own backup and switch.
        /// </summary>
        public static void CreateAccountAndLogin(string email, string password, string username, string callbackId)
        {
                WellezoUsersession backup = DapiClientV2.Singleton.CurrentSessionObject;
                if (backup == null)
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                DapiClientV2 dapi = DapiClientV2.Singleton;
                dapi.SetToPublic();

                var args = DapiClientV2.ParamsToHash(
                    "email", email,
                    "password", password,
                    "username", username,
                    "gwfExists", true);
                // Sends an empty string when AppId is null, whereas Login passes AppId as it is.
                args.Add("appId", WellezoConstants.AppId != null ? WellezoConstants.AppId : String.Empty);

                dapi.CallImmediate("account.createAndLogin", args, (DapiResponse response) =>
                {
                    // Restores the user context before the error check, so a failed call also
                    // leaves the client in user context.
                    dapi.SetToUserContext(backup);

                    if (response.Error)
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                        return;
                    }

                    Login(email, password, callbackId);
                });
        }

        /// <summary>
        /// Reads the stored credentials. If none are stored, the values are empty and the static
        /// Login reports an error.
        /// </summary>
        public void Login(string callbackId)
        {
                var email = Preferences.GetString("wfnEmail", string.Empty);
                var password = Preferences.GetString("wfnPassword", string.Empty);
                Login(email, password, callbackId);
        }

        /// <summary>
        /// Checks email, then password, then the session backup. Each failed check reports an error
        /// without making a network call.
        /// </summary>
        public static void Login(string email, string password, string callbackId)
        {
                if (string.IsNullOrEmpty(email))
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                if (string.IsNullOrEmpty(password))
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                var args = DapiClientV2.ParamsToHash(
                    "appId", WellezoConstants.AppId,
                    "password", password);
                args.Add("email", email);

                WellezoUsersession backup = DapiClientV2.Singleton.CurrentSessionObject;
                if (backup == null)
                {
                    DRAVALINComponent.Singleton.CallbackError(callbackId);
                    return;
                }

                DapiClientV2 dapi = DapiClientV2.Singleton;
                dapi.SetToPublic();

                dapi.CallImmediate(WellezoConstants.kAccounGetOrMigrateAndLogin, args, (DapiResponse response) =>
                {
                    dapi.SetToUserContext(backup);

                    if (response.Error)
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                        return;
                    }

                    var response_data = (Dictionary<string, object>)response.Data;
                    if (response_data == null)
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                        return;
                    }

                    // The Dictionary indexer throws if the response lacks "zid". A value such as
                    // "9876" parses, while a non-numeric one reports an error.
                    string zid = WellezoConvert.ToStringInvariant(response_data["zid"]);

                    long lZid;
                    if (!long.TryParse(zid, out lZid))
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                        return;
                    }

                    // RegisterCallback turns the two handlers into a callback id for CheckSession,
                    // so the session is created only after the profile lookup succeeds.
                    CheckSession(zid, DRAVALINComponent.RegisterCallback(
                    () =>
                    {
                        WellezoUsersession session = new WellezoUsersession(ZDKSNID.WellezoWithFriends, WellezoConstants.AppId);
                        session.Zid = lZid;
                        session.UserId = "Unknown";
                        session.SessionToken = WellezoConvert.ToStringInvariant(response_data["token"]);
                        session.Expires = WellezoConvert.ToStringInvariant(response_data["expires"]);

                        WellezoUsersessionManager.Singleton.AddSession(session);

                        // Credentials are stored only after a full success, so a failed attempt
                        // never replaces the stored pair.
                        Preferences.SetString("wfnEmail", email);
                        Preferences.SetString("wfnPassword", password);
                        Preferences.Save();

                        DRAVALINComponent.Singleton.CallbackComplete(callbackId);
                    },
                    () =>
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                    }
                    ));
                });
        }

        /// <summary>
        /// Requests the profile for a one-element zid list. The response may be keyed by zid or
        /// flat. Name and picture are filled only while empty, so values already set are kept.
        /// </summary>
        public static void CheckSession(string zid, string callbackId)
        {
                var zidArray = new List<string> { zid };
                var args = new Dictionary<string, object>();
                args.Add("zids", zidArray);

                DapiClientV2.Singleton.CallImmediate("Profile.get", args, (DapiResponse response) =>
                {
                    if (response.Error)
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                    }
                    else
                    {
                        var data = (Dictionary<string, object>)response.Data;
                        if (data.ContainsKey(zid))
                        {
                            data = (Dictionary<string, object>)data[zid];
                        }

                        object firstName;
                        // The first name is HTML-decoded before use. The image is stored as it is.
                        if (data.TryGetValue("firstName", out firstName) && string.IsNullOrEmpty(WellezoMiSocial.PlayerName))
                        {
                            WellezoMiSocial.PlayerName = WellezoMiSocial.DecodeHtmlChars(WellezoConvert.ToStringInvariant(firstName));
                        }

                        object image;
                        if (data.TryGetValue("image", out image) && string.IsNullOrEmpty(WellezoMiSocial.PictureURL))
                        {
                            WellezoMiSocial.PictureURL = WellezoConvert.ToStringInvariant(image);
                        }

                        DRAVALINComponent.Singleton.CallbackComplete(callbackId);
                    }
                });
        }

        /// <summary>
        /// Tries the stored credentials. On failure it passes the request to SurfaceDialog, or
        /// reports an error when no dialog is set.
        /// </summary>
        public void EnsureRead(string callbackId)
        {
            this.Login(DRAVALINComponent.RegisterCallback(
                () =>
                {
                    DRAVALINComponent.Singleton.CallbackComplete(callbackId);
                },
                () =>
                {
                    if (SurfaceDialog != null)
                    {
                        SurfaceDialog(callbackId);
                    }
                    else
                    {
                        DRAVALINComponent.Singleton.CallbackError(callbackId);
                    }
                }
            ));
        }

        /// <summary>
        /// Removes the stored credentials so a later Login(callbackId) fails. Sessions already
        /// added are not touched here.
        /// </summary>
        public void Logout(string callbackId)
        {
                Preferences.DeleteKey("wfnEmail");
                Preferences.DeleteKey("wfnPassword");
                Preferences.Save();

            DRAVALINComponent.Singleton.CallbackComplete(callbackId);
        }
    }
}
