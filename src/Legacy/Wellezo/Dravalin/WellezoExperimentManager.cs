using UnityEngine;
using System;
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	public class WellezoExperimentManager
	{
		private DapiClientV2 dapi;
		/// <summary>
		/// The constructor is private, so an instance can only be obtained through Initialize.
		/// </summary>
		private WellezoExperimentManager (DapiClientV2 dapi) {
			this.dapi = dapi;
		}
		
		private static WellezoExperimentManager instance;
		
		/// <summary>
		/// Only the first call creates the instance; later calls return it and ignore their dapi
		/// argument.
		/// </summary>
		public static WellezoExperimentManager Initialize(DapiClientV2 dapi) {
			if (instance == null) {
				instance = new WellezoExperimentManager(dapi);
			}
			
			return instance;
		}
		
		public static WellezoExperimentManager Singleton {
			get {
				if (instance == null) {
					// Throws instead of creating an instance lazily, because there is no
					// DapiClientV2 to build one with.
					throw new Exception("You must call WellezoExperimentManager.Initialize() beforeinvoking WellezoExperimentManager.Singleton");
				}
				
				return instance;
			}
		}

		/// <summary>
		/// Callbacks the for get DAPI command.
		/// </summary>
		public delegate void WellezoExperimentManagerCallback(string data, string errorMessage);

		/// <summary>
		/// Returns the experiment status. Tells if its enabled/disabled/error
		/// </summary>
		/// <param name="experimentName">Experiment name.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="zid">Zid.</param>
		/// <param name="sendImmediately">If set to <c>true</c> send immediately.</param>
		/// <param name="experimentVersion">Experiment version.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		/// <param name="overrideLookupAppId">Override lookup app identifier.</param>
		/// <param name="partitionId">Partition identifier.</param>
		public void GetExperimentStatus(string experimentName, int clientId = 0, string zid = "", bool sendImmediately = false, string experimentVersion = "", string overrideAppId = "", string overrideSnid = "", string overrideLookupAppId = "", int partitionId = 0, WellezoExperimentManagerCallback callback = null)
		{
			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();

			dapiPayload.Add("experimentName", experimentName);
			// Zero and the empty string serve as "not given", so a clientId of 0 or a partitionId
			// of 0 can never be sent.
			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			// The comparison is with string.Empty only, so a null argument passes this check and
			// is sent as a null value.
			if (zid != string.Empty) {
				dapiPayload.Add("zid", zid);
			}
			if (experimentVersion != string.Empty) {
				dapiPayload.Add("experimentVer", experimentVersion);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}
			if (overrideLookupAppId != string.Empty) {
				dapiPayload.Add("overrideLookupAppId", overrideLookupAppId);
			}
			if (partitionId != 0) {
				dapiPayload.Add("partitionId", partitionId);
			}

			// When sendImmediately is false, the call may be held and sent later instead of right
			// away.
			dapi.Call("experiment.get", string.Empty, dapiPayload, sendImmediately, (response) => {

				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);
					}

					return;
				} else {
					// Whatever shape Data has, it is flattened into a string before it reaches the
					// callback.
					string experimentResult = WellezoConvert.ToStringInvariant(response.Data);
					if(callback != null) {
						callback(experimentResult, null);
					}
				}
			});

		}

		/// <summary>
		/// Returns the experiment status. Tells if its enabled/disabled/error along with logging the user
		/// </summary>
		/// <param name="experimentName">Experiment name.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="zid">Zid.</param>
		/// <param name="sendImmediately">If set to <c>true</c> send immediately.</param>
		/// <param name="experimentVersion">Experiment version.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		/// <param name="overrideLookupAppId">Override lookup app identifier.</param>
		/// <param name="partitionId">Partition identifier.</param>
		public void LogAndGet(string experimentName, int clientId = 0, string zid = "", bool sendImmediately = false, string experimentVersion = "", string overrideAppId = "", string overrideSnid = "", string overrideLookupAppId = "", int partitionId = 0, WellezoExperimentManagerCallback callback = null)
		{
			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();			
			
			dapiPayload.Add("experimentName", experimentName);
			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			if (zid != string.Empty) {
				dapiPayload.Add("zid", zid);
			}
			if (experimentVersion != string.Empty) {
				dapiPayload.Add("experimentVer", experimentVersion);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}
			if (overrideLookupAppId != string.Empty) {
				dapiPayload.Add("overrideLookupAppId", overrideLookupAppId);
			}
			if (partitionId != 0) {
				dapiPayload.Add("partitionId", partitionId);
			}	

			dapi.Call("experiment.logAndGet", string.Empty, dapiPayload, sendImmediately, (response) => {

				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);

					}
					return;
				} else {
					string experimentResult = WellezoConvert.ToStringInvariant(response.Data);
					
					if(callback != null) {
						callback(experimentResult, null);
					}
				}
			});

		}

		/// <summary>
		/// Log and get the multiple experiment results .
		/// </summary>
		/// <param name="experiments">Experiment names.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="zid">Zid.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		/// <param name="overrideLookupAppId">Override lookup app identifier.</param>
		/// <param name="partitionId">Partition identifier.</param>
		/// <param name="sendImmediately">If set to <c>true</c> send immediately.</param>
		public void LogAndGetMultiWithVariantName(string[] experiments, int clientId = 0, string zid = "", string overrideAppId = "", string overrideSnid = "", string overrideLookupAppId = "", int partitionId = 0, bool sendImmediately = false, Action<Dictionary<string,object>, string> callback = null) {

			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();
			
			// The name array is sent as the value; unlike the single-experiment calls, there is no
			// experimentVersion option.
			dapiPayload.Add("experiments", experiments);

			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			if (zid != string.Empty) {
				dapiPayload.Add("zid", zid);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}
			if (overrideLookupAppId != string.Empty) {
				dapiPayload.Add("overrideLookupAppId", overrideLookupAppId);
			}
			if (partitionId != 0) {
				dapiPayload.Add("partitionId", partitionId);
			}
			
			dapi.Call("experiment.logAndGetMultiWithVariantName", string.Empty, dapiPayload, sendImmediately, (response) => {
				
				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);
						
					}
					return;
				}
				else if(callback != null) {
					// A soft cast is used, so a non-dictionary response reaches the callback as
					// null data with a null error.
					Dictionary<string,object> result = response.Data as Dictionary<string,object>;
					callback(result, null);
				}
			});
			
		}
		
		/// <summary>
		/// Finds out is the experiment exists or not.
		/// </summary>
		/// <param name="experimentName">Experiment name.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		/// <param name="overrideLookupAppId">Override lookup app identifier.</param>
		public void ExperimentExists(string experimentName, int clientId = 0, string overrideAppId = "", string overrideSnid = "", string overrideLookupAppId = "", WellezoExperimentManagerCallback callback = null)
		{
			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();

			dapiPayload.Add("experimentName", experimentName);
			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}
			if (overrideLookupAppId != string.Empty) {
				dapiPayload.Add("overrideLookupAppId", overrideLookupAppId);
			}

			// The existence check is always sent immediately; the reply is handed to the callback
			// as a string, not parsed into a bool.
			dapi.CallImmediate("experiment.exists", dapiPayload, (response) => {

				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);
					}
					return;
				} else {
					string experimentExists = WellezoConvert.ToStringInvariant(response.Data);
										
					if(callback != null) {
						callback(experimentExists, null);
					}
				}
			});

		}

		/// <summary>
		/// Enables to log for a specified experimentName - goal and a zid
		/// </summary>
		/// <param name="experimentName">Experiment name.</param>
		/// <param name="goal">Goal.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="zid">Zid.</param>
		/// <param name="valueOfTheGoal">Value of the goal.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		public void LogGoal(string experimentName, string goal, int clientId = 0, string zid = "", string valueOfTheGoal = "", string overrideAppId = "", string overrideSnid = "", WellezoExperimentManagerCallback callback = null)
		{
			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();

			dapiPayload.Add("experimentName", experimentName);
			dapiPayload.Add("goal", goal);
			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			if (zid != string.Empty) {
				dapiPayload.Add("zid", zid);
			}
			if (valueOfTheGoal != string.Empty) {
				dapiPayload.Add("value", valueOfTheGoal);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}

			dapi.CallImmediate("experiment.logGoal", dapiPayload, (response) => {

				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);
					}
					return;
				} else {
					string experimentLogGoalResult = WellezoConvert.ToStringInvariant(response.Data);
										
					if(callback != null) {
						callback(experimentLogGoalResult, null);
					}
				}
			});

		}

		/// <summary>
		/// Experiment get meta data
		/// </summary>
		/// <param name="experimentName">Experiment name.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		/// <param name="overrideLookupAppId">Override lookup app identifier.</param>
		public void ExperimentGetMetaData(string experimentName, int clientId = 0, string overrideAppId = "", string overrideSnid = "", string overrideLookupAppId = "", WellezoExperimentManagerCallback callback = null)
		{
			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();

			dapiPayload.Add("experimentName", experimentName);
			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}
			if (overrideLookupAppId != string.Empty) {
				dapiPayload.Add("overrideLookupAppId", overrideLookupAppId);
			}

			dapi.CallImmediate("experiment.getMetaData", dapiPayload, (response) => {

				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);
					}
					return;
				} else {
					// Dictionary responses are serialized to JSON so the callback always receives
					// a string; any other shape is converted through ToStringInvariant.
					string experimentMetaData = response.Data as Dictionary<string, System.Object> != null ? 
                        ZMiniJSON.Json.Serialize ((Dictionary<string, System.Object>)response.Data) : 
                        WellezoConvert.ToStringInvariant(response.Data);

					if(callback != null) {
						callback(experimentMetaData, null);
					}
				}
			});

		}

		/// <summary>
		/// Gets the experiment date.
		/// </summary>
		/// <param name="experimentName">Experiment name.</param>
		/// <param name="type">Type.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="overrideAppId">Override app identifier.</param>
		/// <param name="overrideSnid">Override snid.</param>
		/// <param name="overrideLookupAppId">Override lookup app identifier.</param>
		public void ExperimentGetDate(string experimentName, string type,int clientId = 0, string overrideAppId = "", string overrideSnid = "", string overrideLookupAppId = "", WellezoExperimentManagerCallback callback = null)
		{
			Dictionary<string, System.Object> dapiPayload = new Dictionary<string, System.Object> ();

			dapiPayload.Add("experimentName", experimentName);
			// type is required and is sent even when empty or null.
			dapiPayload.Add("type", type);

			if (clientId != 0) {
				dapiPayload.Add("clientId", clientId);
			}
			if (overrideAppId != string.Empty) {
				dapiPayload.Add("overrideAppId", overrideAppId);
			}
			if (overrideSnid != string.Empty) {
				dapiPayload.Add("overrideSnid", overrideSnid);
			}
			if (overrideLookupAppId != string.Empty) {
				dapiPayload.Add("overrideLookupAppId", overrideLookupAppId);
			}

			dapi.CallImmediate("experiment.getDate", dapiPayload, (response) => {

				if(response.Error) {
					if(callback != null) {
						callback(null, response.ErrorMessage);
					}
					return;
				} else {
					string experimentGetDate = WellezoConvert.ToStringInvariant(response.Data);

					if(callback != null) {
						callback(experimentGetDate, null);
					}
				}
			});
		}	

	}
}
