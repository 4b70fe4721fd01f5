/*
 * Reports install-tracking events to a remote service through one DapiClientV2 owned by a lazily
 * created singleton: first launch, network-account mapping, ad clicks and ad-network optimization.
 * Each report first calls GetDefaultArgs. It fills a dictionary of default fields, asks the
 * Android side for extra fields using a callback key registered with WellezoCallbackHelper, and
 * merges the reply in before handing the dictionary back. The caller adds its own fields and sends
 * them with CallImmediate under the publish or optimize method name. PlayerPrefs flags make the
 * first-launch report and the download confirmation one-shot. A flag is set only after a non-error
 * response, so a failed send is tried again on a later call. The Android id is fetched through the
 * same native bridge and cached in the static AndroidId.
 */
using System;
using System.Collections.Generic;
using Legacy.Wellezo.Dravalin.ZMiniJSON;
using UnityEngine;


namespace Legacy.Wellezo.Dravalin
{
    public class WellezoInstalltracker
    {
        /// <summary>
        /// Method name that CallImmediate uses for the first-launch, network-map and ad-click
        /// reports.
        /// </summary>
        private const string kInstallPublish = "installtracker.publish";
        private const string kCasperSalt = "SALT_PLACEHOLDER";
        private const string kCastper_zLive_App_Id = "APP_ID_PLACEHOLDER";
        /// <summary>
        /// Sent as "snId" in the default arguments built by GetDefaultArgs.
        /// </summary>
        private const string kCasper_SNID = "24";
        /// <summary>
        /// PlayerPrefs key. A nonzero value means a first-launch report has already been accepted,
        /// so FirstLaunch returns at once.
        /// </summary>
        private const string kFirstLaunchPreference = "app_first_fire";
        private const string kFTUECompletePreference = "ftue_complete";
        /// <summary>
        /// PlayerPrefs key set to 1 after a successful "conversion" optimize call.
        /// AdNetworkConfirmDownload skips its work while it is nonzero.
        /// </summary>
        private const string kAdNetworkConfirmDownload = "installTracker.adNetworkConfirmDownload";
        /// <summary>
        /// Method name used by AdNetworkOptimize instead of the publish name.
        /// </summary>
        private const string kAdNetworkOptimize = "installTracker.adNetworkOptimize";
        /// <summary>
        /// Sent as "itVersion" in the default arguments.
        /// </summary>
        private const string INSTALL_TRACKER_VERSION = "Unity-1.0";

        /// <summary>
        /// Cached by DecodeAndroidId from the native callback's "data" entry. It stays null until a
        /// fetch has been decoded, and GetDeviceId returns it unchanged.
        /// </summary>
        public static string AndroidId { get; private set; }

        /// <summary>
        /// Created once in the constructor. Every report is sent through it via PublicDapiInstance.
        /// </summary>
        private DapiClientV2 publicDapiInstance;

        private static WellezoInstalltracker instance;
        /// <summary>
        /// When it holds a dictionary, GetDefaultArgs reuses that same object and only overwrites
        /// its "userAction" entry, instead of asking native code.
        /// </summary>
        private static Dictionary<string, object> argumentsFromNativeCode = null;

        /// <summary>
        /// Runs only through Singleton. It subscribes to WellezoAuth.OnNetworkMapForUser so that
        /// each network mapping gets reported. The client must be assigned before FirstLaunch,
        /// because FirstLaunch's response path sends through PublicDapiInstance.
        /// </summary>
        private WellezoInstalltracker()
        {
            WellezoAuth.OnNetworkMapForUser += NetworkMapForUserHandler;

            if (publicDapiInstance == null)
            {
                publicDapiInstance = new DapiClientV2();

                FirstLaunch();
            }
        }

        #region Android Bridge Methods
        // Bridge Android
        private static void _FetchAndroidId(string callbackKey)
        {
            // Attaches the calling thread to the Java VM before any Java object is created, as JNI
            // calls require.
            AndroidJNI.AttachCurrentThread();
            AndroidJavaObject WellezoInstallTracker = new AndroidJavaObject("com.wellezo.WellezoInstalltracker.WellezoInstalltracker");
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            // Passes the current Unity activity and the key of the callback registered by
            // FetchAndroidId, so the native result can be routed back to it.
            WellezoInstallTracker.CallStatic("GetAndroidId", activity, callbackKey);
        }

        private static void _GetDefaultArgsFromNativeCode(string callbackKey)
        {
            AndroidJavaObject WellezoInstallTracker = new AndroidJavaObject("com.wellezo.WellezoInstalltracker.WellezoInstalltracker");
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJNI.AttachCurrentThread();
            WellezoInstallTracker.CallStatic("_GetDefaultArgsFromNativeCode", activity, callbackKey);
        }
        #endregion

        #region AndroidId methods
        /// <summary>
        /// Handles the native Android-id result. It takes the payload's "data" entry as a string
        /// (null if it is not a string), and the Dictionary indexer throws if "data" is missing. A
        /// null payload leaves the previously cached id in place, and that cached id is what gets
        /// returned.
        /// </summary>
        public static string DecodeAndroidId(Dictionary<string, object> data, string errorMessage)
        {
            if (data != null)
            {
                AndroidId = data["data"] as string;
            }
            if (errorMessage != null)
            {
            }

            return AndroidId;
        }

        /// <summary>
        /// The default callback only caches the id. A caller-supplied callback replaces it, so
        /// AndroidId changes only if that callback calls DecodeAndroidId itself.
        /// </summary>
        public static void FetchAndroidId(BFCallback callback = null)
        {
            if (callback == null)
            {
                callback = new BFCallback((data, errorMessage) =>
                {
                    DecodeAndroidId(data, errorMessage);
                });

            }

            // The returned key is what the native side uses to find this callback again.
            string callbackKey = WellezoCallbackHelper.AddCallbackObjectToCallbackDictionary(callback);
            _FetchAndroidId(callbackKey);
        }
        #endregion

        /// <summary>
        /// Lazy and unsynchronized. The first access builds the instance, which subscribes the
        /// event handler and triggers FirstLaunch.
        /// </summary>
        public static WellezoInstalltracker Singleton
        {
            get
            {
                if (instance == null)
                {
                    instance = new WellezoInstalltracker();
                }

                return instance;
            }
        }

        public DapiClientV2 PublicDapiInstance
        {
            get { return publicDapiInstance; }
        }

        /// <summary>
        /// Sends "AppFireFirstTime" until one send succeeds. Missing arguments, an error message or
        /// an error response all leave the flag at 0, so the next construction tries again.
        /// </summary>
        public void FirstLaunch()
        {
            int fire = PlayerPrefs.GetInt(kFirstLaunchPreference, 0);
            if (fire != 0)
            {
                return;
            }

            GetDefaultArgs("AppFireFirstTime", (arguments, errorMessage) =>
            {
                if (arguments != null && errorMessage == null)
                {
                    PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
                    {
                        if (response.Error)
                        {
                        }
                        else
                        {
                            PlayerPrefs.SetInt(kFirstLaunchPreference, 1);
                            PlayerPrefs.Save();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Forwards to the shared singleton rather than to this object, so mapping reports always
        /// use the singleton's client.
        /// </summary>
        public void NetworkMapForUserHandler(string networkUserId, ZDKSNID networkId)
        {
            Singleton.NetworkMapForUser(networkUserId, networkId);
        }

        public void NetworkMapForUser(string networkUserId, ZDKSNID networkId)
        {
            // The try covers only the synchronous part. If GetDefaultArgs invokes the callback
            // later from native code, exceptions inside that callback are not caught here.
            try
            {
                GetDefaultArgs("networkMap", (arguments, errorMessage) =>
                {
                    if (arguments != null && errorMessage == null)
                    {
                        // Dictionary.Add throws if the merged native data already holds this key.
                        // ReportAdClick uses the indexer instead, which overwrites.
                        arguments.Add("gameNetworkId", (int)networkId);
                        arguments.Add("gameNetworkUserId", networkUserId);

                        PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
                        {
                            if (response.Error)
                            {
                            }
                        });
                    }
                });
            }
            catch (Exception e)
            {
            }
        }

        public void ReportAdClick(int targetGameId, string targetGame, string source, string affiliate, string creative, string campaign)
        {
            GetDefaultArgs("AdClick", (arguments, errorMessage) =>
            {
                if (arguments != null && errorMessage == null)
                {
                    // Indexer assignments overwrite any same-named defaults or native fields, so
                    // the caller's values win.
                    arguments["targetGameId"] = targetGameId;
                    arguments["targetGame"] = targetGame;
                    arguments["source"] = source;
                    arguments["affiliate"] = affiliate;
                    arguments["creative"] = creative;
                    arguments["campaign"] = campaign;
                    PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
                    {
                        if (response.Error)
                        {
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Sends the "conversion" optimize event until one send succeeds. The flag it checks is
        /// written in AdNetworkOptimize.
        /// </summary>
        public void AdNetworkConfirmDownload()
        {
            try
            {
                int confirm = PlayerPrefs.GetInt(kAdNetworkConfirmDownload, 0);
                if (confirm != 0)
                {
                    return;
                }

                AdNetworkOptimize("conversion");
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// userAction is used both as the event label for GetDefaultArgs and as the trigger for the
        /// flag. Only a successful "conversion" records the download, and any other action can be
        /// sent repeatedly.
        /// </summary>
        public void AdNetworkOptimize(string userAction)
        {
            GetDefaultArgs(userAction, (arguments, errorMessage) =>
            {
                if (arguments != null && errorMessage == null)
                {
                    PublicDapiInstance.CallImmediate(kAdNetworkOptimize, arguments, (response) =>
                    {
                        if (response.Error)
                        {
                        }
                        else if (userAction == "conversion")
                        {
                            PlayerPrefs.SetInt(kAdNetworkConfirmDownload, 1);
                            PlayerPrefs.Save();
                        }
                    });
                }
            });
        }

        private static string GetSaltedMac()
        {
            return null;
        }

        /// <summary>
        /// Delivers the payload through callback rather than as a return value. The delivery is
        /// synchronous on the reuse path and comes whenever native code replies on the other path.
        /// Defaults are snId, sourceGameId, clientId (as int), userAction, itVersion and
        /// appVersion.
        /// </summary>
        private void GetDefaultArgs(string userAction, BFCallback callback)
        {
            if ((argumentsFromNativeCode != null) && (argumentsFromNativeCode is Dictionary<string, object>))
            {
                argumentsFromNativeCode["userAction"] = userAction;
                callback(argumentsFromNativeCode, null);
            }
            else
            {
                Dictionary<string, object> arguments = new Dictionary<string, object>();
                arguments["snId"] = kCasper_SNID;
                arguments["sourceGameId"] = WellezoConstants.AppId;
                arguments["clientId"] = (int)WellezoConstants.ClientId;
                arguments["userAction"] = userAction;

                arguments["itVersion"] = INSTALL_TRACKER_VERSION;
                arguments["appVersion"] = WellezoConstants.GameSkuVersion;

                BFCallback iCallBack = new BFCallback(
                    (data, errorMessage) =>
                    {
                        if (data != null)
                        {
                            try
                            {
                                // The native payload may be wrapped or flat. For example,
                                // {"data":{"x":1}} and {"x":1} both merge x=1.
                                Dictionary<string, object> retArgs = data;
                                if (data.ContainsKey("data"))
                                {
                                    retArgs = (Dictionary<string, object>)data["data"];
                                }

                                foreach (KeyValuePair<string, object> kvp in retArgs)
                                {
                                    // Native values replace defaults of the same name. A native
                                    // "appVersion", for example, replaces GameSkuVersion. If the
                                    // cast fails partway through, the keys merged so far stay in
                                    // place.
                                    arguments[kvp.Key] = kvp.Value;
                                }
                            }
                            catch (Exception e)
                            {
                            }
                        }
                        // Runs even when data is null or merging failed, and passes on the native
                        // error message. Every caller here sends only when that message is null.
                        callback(arguments, errorMessage);
                    }
                );

                string callbackKey = WellezoCallbackHelper.AddCallbackObjectToCallbackDictionary(iCallBack);

                _GetDefaultArgsFromNativeCode(callbackKey);
            }
        }

        /// <summary>
        /// Returns null until an Android id has been decoded.
        /// </summary>
        public static string GetDeviceId()
        {
            return AndroidId;
        }

        public static string GetIDFA()
        {
            return null;
        }
    }
}
