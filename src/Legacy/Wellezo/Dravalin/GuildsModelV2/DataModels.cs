/*
 * These models are filled from the parsed JSON of the guild service through LoadJson, which
 * returns false when the value has the wrong shape. Nested models and lists are built through
 * DataModelHelpers. Derived models call base.LoadJson first, and only then cast json to a
 * dictionary; the cast cannot fail there, because the base returns true only for a dictionary. A
 * failed load leaves the earlier field values in place wherever the method returns before
 * assigning them.
 */
using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin.GuildsModelV2
{
	/// <summary>
	/// Data kept as the service sent it.
	/// </summary>
	public class GenericDataModel : ILoadJson
	{
		public object Data;

		public bool LoadJson(object json)
		{
			// Accepts any value, null included, and always returns true.
			Data = json;
			return true;
		}
	}

	public class StringDataModel : ILoadJson
	{
		public string Value;

		public bool LoadJson(object json)
		{
			// Returns false for null and for any value that is not a string.
			Value = json as string;
			return Value != null;
		}
	}

	public class GuildIdDataModel : ILoadJson
	{
		public string GuildId;

		public bool LoadJson(object json)
		{
			Dictionary<string, object> data = json as Dictionary<string, object>;
			// Returns true for any JSON object, even one without "guildId"; GuildId is then null.
			GuildId = data == null ? null : data.GetOrDefault("guildId", (string)null);
			return data != null;
		}
	}

	public class GuildDataModel : ILoadJson
	{
		public string GuildId;
		public string Name;
		public Dictionary<string, object> Attributes;
		public Dictionary<string, long> Currencies;
		public Dictionary<string, object> Meta;

		public virtual bool LoadJson(object json)
		{
			Dictionary<string, object> data = json as Dictionary<string, object>;
			if (data == null)
			{
				return false;
			}
			GuildId = data.GetOrDefault("guildId", (string)null);
			Name = data.GetOrDefault("name", (string)null);
			Attributes = data.GetDictionary("attributes");
			// The currency values are converted to long by the helper, so the amounts read as
			// integers whatever numeric type the parser produced.
			Currencies = DataModelHelpers.ConvertDictionaryValuesToLong(data.GetDictionary("currencies"));
			Meta = data.GetDictionary("meta");
			return true;
		}
	}

	/// <summary>
	/// A guild with its members.
	/// </summary>
	public class FullGuildDataModel : GuildDataModel
	{
		public List<GuildMembershipDataModel> Members;

		public override bool LoadJson(object json)
		{
			if (!base.LoadJson(json))
			{
				return false;
			}
			// The members list is read the same way as the players of PlayerListDataModel.
			Members = DataModelHelpers.ListFromJsonOrDefault<GuildMembershipDataModel>(((Dictionary<string, object>)json).GetList<object>("members"));
			return true;
		}
	}

	/// <summary>
	/// A player's place in a guild: its roles, attributes and currencies there.
	/// </summary>
	public class GuildMembershipDataModel : PlayerDataModel
	{
		public List<string> Roles;

		public override bool LoadJson(object json)
		{
			if (!base.LoadJson(json))
			{
				return false;
			}
			Roles = ((Dictionary<string, object>)json).GetList<string>("roles");
			return true;
		}
	}

	/// <summary>
	/// A list of players read from one key of the answer.
	/// </summary>
	public abstract class PlayerListDataModel : ILoadJson
	{
		public List<GuildMembershipDataModel> Players;

		/// <summary>
		/// The answer key that the subclass's list is read from.
		/// </summary>
		protected abstract string Key { get; }

		public bool LoadJson(object json)
		{
			Dictionary<string, object> data = json as Dictionary<string, object>;
			// Returns true only when the JSON is an object and the helper gives back a list for
			// the key.
			Players = data == null ? null : DataModelHelpers.ListFromJsonOrDefault<GuildMembershipDataModel>(data.GetList<object>(Key));
			return Players != null;
		}
	}

	/// <summary>
	/// Each of these subclasses only names its key: "members", "pending" or "banned".
	/// </summary>
	public class GuildMembersDataModel : PlayerListDataModel
	{
		protected override string Key { get { return "members"; } }
	}

	public class GuildPendingUsersDataModel : PlayerListDataModel
	{
		protected override string Key { get { return "pending"; } }
	}

	public class GuildBannedUsersDataModel : PlayerListDataModel
	{
		protected override string Key { get { return "banned"; } }
	}

	public class PlayerDataModel : ILoadJson
	{
		public string PlayerId;
		public string GuildId;
		public Dictionary<string, object> Attributes;
		public Dictionary<string, long> Currencies;
		public Dictionary<string, object> Meta;

		public virtual bool LoadJson(object json)
		{
			Dictionary<string, object> data = json as Dictionary<string, object>;
			if (data == null)
			{
				return false;
			}
			PlayerId = data.GetOrDefault("playerId", (string)null);
			GuildId = data.GetOrDefault("guildId", (string)null);
			Attributes = data.GetDictionary("attributes");
			Currencies = DataModelHelpers.ConvertDictionaryValuesToLong(data.GetDictionary("currencies"));
			Meta = data.GetDictionary("meta");
			return true;
		}
	}

	/// <summary>
	/// What a player's session starts with: the player, and its guild when it has one.
	/// </summary>
	public class SessionStartDataModel : ILoadJson
	{
		public PlayerDataModel Player;
		public GuildDataModel Guild;

		public bool LoadJson(object json)
		{
			Dictionary<string, object> data = json as Dictionary<string, object>;
			// The player is required, while the guild is optional: a failed guild load is ignored,
			// so a player without a guild still loads.
			if (data == null || !DataModelHelpers.LoadJsonOrDefault(data.GetDictionary("player"), out Player))
			{
				return false;
			}
			DataModelHelpers.LoadJsonOrDefault(data.GetDictionary("guild"), out Guild);
			return true;
		}
	}

	/// <summary>
	/// The guild's currency amounts after its transactions.
	/// </summary>
	public class MultipleGuildCurrencyTransactionDataModel : ILoadJson
	{
		public Dictionary<string, long> Currencies;

		public bool LoadJson(object json)
		{
			Dictionary<string, object> data = json as Dictionary<string, object>;
			// Currencies stays null, and the load fails, when the JSON is not an object.
			Currencies = data == null ? null : DataModelHelpers.ConvertDictionaryValuesToLong(data.GetDictionary("currencies"));
			return Currencies != null;
		}
	}

	public class GuildApplicationConfigDataModel : ILoadJson
	{
		/// <summary>
		/// Config starts out empty, but LoadJson replaces it. A value that is not an object leaves
		/// it null, and ToJson then returns null.
		/// </summary>
		public Dictionary<string, object> Config = new Dictionary<string, object>();

		public bool LoadJson(object json)
		{
			Config = json as Dictionary<string, object>;
			return Config != null;
		}

		public Dictionary<string, object> ToJson()
		{
			// Returns the same dictionary, so any change to the result changes Config.
			return Config;
		}
	}

	public class SearchResultSet<T> : ILoadJson where T : ILoadJson, new()
	{
		public List<T> Results;

		public bool LoadJson(object json)
		{
			// The JSON must be an array; any other value reaches the helper as null.
			Results = DataModelHelpers.ListFromJsonOrDefault<T>(json as List<object>);
			return Results != null;
		}
	}

	public class CreatedObject<T> : ILoadJson where T : ILoadJson, new()
	{
		public T Created;

		public bool LoadJson(object json)
		{
			// The whole JSON value is the created model, not a key inside it.
			return DataModelHelpers.LoadJsonOrDefault(json, out Created);
		}
	}
}
