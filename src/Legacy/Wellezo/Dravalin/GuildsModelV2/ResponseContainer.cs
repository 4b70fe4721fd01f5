/*
 * Parses the guild service's answer into its status, code, message and data. The code may be any
 * JSON value; it is turned into an invariant string and matched to ResultCode by name, and
 * anything else gives UNKNOWN. Data is loaded only when the answer has a non-null "data" value.
 */
using System;
using System.Collections.Generic;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

namespace Legacy.Wellezo.Dravalin.GuildsModelV2
{
	/// <summary>
	/// The codes the guild service answers with.
	/// </summary>
	public enum ResultCode
	{
		/// <summary>
		/// UNKNOWN is the first member, so it is also the default value of any ResultCode.
		/// </summary>
		UNKNOWN,
		OFFLINE,
		PLAYER_ALREADY_REQUESTED,
		PLAYER_NOT_FOUND,
		PLAYER_NOT_IN_GUILD,
		GUILD_NOT_FOUND,
	}

	/// <summary>
	/// The guild service's answer: {"status": ..., "code": ..., "message": ..., "data": ...}.
	/// </summary>
	public class ResponseContainer<T> where T : ILoadJson, new()
	{
		public string Status { get; set; }
		public string Code { get; set; }
		public ResultCode CodeAsEnum { get; set; }
		public string Message { get; set; }
		public T Data { get; set; }

		/// <summary>
		/// Null when the text is not a JSON object.
		/// </summary>
		public static ResponseContainer<T> FromJson(string json)
		{
			Dictionary<string, object> answer = Json.Deserialize(json) as Dictionary<string, object>;
			if (answer == null)
			{
				return null;
			}
			ResponseContainer<T> container = new ResponseContainer<T>();
			container.Status = answer.GetOrDefault("status", (string)null);
			object code = answer.GetOrDefault("code", (object)null);
			container.Code = code == null ? null : WellezoConvert.ToStringInvariant(code);
			// Enum.IsDefined checks names only, and case-sensitively. A numeric code 404 becomes
			// "404", which Enum.Parse alone would have accepted as a number; here it maps to
			// UNKNOWN. "offline" also gives UNKNOWN.
			container.CodeAsEnum = container.Code != null && Enum.IsDefined(typeof(ResultCode), container.Code) ? (ResultCode)Enum.Parse(typeof(ResultCode), container.Code) : ResultCode.UNKNOWN;
			container.Message = answer.GetOrDefault("message", (string)null);
			object data;
			if (answer.TryGetValue("data", out data) && data != null)
			{
				T loaded;
				// The success flag is ignored, so Data holds whatever LoadJsonOrDefault puts out.
				DataModelHelpers.LoadJsonOrDefault(data, out loaded);
				container.Data = loaded;
			}
			return container;
		}
	}
}
