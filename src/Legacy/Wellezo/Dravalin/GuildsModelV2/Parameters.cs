/*
 * Parameter objects that turn into DAPI argument dictionaries through ParamsToHash, using the keys
 * shown.
 */
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin.GuildsModelV2
{
	public class GuildCreateParameters
	{
		public string CreatorPlayerId;
		public string Name;

		public Dictionary<string, object> ToJson()
		{
			return DapiClientV2.ParamsToHash("creatorPlayerId", CreatorPlayerId, "name", Name);
		}
	}

	/// <summary>
	/// One currency transaction: the currency, the action on it and the amount.
	/// </summary>
	public class CurrencyActionParameters
	{
		public string Currency;
		public string Action;
		public long Amount;

		public CurrencyActionParameters(string currency, string action, long amount)
		{
			Currency = currency;
			Action = action;
			Amount = amount;
		}

		public Dictionary<string, object> ToJson()
		{
			// Amount stays a long in the dictionary, so it is serialized as a JSON number.
			return DapiClientV2.ParamsToHash("currency", Currency, "action", Action, "amount", Amount);
		}
	}
}
