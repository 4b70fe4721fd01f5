/*
 * Wraps a guild web service in static, callback-based calls. Each public method in the nested
 * classes builds a relative path plus an optional query string or JSON body and hands it to
 * ServiceCall. ServiceCall prefixes the base URL and app id, adds authentication headers taken
 * from DapiClientV2's current session, applies the test switches, and sends the request. On
 * completion, CommonCallback turns the response text into a ResponseContainer<T> and wraps it in
 * CallbackArgs<T>, whose Result sorts the outcome into success, method failure or network failure.
 * The public static switches are shared by every call and are read when each request is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Legacy.Wellezo.Dravalin.GuildsModelV2;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

namespace Legacy.Wellezo.Dravalin {
	public static class GuildsV2 {
		
		#region Configuration Data and CallBackArgs

		/// <summary>
		/// Outcome assigned by CallbackArgs&lt;T&gt;. Success needs a server status of "success".
		/// Any other status in a parsed reply gives MethodFail. A missing response, a missing
		/// container or an OFFLINE code gives NetworkFail.
		/// </summary>
		public enum Result {
			Success = 0,
			MethodFail,
			NetworkFail
		}


		// Return status from the entirety of the Response transaction that we need to share with external classes
		public abstract class CallbackArgs {
			/// <summary>
			/// Tolerates a null request or a null response and records HttpStatus as 0 in either
			/// case, so derived classes can read HttpStatus right away.
			/// </summary>
			protected CallbackArgs(HTTP.Request request) {
				HttpRequest = request;
				HttpStatus = ((HttpRequest == null) || (HttpRequest.response == null)) ? 0 : HttpRequest.response.status;
			}

			//final result of the call
			public Result Result { get; protected set; }

			//The HTTP request info
			public HTTP.Request HttpRequest { get; protected set; }

			//the HTTP status for reference - same as request.response.status
			public int HttpStatus { get; protected set; }

			//response FROM THE SERVER - success or failure
			public string ResponseStatus { get;protected set; }

			//response code from the server
			public string ResponseCode { get; protected set; }
			/// <summary>
			/// Parsed form of ResponseCode, set to UNKNOWN by the derived constructor when no
			/// response container exists.
			/// </summary>
			public ResultCode ResponseCodeAsEnum { get; protected set; }

			//any response message from the server
			public string ResponseMessage { get; protected set; }

		}

		/// <summary>
		/// Typed result handed to every Callback&lt;T&gt;. T must implement ILoadJson and have a
		/// parameterless constructor so that ResponseContainer&lt;T&gt; can build its data from
		/// JSON.
		/// </summary>
		public class CallbackArgs<T> : CallbackArgs where T:ILoadJson, new() {
			public readonly ResponseContainer<T> ResponseContainer;

			/// <summary>
			/// Unlike the base constructor, this one reads request.response directly, so the
			/// request passed here must not be null.
			/// </summary>
			public CallbackArgs(HTTP.Request request, ResponseContainer<T> rc) : base(request)
			{
				ResponseContainer = rc;

				// Checks run in order, with network problems first. For example, an HTTP 200 with
				// an empty body reaches here as the OFFLINE container built by
				// ParseResponseContainer, so the result is NetworkFail rather than MethodFail. A
				// body whose status is "fail" gives MethodFail.
				Result = (request.response == null) || (rc == null) || (rc.CodeAsEnum == ResultCode.OFFLINE)
					? Result.NetworkFail
					: rc.Status == "success" ? Result.Success : Result.MethodFail;

				// Recomputes the same value the base constructor already stored, using 0 when
				// there is no response.
				HttpStatus = (HttpRequest.response == null) ? 0 : HttpRequest.response.status;

				// Copies the server fields out of the container. When there is no container they
				// fall back to null, or to UNKNOWN for the enum form.
				ResponseStatus = (ResponseContainer == null) ? null : ResponseContainer.Status;
				ResponseCode = (ResponseContainer == null) ? null : ResponseContainer.Code;
				ResponseCodeAsEnum = (ResponseContainer == null) ? ResultCode.UNKNOWN : ResponseContainer.CodeAsEnum;
				ResponseMessage = (ResponseContainer == null) ? null : ResponseContainer.Message;
			}

			public override string ToString() {
				// Picks one of three descriptions: a fixed marker when there is no response, the
				// HTTP status when nothing was parsed, otherwise the raw response text.
				return (HttpRequest.response == null) ? "(no response)" : (ResponseContainer == null) ? "(no data; HTTP status: " + HttpRequest.response.status + ")" : HttpRequest.response.Text;
			}
		}

		/// <summary>
		/// Signature every public call takes. It is invoked once, with the parsed arguments, from
		/// CommonCallback.
		/// </summary>
		public delegate void Callback<T>(CallbackArgs<T> args) where T : ILoadJson, new();
		#endregion

		private const bool TrackOrigination = false;

		private const bool DiagnoseAllCalls = false;
		private const bool DiagnoseFailedCalls = false;

		private const bool DiagnoseResponseHeaders = false;
		
		//if true, every request fails
		public static bool FailEveryRequest = false;

		//if true, just the next request will fail and then go back to normal
		public static bool FailNextRequest = false;
		
		//artificial latency in milliseconds to simulate slow network connections.
		public static int SimulateLatencyMS = 0;

		// Authenticate as the app instead of as the user.
		public static bool UseAppAuthentication = false;

		static GuildsV2() {
		}

		/// <summary>
		/// Id of the current session's player. Most methods substitute it when the caller passes a
		/// null playerId.
		/// </summary>
		private static string PlayerId {
			get { return DapiClientV2.Singleton.CurrentSessionObject.PlayerId; }
		}

		#region Basic Service Calls

		/// <summary>
		/// Serializes a dictionary body with MiniJSON. A null payload stays null, so ServiceCall
		/// sends no body and no Content-Type header.
		/// </summary>
		private static void ServiceCallJson(string method, string pathAndQuery, IDictionary payload, Action<HTTP.Request> callback) {
			string payloadText = (payload == null) ? null : Json.Serialize(payload);
			ServiceCall(method, pathAndQuery, payloadText, callback);
		}
		/// <summary>
		/// Overload for JSON array bodies, such as the player id list in SearchByPlayerIds and the
		/// currency action lists.
		/// </summary>
		private static void ServiceCallJson(string method, string pathAndQuery, IList payload, Action<HTTP.Request> callback) {
			string payloadText = (payload == null) ? null : Json.Serialize(payload);
			ServiceCall(method, pathAndQuery, payloadText, callback);
		}
		/// <summary>
		/// Every request goes through here. The path is appended after the app id: for example,
		/// "guild/g1/members" becomes GuildsUrlV2 + "/app/" + AppId + "/guild/g1/members". The
		/// method string is passed as given, in lower case.
		/// </summary>
		private static void ServiceCall(string method, string pathAndQuery, string payload, Action<HTTP.Request> callback) {

			string url = WellezoConstants.GuildsUrlV2+"/app/"+WellezoConstants.AppId+"/"+pathAndQuery;

			var request = new HTTP.Request(method, url);
			var session = DapiClientV2.Singleton.CurrentSessionObject;

			// With no session, the callback runs at once with an unsent request. Its response is
			// null, so CommonCallback produces an OFFLINE container and a NetworkFail result.
			// FailNextRequest is not cleared on this path.
			if (session == null) {
				callback(request);
				return;
			}


			// The header set depends on the host. URLs on the host named here get a token
			// Authorization header. All other URLs get either the app headers or the user headers,
			// according to UseAppAuthentication.
			if (url.Contains("api.wellezo.example")) {
				request.headers.Add("Authorization", "Token " + session.SessionToken);
			} else if (UseAppAuthentication) {
				request.headers.Add("auth-type", "app");
				request.headers.Add("app-id", WellezoConstants.AppId);
			} else { // (!UseAppAuthentication)
				// Mandatory headers (when user authentication)
				request.headers.Add("auth-type", "user");
				request.headers.Add("app-id", WellezoConstants.AppId);
				// The network id is sent as a fixed literal.
				request.headers.Add("network-id", "24");
				// Zid is formatted with invariant culture so the digits don't depend on the device
				// locale. The same value is sent under two header names.
				request.headers.Add("network-player-id", WellezoConvert.ToStringInvariant(session.Zid));
				request.headers.Add("zid", WellezoConvert.ToStringInvariant(session.Zid));
				request.headers.Add("player-id", session.PlayerId);
			}
			
			// Set content type and bytes if payload exists
			if (payload != null) {
				request.headers.Add("Content-Type", "application/json");
				request.bytes = Encoding.UTF8.GetBytes(payload);
			}

			if(SimulateLatencyMS > 0) {
				request.artificialLatencyMilliseconds = SimulateLatencyMS;
			}
			// FailNextRequest is cleared as soon as it is used, so it affects exactly one sent
			// request. FailEveryRequest stays set until a caller resets it.
			if (FailEveryRequest || FailNextRequest) {
				request.artificialFailure = true;
				FailNextRequest = false;
			}
			// The request is handed to Send with the caller's continuation, which receives the
			// same request object once it completes.
			request.Send(callback);

		}

		/// <summary>
		/// Joins URL-encoded key=value pairs with '&amp;' in dictionary enumeration order. For
		/// example, offset 10 and limit 5 give "offset=10&amp;limit=5". An empty dictionary gives
		/// "", which leaves callers' paths ending in a bare "?".
		/// </summary>
		private static string EncodeQuery(Dictionary<string, string> query) {
			StringBuilder builder = new StringBuilder();
			foreach (KeyValuePair<string, string> kvp in query) {
				if (builder.Length > 0) {
					builder.Append('&');
				}
				builder.AppendFormat("{0}={1}", HTTP.URL.Encode(kvp.Key), HTTP.URL.Encode(kvp.Value));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Joins the values with commas and then encodes the whole string, commas included, as one
		/// path segment. For example, ["gold","gems"] becomes the encoded form of "gold,gems". A
		/// null array makes string.Join throw.
		/// </summary>
		private static string EncodeCSV(string[] values) {
			return HTTP.URL.Encode(string.Join(",", values));
		}
		#endregion

		#region Helper/Special Methods
		
		/// <summary>
		/// A missing response or empty text becomes a synthetic container with code OFFLINE and
		/// status "fail". Because of this, network trouble never reaches the JSON parser.
		/// </summary>
		private static ResponseContainer<T> ParseResponseContainer<T>(HTTP.Request request) where T: ILoadJson, new() {
			// Treat a missing response as a network failure.
			if (request.response == null || string.IsNullOrEmpty(request.response.Text)) {
				ResponseContainer<T> offlineResponse = new ResponseContainer<T>();
				offlineResponse.Code = "OFFLINE";
				offlineResponse.CodeAsEnum = ResultCode.OFFLINE;
				offlineResponse.Status = "fail";
				
				return offlineResponse;
			}
			return ResponseContainer<T>.FromJson(request.response.Text);
		}

		/// <summary>
		/// In query mode the values pass through raw, so they keep their search syntax. Otherwise
		/// each value is escaped into a new dictionary, leaving the caller's dictionary unchanged.
		/// Keys are never escaped, and the result is a JSON object string.
		/// </summary>
		private static string FormatCustomFields(Dictionary<string, string> customFields, bool queryMode) {
			if (!queryMode) {
				Dictionary<string, string> escapedFields = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> kvp in customFields) {
					escapedFields[kvp.Key] = EscapeStringForElasticSearch(kvp.Value);
				}
				customFields = escapedFields;
			}
			return Json.Serialize(customFields);
		}

		/// <summary>
		/// Puts a backslash before each listed special character and copies everything else as is.
		/// For example, "a-b(c)" becomes "a\-b\(c\)". The buffer starts at twice the input length,
		/// the worst case in which every character is escaped. A null value throws.
		/// </summary>
		private static string EscapeStringForElasticSearch(string value) {
			StringBuilder escaped = new StringBuilder(value.Length * 2);
			foreach (char c in value) {
				switch (c) {
					// Escape these special characters:
					// + - & | ! ( ) { } [ ] ^ " ~ * ? \ /
					case '!':
					case '"':
					case '&':
					case '(':
					case ')':
					case '*':
					case '+':
					case '-':
					case '/':
					case '?':
					case '[':
					case '\\':
					case ']':
					case '^':
					case '{':
					case '|':
					case '}':
					case '~':
						escaped.Append('\\');
						break;
				}
				escaped.Append(c);
			}
			return escaped.ToString();
		}

		/// <summary>
		/// Turns each range into a two-element JSON array with the low value first. For example,
		/// {"level": (5,10)} becomes {"level":[5,10]}. Low is not checked against high.
		/// </summary>
		private static string FormatCustomRanges(Dictionary<string, CustomRange> customRanges) {
			Dictionary<string, List<int>> jsonRanges = new Dictionary<string, List<int>>();
			foreach (KeyValuePair<string, CustomRange> kvp in customRanges) {
				List<int> range = new List<int>(2);
				jsonRanges[kvp.Key] = range;
				range.Add(kvp.Value.LowValue);
				range.Add(kvp.Value.HighValue);
			}
			return Json.Serialize(jsonRanges);
		}

		/// <summary>
		/// Inclusive bounds are not implied or checked here; the two ints are serialized exactly as
		/// given.
		/// </summary>
		public class CustomRange {
			public int LowValue;
			public int HighValue;

			public CustomRange(int lowValue, int highValue) {
				LowValue = lowValue;
				HighValue = highValue;
			}
		}

		/// <summary>
		/// Emits a JSON array of one-key objects rather than one object, so the order of criteria
		/// survives serialization. For example, level descending then name ascending gives
		/// [{"level":"DESC"},{"name":"ASC"}].
		/// </summary>
		private static string FormatSortCriteria(List<SortCriteria> sortCriteria) {
			List<object> jsonCriteria = new List<object>(0);
			foreach (SortCriteria criteria in sortCriteria) {
				Dictionary<string, string> jsonCriteriaField = new Dictionary<string, string>();
				jsonCriteria.Add(jsonCriteriaField);
				jsonCriteriaField.Add(criteria.Key, criteria.Descending ? "DESC" : "ASC");
			}

			return Json.Serialize(jsonCriteria);
		}

		public class SortCriteria {
			public string Key;
			public bool Descending;

			public SortCriteria(string key, bool descending) {
				Key = key;
				Descending = descending;
			}
		}
		#endregion



		#region Response Callback and Error Detection
		/// <summary>
		/// Shared completion step for every call. It parses the response, builds the args and
		/// invokes the callback. A null callback means the result is built and then dropped.
		/// </summary>
		private static void CommonCallback<T>(HTTP.Request request, Callback<T> callback, params ResultCode[] silentFailures) where T: ILoadJson, new() {
			ResponseContainer<T> response = ParseResponseContainer<T>(request);

			// Any method-specific error handling needs to be done in the delegate function.
			CallbackArgs<T> args = new CallbackArgs<T>(request, response);

			if (callback != null) callback(args);
		}
		#endregion


		#region Service Calls

		#region Pending

		/// <summary>
		/// Calls on a guild's pending join requests and invites.
		/// </summary>
		public static class Pending {

			/// <summary>
			/// Null options are left out of the query. Numbers use invariant culture, and the flag
			/// is sent as lowercase "true" or "false". With no options the path ends in "pending?".
			/// </summary>
			public static void Get(string guildId, int? offset, int? limit, bool? excludeOtherGuildMembers, Callback<GuildPendingUsersDataModel> callback) {
				Dictionary<string, string> query = new Dictionary<string, string>();
				if (offset != null) query["offset"] = Convert.ToString(offset, System.Globalization.CultureInfo.InvariantCulture);
				if (limit != null) query["limit"] = Convert.ToString(limit, System.Globalization.CultureInfo.InvariantCulture);
				if (excludeOtherGuildMembers != null) query["excludeOtherGuildMembers"] = (bool)excludeOtherGuildMembers ? "true" : "false";

				ServiceCall("get",
					$"guild/{guildId}/pending?{EncodeQuery(query)}",
					null, request => CommonCallback(request, callback)
				);
			}
			
			/// <summary>
			/// One POST endpoint covers both a request and an invite. A null playerId means the
			/// session player, and the call passes PLAYER_ALREADY_REQUESTED in CommonCallback's
			/// silentFailures list.
			/// </summary>
			public static void PostRequestOrInvite(string guildId, string playerId, Callback<GuildMembersDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("post",
					$"guild/{guildId}/pending/player/{playerId}",
					null, request => CommonCallback(request, callback, ResultCode.PLAYER_ALREADY_REQUESTED)
				);
			}

			/// <summary>
			/// Withdraws or declines the pending entry for the player, defaulting to the session
			/// player.
			/// </summary>
			public static void DeleteRequestOrInvite(string guildId, string playerId, Callback<GenericDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("delete",
					$"guild/{guildId}/pending/player/{playerId}",
					null, request => CommonCallback(request, callback)
				);
			}

			
		}
		#endregion

		/// <summary>
		/// Guild searches, returning result sets in one of two guild shapes.
		/// </summary>
		public static class Search {
			/// <summary>
			/// Empty strings are omitted just like nulls. When queryMode is false, the custom field
			/// values are escaped and escape=true is added to the query. The search text itself is
			/// sent without client-side escaping.
			/// </summary>
			public static void SearchByGuildName(string search, bool queryMode, string resultFormat, int? offset, int? limit, Dictionary<string, string> customFields, Dictionary<string, CustomRange> customRanges, List<SortCriteria> sortCriteria, string flags, Callback<SearchResultSet<GuildDataModel>> callback) {
				Dictionary<string, string> query = new Dictionary<string, string>();
				if (!string.IsNullOrEmpty(search)) query["search"] = search;
				if (!string.IsNullOrEmpty(resultFormat)) query["resultFormat"] = resultFormat;
				if (offset != null) query["offset"] = Convert.ToString(offset, System.Globalization.CultureInfo.InvariantCulture);
				if (limit != null) query["limit"] = Convert.ToString(limit, System.Globalization.CultureInfo.InvariantCulture);
				if (customFields != null) query["customFields"] = FormatCustomFields(customFields, queryMode);
				if (customRanges != null) query["customRanges"] = FormatCustomRanges(customRanges);
				if (sortCriteria != null) query["sortFields"] = FormatSortCriteria(sortCriteria);
				if (!string.IsNullOrEmpty(flags)) query["flags"] = flags;

				if (!queryMode) {
					query["escape"] = "true";
				}

				ServiceCall("get",
					$"guild/search?{EncodeQuery(query)}",
					null, request => CommonCallback(request, callback)
				);
			}
			/// <summary>
			/// Sends the player ids as a JSON array body of a POST, with the other options in the
			/// query string. Custom field values are escaped when queryMode is false, but this call
			/// adds no escape=true parameter.
			/// </summary>
			public static void SearchByPlayerIds(List<string> playerIds, bool queryMode, string resultFormat, int? offset, int? limit, Dictionary<string, string> customFields, Dictionary<string, CustomRange> customRanges, List<SortCriteria> sortCriteria, string flags, Callback<SearchResultSet<FullGuildDataModel>> callback) {
				Dictionary<string, string> query = new Dictionary<string, string>();
				if (!string.IsNullOrEmpty(resultFormat)) query["resultFormat"] = resultFormat;
				if (offset != null) query["offset"] = Convert.ToString(offset, System.Globalization.CultureInfo.InvariantCulture);
				if (limit != null) query["limit"] = Convert.ToString(limit, System.Globalization.CultureInfo.InvariantCulture);
				if (customFields != null) query["customFields"] = FormatCustomFields(customFields, queryMode);
				if (customRanges != null) query["customRanges"] = FormatCustomRanges(customRanges);
				if (sortCriteria != null) query["sortFields"] = FormatSortCriteria(sortCriteria);
				if (!string.IsNullOrEmpty(flags)) query["flags"] = flags;

				ServiceCallJson("post",
					$"guild/search/byplayerid?{EncodeQuery(query)}",
					playerIds, request => CommonCallback(request, callback)
				);
			}
		}

	
		/// <summary>
		/// Calls on a single guild and its attributes, currencies and meta.
		/// </summary>
		public static class Guild{

			public static void Get(string guildId, Callback<GuildDataModel> callback) {
				ServiceCall("get",
					$"guild/{guildId}",
					null, request => CommonCallback(request, callback)
				);
			}

			public static void Delete(string guildId, Callback<GenericDataModel> callback) {
				ServiceCall("delete",
					$"guild/{guildId}",
					null, request => CommonCallback(request, callback)
				);
			}

			/// <summary>
			/// Fills in CreatorPlayerId on the caller's own parameters object when it is null, so
			/// the caller sees the session player id afterward.
			/// </summary>
			public static void Create(GuildCreateParameters createParameters, Callback<CreatedObject<FullGuildDataModel>> callback) {
				if (createParameters.CreatorPlayerId == null) createParameters.CreatorPlayerId = PlayerId;
				ServiceCallJson("post",
					"guild",
					createParameters.ToJson(), request => CommonCallback(request, callback)
				);
			}

			public static void GetWithFullInformation(string guildId, Callback<FullGuildDataModel> callback) {
				ServiceCall("get",
					$"guild/{guildId}/full",
					null,request => CommonCallback(request, callback)
				);
			}

			#region Attributes
			/// <summary>
			/// Guild attributes: Put sends a JSON object, and GetSubset names the keys as one CSV
			/// path segment.
			/// </summary>
			public static class Attributes {
				public static void Get(string guildId, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/attributes",
						null, request => CommonCallback(request, callback)
					);
				}
				public static void Put(string guildId, Dictionary<string, object> attributes, Callback<GuildDataModel> callback) {
					ServiceCallJson("put",
						$"guild/{guildId}/attributes",
						attributes, request => CommonCallback(request, callback)
					);
				}
				public static void GetSubset(string guildId, string[] attributeKeysToGet, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/attributes/{EncodeCSV(attributeKeysToGet)}",
						null, request => CommonCallback(request, callback)
					);
				}
			}
			#endregion

			#region Guild Currency By Name (

			/// <summary>
			/// Guild currencies. The single-name lookup puts the name into the path unencoded,
			/// while the multi-name lookup goes through EncodeCSV.
			/// </summary>
			public static class Currencies {

				public static void GetAmount(string guildId, string currencyName, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/currencies/{currencyName}",
						null, request => CommonCallback(request, callback)
					);
				}
				public static void GetAmounts(string guildId, string[] currencyNames, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/currencies/{EncodeCSV(currencyNames)}",
						null, request => CommonCallback(request, callback)
					);
				}

				/// <summary>
				/// Sends a JSON object mapping currency names to long values.
				/// </summary>
				public static void PutValues(string guildId, Dictionary<string, long> currencyValues, Callback<GenericDataModel> callback) {
					ServiceCallJson("put",
						$"guild/{guildId}/currencies",
						currencyValues, request => CommonCallback(request, callback)
					);
				}
				/// <summary>
				/// Wraps the single action in a one-element list, so the body is a JSON array like
				/// the one PostTransactions sends to the same endpoint.
				/// </summary>
				public static void PostTransaction(string guildId, CurrencyActionParameters action, Callback<MultipleGuildCurrencyTransactionDataModel> callback) {
					List<Object> theActionObject = new List<Object>(0);
					theActionObject.Add(action.ToJson());
					ServiceCallJson("post",
						$"guild/{guildId}/currencies/transaction",
						theActionObject, request => CommonCallback(request, callback)
					);
				}

				/// <summary>
				/// Enumerates the actions once, before sending. An empty sequence posts "[]".
				/// </summary>
				public static void PostTransactions(string guildId, IEnumerable<CurrencyActionParameters> actions, Callback<MultipleGuildCurrencyTransactionDataModel> callback) {
					List<Object> actionObjects = new List<Object>(0);

					foreach (CurrencyActionParameters action in actions) {
						actionObjects.Add(action.ToJson());
					}
					ServiceCallJson("post",
						$"guild/{guildId}/currencies/transaction",
						actionObjects, request => CommonCallback(request, callback)
					);
				}

			}
			#endregion

			#region Guild Meta (miscellaneous meta info that isn't formally part of Attributes or Currencies)
			/// <summary>
			/// Guild meta: the single-key and multi-key overloads of GetSubset and Delete differ
			/// only in how the key segment is built.
			/// </summary>
			public static class Meta {
				public static void Get(string guildId, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/meta",
						null, request => CommonCallback(request, callback)
					);
				}


				public static void Put(string guildId, Dictionary<string, object> meta, Callback<GuildDataModel> callback) {
					ServiceCallJson("put",
						$"guild/{guildId}/meta",
						meta, request => CommonCallback(request, callback)
					);
				}


				/// <summary>
				/// The key goes into the path unencoded, unlike the array overload, which uses
				/// EncodeCSV.
				/// </summary>
				public static void GetSubset(string guildId, string metaKey, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/meta/{metaKey}",
						null, request => CommonCallback(request, callback)
					);
				}

				public static void GetSubset(string guildId, string[] metaKeys, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/meta/{EncodeCSV(metaKeys)}",
						null, request => CommonCallback(request, callback)
					);
				}

				public static void Delete(string guildId, string metaKey, Callback<GuildDataModel> callback) {
					ServiceCall("delete",
						$"guild/{guildId}/meta/{metaKey}",
						null, request => CommonCallback(request, callback)
					);
				}

				/// <summary>
				/// Removes several meta keys at once. They are named by a single encoded CSV path
				/// segment.
				/// </summary>
				public static void Delete(string guildId, string[] metaKeys, Callback<GuildDataModel> callback) {
					ServiceCall("delete",
						$"guild/{guildId}/meta/{EncodeCSV(metaKeys)}",
						null, request => CommonCallback(request, callback)
					);
				}

			}
			#endregion
			#region Guild MetaGroup (subdivision of meta)
			/// <summary>
			/// Meta grouped under a named segment: the group goes between "meta" and the keys in
			/// every path here.
			/// </summary>
			public static class MetaGroup {
				public static void Get(string guildId, string metaGroup, string[] metaKeys, Callback<GenericDataModel> callback) {
					ServiceCall("get",
						$"guild/{guildId}/meta/{metaGroup}/{EncodeCSV(metaKeys)}",
						null, request => CommonCallback(request, callback)
					);
				}


				/// <summary>
				/// Writes a JSON object of meta values into the named group.
				/// </summary>
				public static void Put(string guildId, string metaGroup, Dictionary<string, object> meta, Callback<GuildDataModel> callback) {
					ServiceCallJson("put",
						$"guild/{guildId}/meta/{metaGroup}",
						meta, request => CommonCallback(request, callback)
					);
				}






				/// <summary>
				/// The group and key are both inserted into the path unencoded.
				/// </summary>
				public static void Delete(string guildId, string metaGroup, string metaKey, Callback<GuildDataModel> callback) {
					ServiceCall("delete",
						$"guild/{guildId}/meta/{metaGroup}/{metaKey}",
						null, request => CommonCallback(request, callback)
					);
				}

				public static void Delete(string guildId, string metaGroup, string[] metaKeys, Callback<GuildDataModel> callback) {
					ServiceCall("delete",
						$"guild/{guildId}/meta/{metaGroup}/{EncodeCSV(metaKeys)}",
						null, request => CommonCallback(request, callback)
					);
				}

			}

			#endregion
		}




		#region Guild Members

		/// <summary>
		/// Guild membership, roles and bans.
		/// </summary>
		public static class Members {
			public static void Get(string guildId, Callback<GuildMembersDataModel> callback) {
				ServiceCall("get",
					$"guild/{guildId}/members",
					null, request => CommonCallback(request, callback)
				);
			}

			/// <summary>
			/// RemoveRole and AddRole use the same path, with DELETE and PUT respectively. Both
			/// default a null playerId to the session player.
			/// </summary>
			public static void RemoveRole(string guildId, string playerId, string role, Callback<GuildMembersDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("delete",
					$"guild/{guildId}/members/player/{playerId}/role/{role}",
					null, request => CommonCallback(request, callback)
				);
			}

			public static void AddRole(string guildId, string playerId, string role, Callback<GuildMembersDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("put",
					$"guild/{guildId}/members/player/{playerId}/role/{role}",
					null, request => CommonCallback(request, callback)
				);
			}

			public static void GetPlayersWithRole(string guildId, string role, Callback<GuildMembersDataModel> callback) {
				ServiceCall("get",
					$"guild/{guildId}/members/roles/{role}",
					null, request => CommonCallback(request, callback)
				);

			}

			/// <summary>
			/// Role names are joined into one encoded CSV segment.
			/// </summary>
			public static void GetPlayersWithRoles(string guildId, string[] roles, Callback<GuildMembersDataModel> callback) {
				ServiceCall("get",
					$"guild/{guildId}/members/roles/{EncodeCSV(roles)}",
					null, request => CommonCallback(request, callback)
				);

			}

			public static void GetPlayerData(string guildId, string playerId, Callback<GuildMembershipDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("get",
					$"guild/{guildId}/members/player/{playerId}",
					null, request => CommonCallback(request, callback)
				);
			}

			/// <summary>
			/// Membership is set with PUT and removed with DELETE on the same player path.
			/// </summary>
			public static void AddPlayerToGuild(string guildId, string playerId, Callback<GuildMembershipDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("put",
					$"guild/{guildId}/members/player/{playerId}",
					null, request => CommonCallback(request, callback)
				);
			}

			public static void RemovePlayerFromGuild(string guildId, string playerId, Callback<GuildMembersDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("delete",
					$"guild/{guildId}/members/player/{playerId}",
					null, request => CommonCallback(request, callback)
				);
			}

			#region banning-related calls
			public static void GetBannedPlayers(string guildId, Callback<GuildBannedUsersDataModel> callback) {
				ServiceCall("get",
					$"guild/{guildId}/members/banned",
					null, request => CommonCallback(request, callback)
				);
			}

			/// <summary>
			/// Unlike most member calls, Ban and Unban don't default playerId, so the caller must
			/// supply it.
			/// </summary>
			public static void Ban(string guildId, string playerId, Callback<GuildBannedUsersDataModel> callback) {
				ServiceCall("put",
					$"guild/{guildId}/members/player/{playerId}/banned",
					null, request => CommonCallback(request, callback)
				);
			}

			public static void Unban(string guildId, string playerId, Callback<GuildBannedUsersDataModel> callback) {
				ServiceCall("delete",
					$"guild/{guildId}/members/player/{playerId}/banned",
					null, request => CommonCallback(request, callback)
				);
			}
			#endregion
		}
		#endregion

		#region Player playerId

		/// <summary>
		/// Player-level calls. Most default a null playerId to the session player.
		/// </summary>
		public static class Player {
			public static void Get(string playerId, Callback<PlayerDataModel> callback) {
                if (playerId == null) playerId = PlayerId;
				ServiceCall("get",
					$"player/{playerId}",
					null, request => CommonCallback(request, callback, ResultCode.PLAYER_NOT_FOUND)
				);
			}

			/// <summary>
			/// Issues a GET to the player's start endpoint and returns a session start model. It
			/// passes both PLAYER_NOT_FOUND and PLAYER_NOT_IN_GUILD in the silentFailures list.
			/// </summary>
			public static void Start(string playerId, Callback<SessionStartDataModel> callback) {
                if (playerId == null) playerId = PlayerId;
				ServiceCall("get",
					$"player/{playerId}/start",
					null, request => CommonCallback(request, callback, ResultCode.PLAYER_NOT_FOUND, ResultCode.PLAYER_NOT_IN_GUILD)
				);
			}

			public static void GetGuildId(string playerId, Callback<GuildIdDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("get",
					$"player/{playerId}/guildid",
					null, request => CommonCallback(request, callback, ResultCode.PLAYER_NOT_FOUND, ResultCode.GUILD_NOT_FOUND)
				);
			}

			public static void GetInvites(string playerId, Callback<GenericDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
				ServiceCall("get", $"player/{playerId}/invites", null, request => CommonCallback(request, callback));
			}

			public static void GetRequests(string playerId, Callback<StringDataModel> callback) {
				if (playerId == null) playerId = PlayerId;
                ServiceCall("get", $"player/{playerId}/requests", null, request => CommonCallback(request, callback));
			}

			/// <summary>
			/// SystemBan and SystemUnban share one path, using PUT and DELETE. Neither defaults
			/// playerId.
			/// </summary>
			public static void SystemBan(string playerId, Callback<GenericDataModel> callback) {
				ServiceCall("put", $"player/{playerId}/systemban", null, request => CommonCallback(request, callback));
			}

			public static void SystemUnban(string playerId, Callback<GenericDataModel> callback) {
				ServiceCall("delete", $"player/{playerId}/systemban", null, request => CommonCallback(request, callback));
			}

			#region Player Attributes
			/// <summary>
			/// Player attributes. A null guildId targets player/{id}/attributes, while a non-null
			/// one targets player/{id}/guild/{guildId}/attributes.
			/// </summary>
			public static class Attributes {
				public static void Put(string playerId, string guildId,  Dictionary<string, object> attributes, Callback<PlayerDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/attributes" : $"player/{playerId}/guild/{guildId}/attributes";

					ServiceCallJson("put",
						fullQuery,
						attributes, request => CommonCallback(request, callback)
					);
				}
				public static void Get(string playerId, string guildId, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/attributes" : $"player/{playerId}/guild/{guildId}/attributes";
					ServiceCall("get",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}
				/// <summary>
				/// The keys to remove are passed as one encoded CSV segment after either path form.
				/// </summary>
				public static void Delete(string playerId, string guildId, string[] attributes, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/attributes/{EncodeCSV(attributes)}" : $"player/{playerId}/guild/{guildId}/attributes/{EncodeCSV(attributes)}";
					ServiceCall("delete",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}

				public static void GetSubset(string playerId, string guildId, string[] attributes, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/attributes/{EncodeCSV(attributes)}" : $"player/{playerId}/guild/{guildId}/attributes/{EncodeCSV(attributes)}";
					ServiceCall("get",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}
			}
			#endregion



			/// <summary>
			/// Player currencies, using the same null-or-guild path choice as attributes.
			/// </summary>
			public static class Currencies {

				public static void Get(string playerId,  string guildId, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/currencies" : $"player/{playerId}/guild/{guildId}/currencies";
					ServiceCall("get",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}


				public static void Put(string playerId, string guildId, Dictionary<string, object> currencies, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/currencies" : $"player/{playerId}/guild/{guildId}/currencies";
					ServiceCallJson("put",
						fullQuery,
						currencies, request => CommonCallback(request, callback)
					);
				}

				public static void GetSubset(string playerId, string guildId, string[] currencies, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/currencies/{EncodeCSV(currencies)}" : $"player/{playerId}/guild/{guildId}/currencies/{EncodeCSV(currencies)}";
					ServiceCall("get",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}

				public static void Delete(string playerId, string guildId, string[] currencies, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/currencies/{EncodeCSV(currencies)}" : $"player/{playerId}/guild/{guildId}/currencies/{EncodeCSV(currencies)}";
					ServiceCall("delete",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}

				/// <summary>
				/// Turns each action into JSON before choosing the path, then posts the list as a
				/// JSON array to the player-level or guild-scoped transaction endpoint.
				/// </summary>
				public static void PostTransaction(string playerId, string guildId, IEnumerable<CurrencyActionParameters> actions, Callback<PlayerDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					List<Object> actionObjects = new List<Object>(0);

					foreach (CurrencyActionParameters action in actions) {
						actionObjects.Add(action.ToJson());
					}
					string fullQuery = (guildId == null) ? $"player/{playerId}/currencies/transaction" : $"player/{playerId}/guild/{guildId}/currencies/transaction";
					ServiceCallJson("post",
						fullQuery,
						actionObjects, request => CommonCallback(request, callback)
					);
				}


			}
			#region Player Meta (miscellaneous meta info that isn't formally part of Attributes or Currencies)
			/// <summary>
			/// Player meta, again scoped to a guild only when guildId is non-null.
			/// </summary>
			public static class Meta {
				public static void Get(string playerId,  string guildId, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/meta" : $"player/{playerId}/guild/{guildId}/meta";
					ServiceCall("get",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}


				public static void Put(string playerId, string guildId, Dictionary<string, object> meta, Callback<PlayerDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/meta" : $"player/{playerId}/guild/{guildId}/meta";
					ServiceCallJson("put",
						fullQuery,
						meta, request => CommonCallback(request, callback)
					);
				}


				public static void GetSubset(string playerId, string guildId, string[] meta, Callback<GenericDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/meta/{EncodeCSV(meta)}" : $"player/{playerId}/guild/{guildId}/meta/{EncodeCSV(meta)}";
					ServiceCall("get",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}


				/// <summary>
				/// Deletes the named meta keys, passed as one encoded CSV segment. The callback is
				/// typed to a player model.
				/// </summary>
				public static void Delete(string playerId, string guildId, string[] meta, Callback<PlayerDataModel> callback) {
					if (playerId == null) playerId = PlayerId;
					string fullQuery = (guildId == null) ? $"player/{playerId}/meta/{EncodeCSV(meta)}" : $"player/{playerId}/guild/{guildId}/meta/{EncodeCSV(meta)}";
					ServiceCall("delete",
						fullQuery,
						null, request => CommonCallback(request, callback)
					);
				}


			}
			#endregion


		}





		#endregion

		#region Config

		/// <summary>
		/// App-wide guild configuration, read with GET and written with POST on the "config" path
		/// under the app.
		/// </summary>
		public static class Config {
			public static void Post(GuildApplicationConfigDataModel config, Callback<GuildApplicationConfigDataModel> callback) {
				ServiceCallJson("post",
					"config",
					config.ToJson(), request => CommonCallback(request, callback)
				);
			}

			public static void Get(Callback<GuildApplicationConfigDataModel> callback) {
				ServiceCall("get",
					"config",
					null, request => CommonCallback(request, callback)
				);
			}

		}
		#endregion
		#endregion
	}
}
