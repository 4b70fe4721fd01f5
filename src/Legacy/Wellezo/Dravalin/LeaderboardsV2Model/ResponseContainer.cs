using System.Collections.Generic;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

namespace Legacy.Wellezo.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// The messaging service's answer: a status code ("0" is success) and its data.
	/// </summary>
	public class ResponseContainer<T> where T : ILoadJson, new()
	{
		public string StatusCode;
		public T Data;

		public static ResponseContainer<T> FromJson(string json)
		{
			Dictionary<string, object> answer = Json.Deserialize(json) as Dictionary<string, object>;
			if (answer == null)
			{
				return null;
			}
			ResponseContainer<T> container = new ResponseContainer<T>();
			container.StatusCode = WellezoConvert.ToStringInvariant(answer.GetOrDefault("status", (object)null));
			object data;
			answer.TryGetValue("data", out data);
			DataModelHelpers.LoadJsonOrDefault(data, out container.Data);
			return container;
		}
	}

	/// <summary>
	/// Data kept as the service sent it.
	/// </summary>
	public class GenericDataModel : GuildsModelV2.GenericDataModel
	{
	}
}
