using Legacy.Wellezo.Dravalin;
using UnityEngine;
using System;
using Wellezo.Modules.HttpClient;
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// <see cref="UnityEngine.Component"/> class that contains the instance of <see cref="DRAVALIN"/>
	/// </summary>
	public class DRAVALINComponent : MonoBehaviour
	{
		private const float MINIMUM_UPDATE_DELAY = 0.1f;
		private const float MAXIMUM_UPDATE_DELAY = 1.7014117e+38f;
		public static Dictionary<string, object> DRAVALINConfig;
		
		private static DRAVALINComponent singleton = null;
		
		private DRAVALIN dravalin = null;
		
		private Dictionary<string, object> mProfilerConfig = null;
		
		/// <summary>
		/// Accesses the singleton.  This is the preferred way to instantiate the DRAVALIN system.
		/// </summary>
		/// <value>
		/// The singleton.
		/// </value>
		public static DRAVALINComponent Singleton {
			get {
				if (singleton == null)
				{
					singleton = Initialize();
				}
				
				return singleton;
			}
		}

		/// <summary>
		/// Initializes the DRAVALIN system using the default DRAVALIN class with no configuration data.
		/// </summary>
		/// <returns>The <see cref="DRAVALINComponent"/> singleton.</returns>
		public static DRAVALINComponent Initialize()
		{
			return Initialize(null);
		}
		
		/// <summary>
		/// Initializes the Dravalin system.
		/// </summary>
		/// <returns>The <see cref="DRAVALINComponent"/> singleton.</returns>
		/// <param name="dravalinConfig">Configuration data that will be (optionally) used when build and adding components to the system.</param>
		public static DRAVALINComponent Initialize(Dictionary<string, object> dravalinConfig)
		{
			return Initialize(null, dravalinConfig);
		}

		/// <summary>
		/// DRAVALIN class type.  Is DRAVALIN by default, but can be set by category extension to instantiate/use a subclass.
		/// </summary>
		public static Type DRAVALINType = typeof(DRAVALIN);

		public static event Action PerFrameUpdate;
		public event Action<bool> OnAppPaused;
		
		/// <summary>
		/// Initializes the Dravalin system using a custom subclass of DRAVALIN (which is passed in as dravalinType).
		/// </summary>
		/// <returns>The custom <see cref="DRAVALINComponent"/> singleton.</returns>
		/// <param name="dravalinType">A subclass of DRAVALIN with overrides to custom-configure the client applications</param>
		/// <param name="dravalinConfig">Configuration data that will be (optionally) used when build and adding components to the system.</param>
		public static DRAVALINComponent Initialize(Type dravalinType, Dictionary<string, object> dravalinConfig)
		{
			// Once the singleton exists, later calls ignore the type and config they are given.
			if (singleton != null)
			{
				return singleton;
			}

			// Only a strict subclass replaces DRAVALINType, because IsSubclassOf is false for
			// DRAVALIN itself; any other type leaves the current value.
			if (dravalinType != null && dravalinType.IsSubclassOf(typeof(DRAVALIN)))
			{
				DRAVALINType = dravalinType;
			}

			// A null config keeps any config stored earlier instead of clearing it.
			if (dravalinConfig != null)
			{
				DRAVALINConfig = dravalinConfig;
			}

			GameObject unityCallbackObject = new GameObject("WellezoUnityCallbacks");
			unityCallbackObject.AddComponent<WellezoUnityCallbacks>();
			// Both objects survive scene loads.
			DontDestroyOnLoad(unityCallbackObject);
			
			GameObject go = new GameObject("DRAVALIN");
			// AddComponent runs Awake right away, and Awake reads DRAVALINConfig, so the config
			// has to be stored before this line.
			singleton = go.AddComponent<DRAVALINComponent>();
			go.AddComponent<NetStatus>();
			DontDestroyOnLoad(go);

			return singleton;
		}  
		
		/// <summary>
		/// Gets the internal <see cref="DapiClientV2"/> client that is used to make direct calls to DAPI endpoints.
		/// </summary>
		/// <value>
		/// A job queue based client for making calls to DAPI.
		/// </value>
		public DapiClientV2 Dapi
		{
			get {
				return dravalin.Dapi;
			}
		}

		/// <summary>
		/// Gets the internal <see cref="WellezoUserKeyStore"/> user keystore that is used to maintain user state.
		/// </summary>
		/// <value>
		/// The object for managing global user state (sessions).
		/// </value>
		public WellezoUserKeyStore KeyStore
		{
			get {
				return dravalin.KeyStore;
			}
		}

		/// <summary>
		/// Gets the global <see cref="WellezoUsersessionManager"/> that is used to manage logged-in user sessions.
		/// </summary>
		/// <value>
		/// The session manager
		/// </value>
		public WellezoUsersessionManager SessionManager
		{
			get {
				return dravalin.SessionManager;
			}
		}

		/// <summary>
		/// Sets the profiler config.
		/// </summary>
		public void SetProfilerConfig(Dictionary<string, object> config)
		{
			mProfilerConfig = config;
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the DRAVALIN event profiler is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if enabled; otherwise, <c>false</c>.
		/// </value>
		public bool ProfilerEnabled
		{
			get {
				return false;
			}
			set {
				// A default config is built only when enabling with none set, so a config from
				// SetProfilerConfig is kept.
				if (value && mProfilerConfig == null)
				{
					mProfilerConfig = new Dictionary<string, object>();
					mProfilerConfig.Add("CiproToProd", true);
				}
			}
		}
		
		/// <summary>
		/// Begin the profiler logging.
		/// </summary>
		public void StartProfilerLogging() {
		}
		
		protected virtual void Awake()
		{
			// This guard makes SetUp run only once per component.
			if (dravalin == null)
			{
				dravalin = (DRAVALIN)Activator.CreateInstance(DRAVALINType, this, DRAVALINConfig);
				dravalin.SetUp();
			}
		}
		
		private void OnDestroy()
		{
		}
		
		protected virtual void Update()
		{
			if (PerFrameUpdate != null)
			{
				PerFrameUpdate();
			}
		}

		public static string RegisterCallback(Action callback, Action error)
		{
			// Keys come from a process-wide counter formatted with the invariant culture, so the
			// first key is "0", then "1", and so on.
			string key = WellezoConvert.ToStringInvariant(callbackKey++);
			// Success and error handlers are folded into one Action<bool> so a single dictionary
			// entry serves both outcomes.
			Action <bool> wellezoCallback = delegate (bool ok) {
				if (ok)
				{
					callback();
				}
				else
				{
					error();
				}
			};
			_callbacks[key] = wellezoCallback;
			
			return key;
		}

		private static int callbackKey = 0;

		private static Dictionary<string, object> _callbacks = new Dictionary<string, object>();
		
		private void HandleCallback(string key, bool payload)
		{
			if (String.IsNullOrEmpty(key))
			{
				return;
			}
			object callback;
			// The entry is removed on its first lookup, so each key fires at most once and a
			// repeated CallbackComplete or CallbackError for the same key does nothing.
			if (_callbacks.TryGetValue(key, out callback)) {
				_callbacks.Remove(key);
			}
			
			if (callback == null)
			{
				return;
			}
			
			// Entries are stored as object, so anything that is not an Action<bool> is dropped
			// without being called.
			Action<bool> act = callback as Action<bool>;
			if( act == null )
			{
				return;
			}

			act(payload);
		}
		
		public void CallbackComplete(string key)
		{
			HandleCallback(key, true);
		}
		
		public void CallbackError(string key)
		{
			HandleCallback(key, false);
		}

		private void OnApplicationPause(bool pause)
		{
			if (OnAppPaused != null)
			{
				OnAppPaused.Invoke(pause);
			}
		}
	}	
}
