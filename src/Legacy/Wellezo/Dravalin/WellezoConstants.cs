/*
 * Holds the game's boot-time configuration for its online services as process-wide static state.
 * String keys and remote method names are compile-time constants. Service URLs and IDs are private
 * fields behind static properties, alongside a few public fields. The static constructor runs
 * once, before the first use of any non-const member; it overwrites several field initializers and
 * picks the client ID and MecoClientId from the Android device's manufacturer and form factor.
 * Most properties have public setters, so any caller can replace a value after boot, and every
 * later reader sees the change.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
    /// <summary>
    ///  These constants should hold the configure data used at boot and are tied to the 
    ///   game code itself.
    /// </summary>
    public static class WellezoConstants
    {
        /// <summary>
        /// C# const strings are copied into each calling assembly at compile time, so changing one
        /// of these keys only reaches callers once they are recompiled; reading a const also never
        /// triggers the static constructor.
        /// </summary>
        public const string kWellezoUserSessionKeyUserID = "userId";
        public const string kWellezoUserSessionKeyPassword = "password";
        public const string kWellezoUserSessionKeyZID = "zid";
        public const string kWellezoUserSessionKeyToken = "token";
        public const string kWellezoUserSessionKeyExpiry = "expires";
        public const string kWellezoUserSessionKeyAppID = "appId";
        public const string kWellezoUserSessionKeySNID = "snid";
        public const string kWellezoDBSync = "ZDKDB.sync";
        public const string kWellezoGameStorageSet = "GameStorage.setUserBlob";
        public const string kWellezoGameStorageGet = "GameStorage.getUserBlobs";
        public const string kAuthRegisterDeviceFunction = "auth.registerDevice";
        public const string kAuthIssueToken = "auth.issueToken";
        public const string kWellezoAccountCreate = "account.create";
        public const string kWellezoAccountForgotPassword = "account.forgotPassword";
        public const string kAccounGetOrMigrateAndLogin = "account.getOrMigrateAndLogin";
        public const int MAX_TWEENS_SIZE = 2000;

        /// <summary>
        /// Field initializers run in textual order before the static constructor body, so any field
        /// the constructor also assigns ends with the constructor's value; for example,
        /// eosEnvironment starts as development and finishes as production.
        /// </summary>
        private static string appId = "YOUR_DEFAULT_APP_ID";
        private static string gameSkuId = "YOUR_DEFAULT_APP_ID";
        private static string dapiUrl = "https://api.games.example/";
        /// <summary>
        /// The constructor only reassigns this inside its Android branch, so on every other
        /// platform ClientId keeps this initializer value.
        /// </summary>
        private static DRAVALINClientID clientId = DRAVALINClientID.iPad;
        private static string userkeyLabel = "com.wellezo.zdkunity";
        private static string deviceName = "iphone";
        private static string facebookAppId = "YOUR_DEFAULT_FACEBOOK_APP_ID";
        /// <summary>
        /// Replaced at type initialization by the current culture's name, so this initializer value
        /// is only visible to other initializers that run before the constructor.
        /// </summary>
        private static string localeCode = "en_US";
        private static string storage = "self";
        private static string storageStatusCodeSuccess = "1.0";
        private static string storageStatusCodeFailure = "0.0";
        private static string storageStatusCodeFailureAuth = "2.0";
        private static string seaTradingUrl = "http://trade.api.games.example/trade/v1/app/";
        private static string storageUrl = "http://api.games.example/";
        private static string localizationUrl = "http://api.games.example/localization/v1/localize";
        private static string dnsPollingHost = "api.games.example";
        private static string bundleId = "com.wellezo.CastleMobileTest";
        private static string packageSID = "YOUR_PACKAGE_SID";
        private static string eosEnvironment = "development";
        private static string tradeAppId = "YOUR_DEFAULT_APP_ID";
        /// <summary>
        /// Nothing in this class reassigns this field, so Platform returns this text whatever
        /// Application.platform reports at runtime.
        /// </summary>
        private static string platform = "android";
        private static string pnClientPlatform = "GCM";
        private static string guildsUrlV2 = "http://api.games.example/guilds/v2";
        private static string profanityFilterUrl = "http://api.games.example/profanityfilter";
        private static string schedulerUrl = "https://internal.api.games.example/scheduler";

        public static string HasOffersAdvertisementId = "YOUR_HASOFFERS_ADVERTISER_ID";
        public static string HasOffersConversionKey = "YOUR_HASOFFERS_CONVERSION_KEY";

        /// <summary>
        /// Readonly without an initializer, so it can only be set in the static constructor; it is
        /// null until that body reaches its assignment.
        /// </summary>
        public static readonly string ZRuntimeGameHash;        
        public static readonly string ZRuntimeClient;

        public static readonly string ZRuntimeAppName = "barnstormer";
        public static readonly string ZRuntimeUser = "YOUR_RUNTIME_API_USER";
        public static readonly string ZRuntimePW = "YOUR_RUNTIME_API_PASSWORD";

         //Platform Constants
        public static readonly string Apple = "Apple";
        public static readonly string Unity = "Unity";
        public static readonly string Amazon = "Amazon";        
        /// <summary>
        /// Public field that also backs the MecoClientId property, so writes through the field or
        /// the property change the same value.
        /// </summary>
        public static int mecoClientId;
        public static string mecoClientReceiptKey;    
        public static string PushNotifSenderId = "YOUR_GCM_SENDER_ID";

        /// <summary>
        /// Readonly, so only the static constructor can change it from the bool default of false;
        /// it sets it to true.
        /// </summary>
        public static readonly bool ConversationServerUsesPlayerIDForThisGame;

        // Client App Version Config Start
        public static long AppVersionRequiredByCloudSync = 1;
        public static long AppVersionRequiredByDLC = 1;
        public static long AppVersionRequiredByForcedUpdate = 1;
        public static long AppVersionForLocalizationService = 1;
        public static long AppVersionRequiredByOops = 1;
        // Client App Version Config End

        public static string PushNotifSenderIdKindle;
        public static string gameTitle;
        /// <summary>
        /// Nothing here assigns this dictionary, so it stays null until some caller sets it.
        /// </summary>
        public static Dictionary <string, string> MobileAppTrackingInitParams;

        /// <summary>
        /// Runs once per process, before the first access to any non-const static member, so the
        /// device queries below happen at that moment and are never repeated. If any call in here
        /// throws, the runtime wraps it in a TypeInitializationException, and every later non-const
        /// access to this class fails the same way.
        /// </summary>
        static WellezoConstants()
        {            
            FacebookAppId = "YOUR_FACEBOOK_APP_ID";
            appId="YOUR_APP_ID";
            tradeAppId="YOUR_APP_ID";
            ZRuntimeClient="prod-client";
            MecoClientReceiptKey = "YOUR_MECO_CLIENT_RECEIPT_KEY";
            PushNotifSenderId= "YOUR_GCM_SENDER_ID";
            PushNotifSenderIdKindle= "YOUR_ADM_CLIENT_ID";
            gameTitle="FarmVille: Tropic Escape";
            bundleId="com.wellezo.FarmVilleTropicEscape";
            packageSID="YOUR_PACKAGE_SID";
            storageUrl="https://api.games.example/storage/v1/app/";
            eosEnvironment="production";
            dapiUrl ="https://api.games.example/";
            userkeyLabel = "com.wellezo.zdkunity";
            seaTradingUrl = "https://trade.api.games.example/trade/v1/app/";
            dnsPollingHost = "api.games.example";
            gameSkuId = "1235";
           
            // Default for all platforms; the only override is the Android branch when the
            // manufacturer matches the Amazon constant, giving 388 instead.
            MecoClientId=387;

            // Trace on an Android phone from another maker: the manufacturer check fails, IsTablet
            // is false, clientId becomes AndroidPhone, and MecoClientId stays 387.
            if (Application.platform == RuntimePlatform.Android)
            {                
                string manufacturer = SVPlugin.GetManufacturer();
                // An exact, case-sensitive string equality against the Amazon constant, so a
                // manufacturer string that differs in case or spacing falls through to the tablet
                // or phone check.
                if(manufacturer == Amazon)
                {
                    MecoClientId=388;
                    clientId = DRAVALINClientID.Kindle;
                }
                else
                {
                    // Only reached for non-matching manufacturers, so the tablet and phone client
                    // IDs are never chosen for the matched manufacturer.
                    if(SVUIHelper.IsTablet)
                    {
                        clientId = DRAVALINClientID.AndroidTablet;
                    }
                    else
                    {
                        clientId = DRAVALINClientID.AndroidPhone;
                    }
                }
            }

			ZRuntimeGameHash = "YOUR_GAME_HASH";
            // Captured once at type initialization; later readers get this snapshot unless the
            // DeviceName setter replaces it.
            deviceName = SystemInfo.deviceModel;
            // Read once from the thread's culture when the type initializes, so a later culture
            // change is not reflected unless LocaleCode is set.
            localeCode = CultureInfo.CurrentCulture.Name;

            AppVersionRequiredByCloudSync = 1;            
            AppVersionRequiredByDLC = 1;            
            AppVersionRequiredByOops = 1;            
            AppVersionForLocalizationService = 1;            
            ConversationServerUsesPlayerIDForThisGame = true;            
            AppVersionRequiredByForcedUpdate = 1;            
            storageStatusCodeSuccess="1.0";
            storageStatusCodeFailure="0.0";
        }

        public static string AppId
        {
            get
            {
                return appId;
            }
            set
            {
                appId = value;
            }
        }

        public static string TradeAppId
        {
            get
            {
                return tradeAppId;
            }
            set
            {
                tradeAppId = value;
            }
        }

        public static string GameSkuId
        {
            get
            {
                return gameSkuId;
            }
            set
            {
                gameSkuId = value;
            }
        }

        /// <summary>
        /// No backing field or setter: every read calls the plugin again, so the result is never
        /// cached here.
        /// </summary>
        public static string GameSkuVersion
        {
            get
            {
                return SVPlugin.GetBundleVersion();
            }
        }

        public static string FacebookAppId
        {
            get
            {
                return facebookAppId;
            }
            set
            {
                facebookAppId = value;
            }
        }

        public static string DapiUrl
        {
            get
            {
                return dapiUrl;
            }
            set
            {
                dapiUrl = value;
            }
        }

        public static DRAVALINClientID ClientId
        {
            get
            {
                return clientId;
            }
            set
            {
                clientId = value;
            }
        }

        public static string LocaleCode
        {
            get
            {
                return localeCode;
            }
            set
            {
                localeCode = value;
            }
        }

        /// <summary>
        /// Returns a fixed literal with no backing field, so it cannot be overridden at runtime.
        /// </summary>
        public static string EmailHost
        {
            get
            {
                return "zdc";
            }
        }

        public static string UserkeyLabel
        {
            get
            {
                return userkeyLabel;
            }
            set
            {
                userkeyLabel = value;
            }
        }

        public static string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
            }
        }

        /// <summary>
        /// Getter only, so the value always comes from the field initializer or the constructor and
        /// callers cannot replace it.
        /// </summary>
        public static string Storage
        {
            get
            {
                return storage;
            }
        }

        public static string StorageStatusCodeSuccess
        {
            get
            {
                return storageStatusCodeSuccess;
            }
        }

        public static string StorageStatusCodeFailure
        {
            get
            {
                return storageStatusCodeFailure;
            }
        }

        /// <summary>
        /// The constructor reassigns the success and failure codes but not this one, so it always
        /// keeps its initializer value. All three codes are text, so a match needs the exact
        /// characters, such as 1.0 rather than 1.
        /// </summary>
        public static string StorageStatusCodeFailureAuth
        {
            get
            {
                return storageStatusCodeFailureAuth;
            }
        }

        public static string SeaTradingUrl
        {
            get
            {
                return seaTradingUrl;
            }
            set
            {
                seaTradingUrl = value;
            }
        }

        public static string StorageUrl
        {
            get
            {
                return storageUrl;
            }
            set
            {
                storageUrl = value;
            }
        }

        public static string GuildsUrlV2
        {
            get
            {
                return guildsUrlV2;
            }
            set
            {
                guildsUrlV2 = value;
            }
        }

        public static string ProfanityFilterUrl
        {
            get
            {
                return profanityFilterUrl;
            }
            set
            {
                profanityFilterUrl = value;
            }
        }

        /// <summary>
        /// Reads and writes schedulerUrl, although the property name drops the Url suffix.
        /// </summary>
        public static string Scheduler
        {
            get
            {
                return schedulerUrl;
            }
            set
            {
                schedulerUrl = value;
            }
        }

        public static string LocalizationUrl
        {
            get
            {
                return localizationUrl;
            }
            set
            {
                localizationUrl = value;
            }
        }

        /// <summary>
        /// Wraps the public mecoClientId field; the constructor goes through this setter, so values
        /// set there are visible through the field as well.
        /// </summary>
        public static int MecoClientId
        {
            get
            {
                return mecoClientId;
            }
            set
            {
                mecoClientId = value;
            }
        }

        public static string MecoClientReceiptKey
        {
            get
            {
                return mecoClientReceiptKey;
            }
            set
            {
                mecoClientReceiptKey = value;
            }
        }
        public static string DnsPollingHost
        {
            get
            {
                return dnsPollingHost;
            }
            set
            {
                dnsPollingHost = value;
            }
        }

        public static string BundleId
        {
        	get
        	{
        		return bundleId;
        	}
        	set
        	{
        		bundleId = value;
        	}
        }

        public static string PackageSID
        {
            get
            {
                return packageSID;
            }
            set
            {
                packageSID = value;
            }
        }

        public static string EosEnvironment
        {
            get
            {
                return eosEnvironment;
            }
            set
            {
                eosEnvironment = value;
            }
        }

        /// <summary>
        /// Getter only and backed by a field nothing here reassigns, so this always returns its
        /// initializer text.
        /// </summary>
        public static string Platform
        {
            get 
            {
                return platform;
            }
        }

        /// <summary>
        /// Like Platform, a fixed initializer value with no setter, so it stays the same on every
        /// device.
        /// </summary>
        public static string PNClientPlatform
        {
            get 
            {
                return pnClientPlatform;
            }
        }
    }
}
