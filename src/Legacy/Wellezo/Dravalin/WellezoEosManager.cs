using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Wraps up all EOS calls inside handy static functions
	/// </summary>
	public static class WellezoEosManager
	{
		/// <summary>
		/// Error text the backend can return when an experiment name is unknown, so callers can
		/// tell a missing experiment apart from other failures.
		/// </summary>
		public const string ERROR_EXP_NOT_EXIST = "EXPERIMENT_DOES_NOT_EXIST";

		/// <summary>
		/// Get assignments from the EOS server. We will need additional information such as zid, playerId, and dapi session.
		/// </summary>
		/// <returns>Whether or not the user's assignments are valid and not empty</returns>
		/// <param name="experiments">list of experiments, each experiment is a dictionary with expId, treatmentId, weight, clientId</param>
		/// <param name="attributes">attributes dictionary, container application specific information.</param>
		/// <param name="assignmentsReceivedCallback">Assignments received callback handler.</param>
		public static bool GetAssignments(WellezoHttpCall call, List<Dictionary<string, object>> experiments, Dictionary<string, string> attributes = null, WellezoHttpCall.WellezoHttpCallback assignmentsReceivedCallback = null)
		{
			// Returns false without making a request when there is no session or no player id; the
			// callback is then never invoked.
			if (DapiClientV2.Singleton.CurrentSessionObject == null || string.IsNullOrEmpty(DapiClientV2.Singleton.CurrentSessionObject.PlayerId))
			{
				return false;
			}
			
			WellezoUsersession sessionObject = DapiClientV2.Singleton.CurrentSessionObject;

			// The zid is read from the same session, but only PlayerId is checked above, so a
			// missing zid is still sent.
			Dictionary<string, object> payload = new Dictionary<string, object>() {
				{"appId", WellezoConstants.AppId},
				{"clientId", (int) WellezoConstants.ClientId},
				{"playerId", sessionObject.PlayerId},
				{"zid", sessionObject.Zid},
				{"assignments", experiments},
				{"environment", WellezoConstants.EosEnvironment}
			};

			if (attributes != null)
			{
				payload["attributes"] = attributes;
			}

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/json";
			headers["Accept"] = "application/json";
			headers["Authorization"] = "Token " + DapiClientV2.Singleton.CurrentSessionObject.SessionToken;

			// The session token is read again when the headers are built, so the session must not
			// change between the check and the request.
			call.ZGCall("https://api.gameservice.example/optimize/v3/assignments", payload, headers, "POST", assignmentsReceivedCallback);
			// True only means the request was started; the result arrives through
			// assignmentsReceivedCallback.
			return true;
		}
	}
}
