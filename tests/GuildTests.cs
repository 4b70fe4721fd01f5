/*
 * Drives the guild client against a game server that answers from a table of canned replies keyed
 * by verb and full path. Each test checks both the parsed results and the exact requests the
 * client sent. Call wraps each asynchronous API call: it captures the callback's arguments and
 * pumps the SDK until they arrive, so every assertion runs after the request has finished. Paths
 * sit under a root holding the app id, and most checks strip that root before comparing path,
 * query and body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Legacy.Wellezo.Dravalin;
using Legacy.Wellezo.Dravalin.GuildsModelV2;
using Xunit;

public class GuildTests
{
	/// <summary>
	/// Every guild path starts with this root, which embeds the app id.
	/// </summary>
	private static readonly string kRoot = "/guilds/v2/app/" + WellezoConstants.AppId + "/";

	/// <summary>
	/// Builds one entry of the reply table. The key is the verb and full path; the value is the
	/// status and the raw JSON body.
	/// </summary>
	private static string Reply(string verb, string path, int status, string body)
	{
		return "\"" + verb + " " + kRoot + path + "\": {\"status\": " + status + ", \"body\": " + body + "}";
	}

	private static string Replies(params string[] replies)
	{
		return "{" + string.Join(",", replies) + "}";
	}

	/// <summary>
	/// The callback only stores its argument. RunUntil then pumps the SDK until it is set, so the
	/// call returns synchronously with the finished result.
	/// </summary>
	private static GuildsV2.CallbackArgs<T> Call<T>(Action<GuildsV2.Callback<T>> call) where T : ILoadJson, new()
	{
		GuildsV2.CallbackArgs<T> result = null;
		call(args => result = args);
		Sdk.RunUntil(() => result != null);
		return result;
	}

	/// <summary>
	/// Wraps a payload in the success envelope the responses use.
	/// </summary>
	private static string Success(string data)
	{
		return "{\"status\": \"success\", \"data\": " + data + "}";
	}

	[Fact]
	public void CreateGuildPostsTheCreatorWithUserHeaders()
	{
		using (GameServer server = Sdk.Start(Replies(Reply("POST", "guild", 200, Success("{\"guildId\": \"g1\", \"name\": \"Farmers\", \"members\": [{\"playerId\": \"p1001\", \"roles\": [\"leader\"]}]}")))))
		{
			GuildCreateParameters create = new GuildCreateParameters();
			create.Name = "Farmers";
			GuildsV2.CallbackArgs<CreatedObject<FullGuildDataModel>> args = Call<CreatedObject<FullGuildDataModel>>(cb => GuildsV2.Guild.Create(create, cb));

			Assert.Equal(GuildsV2.Result.Success, args.Result);
			Assert.Equal(200, args.HttpStatus);
			Assert.Equal("g1", args.ResponseContainer.Data.Created.GuildId);
			Assert.Equal("leader", args.ResponseContainer.Data.Created.Members[0].Roles[0]);
			GameServer.Seen seen = Assert.Single(server.Requests);
			Assert.Equal("POST", seen.Method);
			// The creator id is filled in from the signed-in player, p1001, and the keys come out
			// as creatorPlayerId, then name.
			Assert.Equal("{\"creatorPlayerId\":\"p1001\",\"name\":\"Farmers\"}", seen.Body);
			// User auth headers carry the zid 1001 and the player id formed from it, p1001.
			Assert.Equal("user", seen.Headers["auth-type"]);
			Assert.Equal("1001", seen.Headers["zid"]);
			Assert.Equal("p1001", seen.Headers["player-id"]);
			Assert.Equal("application/json", seen.Headers["Content-Type"]);
		}
	}

	[Fact]
	public void SearchesSendTheirQueryAndEscapeCustomFieldsOutsideQueryMode()
	{
		using (GameServer server = Sdk.Start(Replies(
			Reply("GET", "guild/search", 200, Success("[{\"guildId\": \"g1\"}, {\"guildId\": \"g2\"}]")),
			Reply("POST", "guild/search/byplayerid", 200, Success("[{\"guildId\": \"g3\", \"members\": []}]")))))
		{
			Dictionary<string, string> fields = new Dictionary<string, string> { { "motto", "a-b" } };
			// The second argument is false, so this is not query mode. Null arguments are left
			// out, and the remaining ones appear as query parameters.
			GuildsV2.CallbackArgs<SearchResultSet<GuildDataModel>> byName = Call<SearchResultSet<GuildDataModel>>(cb => GuildsV2.Search.SearchByGuildName("farm", false, null, 0, 10, fields,
				new Dictionary<string, GuildsV2.CustomRange> { { "level", new GuildsV2.CustomRange(5, 20) } }, new List<GuildsV2.SortCriteria> { new GuildsV2.SortCriteria("name", true) }, "open", cb));
			// In query mode the custom field is sent unchanged, and every null argument is left
			// out of the query.
			GuildsV2.CallbackArgs<SearchResultSet<GuildDataModel>> query = Call<SearchResultSet<GuildDataModel>>(cb => GuildsV2.Search.SearchByGuildName(null, true, null, null, null, fields, null, null, null, cb));
			GuildsV2.CallbackArgs<SearchResultSet<FullGuildDataModel>> byPlayers = Call<SearchResultSet<FullGuildDataModel>>(cb => GuildsV2.Search.SearchByPlayerIds(new List<string> { "p1", "p2" }, true, "full", null, 5, null, null, null, null, cb));

			Assert.Equal(new[] { "g1", "g2" }, byName.ResponseContainer.Data.Results.Select(g => g.GuildId));
			Assert.Equal("g3", byPlayers.ResponseContainer.Data.Results[0].GuildId);
			List<GameServer.Seen> seen = server.Requests;
			// Outside query mode, the hyphen in a-b gets a backslash and escape=true is appended.
			// The range becomes a two-element array, and a sort flag of true becomes DESC.
			Assert.Equal("?search=farm&offset=0&limit=10&customFields=" + Uri.EscapeDataString("{\"motto\":\"a\\\\-b\"}") + "&customRanges=" + Uri.EscapeDataString("{\"level\":[5,20]}")
				+ "&sortFields=" + Uri.EscapeDataString("[{\"name\":\"DESC\"}]") + "&flags=open&escape=true", seen[0].Query);
			// The query-mode search reuses the same canned reply, so it is the second recorded
			// request.
			Assert.Equal("?customFields=" + Uri.EscapeDataString("{\"motto\":\"a-b\"}"), seen[1].Query);
			// The player ids go in the POST body as a JSON array, not in the query.
			Assert.Equal("?resultFormat=full&limit=5", seen[2].Query);
			Assert.Equal("[\"p1\",\"p2\"]", seen[2].Body);
		}
	}

	[Fact]
	public void PendingMembersRolesAndBans()
	{
		using (GameServer server = Sdk.Start(Replies(
			Reply("GET", "guild/g1/pending", 200, Success("{\"pending\": [{\"playerId\": \"p7\"}]}")),
			Reply("GET", "guild/g1/members", 200, Success("{\"members\": [{\"playerId\": \"p1001\", \"roles\": [\"leader\"], \"currencies\": {\"gold\": 5}}]}")),
			Reply("PUT", "guild/g1/members/player/p7/banned", 200, Success("{\"banned\": [{\"playerId\": \"p7\"}]}")))))
		{
			// The null argument is left out, and the limit and flag become query parameters.
			GuildsV2.CallbackArgs<GuildPendingUsersDataModel> pending = Call<GuildPendingUsersDataModel>(cb => GuildsV2.Pending.Get("g1", null, 20, true, cb));
			// With no player given, the invite is posted for the signed-in player p1001.
			Call<GuildMembersDataModel>(cb => GuildsV2.Pending.PostRequestOrInvite("g1", null, cb));
			Call<GenericDataModel>(cb => GuildsV2.Pending.DeleteRequestOrInvite("g1", "p7", cb));
			GuildsV2.CallbackArgs<GuildMembersDataModel> members = Call<GuildMembersDataModel>(cb => GuildsV2.Members.Get("g1", cb));
			Call<GuildMembersDataModel>(cb => GuildsV2.Members.AddRole("g1", "p7", "officer", cb));
			// The role list is joined with a comma, which is percent-encoded as %2C in the path.
			Call<GuildMembersDataModel>(cb => GuildsV2.Members.GetPlayersWithRoles("g1", new[] { "leader", "officer" }, cb));
			Call<GuildMembershipDataModel>(cb => GuildsV2.Members.AddPlayerToGuild("g1", "p7", cb));
			GuildsV2.CallbackArgs<GuildBannedUsersDataModel> ban = Call<GuildBannedUsersDataModel>(cb => GuildsV2.Members.Ban("g1", "p7", cb));
			Call<GuildBannedUsersDataModel>(cb => GuildsV2.Members.Unban("g1", "p7", cb));

			Assert.Equal("p7", pending.ResponseContainer.Data.Players[0].PlayerId);
			// Currency amounts parse as long, so 5 compares to 5L.
			Assert.Equal(5L, members.ResponseContainer.Data.Players[0].Currencies["gold"]);
			Assert.Equal("p7", ban.ResponseContainer.Data.Players[0].PlayerId);
			// Only three calls have canned replies, but all nine are sent, in the order they were
			// made.
			Assert.Equal(new[] {
				"GET guild/g1/pending?limit=20&excludeOtherGuildMembers=true", "POST guild/g1/pending/player/p1001", "DELETE guild/g1/pending/player/p7",
				"GET guild/g1/members", "PUT guild/g1/members/player/p7/role/officer", "GET guild/g1/members/roles/leader%2Cofficer",
				"PUT guild/g1/members/player/p7", "PUT guild/g1/members/player/p7/banned", "DELETE guild/g1/members/player/p7/banned" },
				server.Requests.Select(r => r.Method + " " + r.Path.Substring(kRoot.Length) + r.Query));
		}
	}

	[Fact]
	public void GuildAndPlayerAttributesCurrenciesAndMeta()
	{
		using (GameServer server = Sdk.Start(Replies(
			Reply("POST", "guild/g1/currencies/transaction", 200, Success("{\"currencies\": {\"gold\": 15}}")),
			Reply("GET", "player/p1001/start", 200, Success("{\"player\": {\"playerId\": \"p1001\", \"guildId\": \"g1\"}, \"guild\": {\"guildId\": \"g1\"}}")),
			Reply("PUT", "player/p1001/guild/g1/meta", 200, Success("{\"playerId\": \"p1001\", \"meta\": {\"seen\": true}}")))))
		{
			Call<GuildDataModel>(cb => GuildsV2.Guild.Attributes.Put("g1", new Dictionary<string, object> { { "motto", "grow" } }, cb));
			// A single transaction is sent as a one-element JSON array.
			GuildsV2.CallbackArgs<MultipleGuildCurrencyTransactionDataModel> spent = Call<MultipleGuildCurrencyTransactionDataModel>(cb => GuildsV2.Guild.Currencies.PostTransaction("g1", new CurrencyActionParameters("gold", "add", 10), cb));
			Call<GenericDataModel>(cb => GuildsV2.Guild.Currencies.PutValues("g1", new Dictionary<string, long> { { "gold", 3 } }, cb));
			// The keys are joined with an encoded comma, and the request has no body.
			Call<GuildDataModel>(cb => GuildsV2.Guild.MetaGroup.Delete("g1", "news", new[] { "a", "b" }, cb));
			// A null player id falls back to the signed-in p1001.
			GuildsV2.CallbackArgs<SessionStartDataModel> start = Call<SessionStartDataModel>(cb => GuildsV2.Player.Start(null, cb));
			Call<GuildIdDataModel>(cb => GuildsV2.Player.GetGuildId("p2", cb));
			// With both ids null the path is player/p1001/attributes, with no guild segment.
			Call<PlayerDataModel>(cb => GuildsV2.Player.Attributes.Put(null, null, new Dictionary<string, object> { { "title", "Sir" } }, cb));
			Call<PlayerDataModel>(cb => GuildsV2.Player.Currencies.PostTransaction(null, "g1", new[] { new CurrencyActionParameters("gems", "remove", 2) }, cb));
			GuildsV2.CallbackArgs<PlayerDataModel> meta = Call<PlayerDataModel>(cb => GuildsV2.Player.Meta.Put(null, "g1", new Dictionary<string, object> { { "seen", true } }, cb));

			Assert.Equal(15L, spent.ResponseContainer.Data.Currencies["gold"]);
			Assert.Equal("g1", start.ResponseContainer.Data.Guild.GuildId);
			Assert.Equal(true, meta.ResponseContainer.Data.Meta["seen"]);
			List<GameServer.Seen> seen = server.Requests;
			// Each entry is the verb, the path below the root and the body. Calls without a body
			// show nothing after the trailing space.
			Assert.Equal(new[] {
				"PUT guild/g1/attributes {\"motto\":\"grow\"}", "POST guild/g1/currencies/transaction [{\"currency\":\"gold\",\"action\":\"add\",\"amount\":10}]",
				"PUT guild/g1/currencies {\"gold\":3}", "DELETE guild/g1/meta/news/a%2Cb ", "GET player/p1001/start ", "GET player/p2/guildid ",
				"PUT player/p1001/attributes {\"title\":\"Sir\"}", "POST player/p1001/guild/g1/currencies/transaction [{\"currency\":\"gems\",\"action\":\"remove\",\"amount\":2}]",
				"PUT player/p1001/guild/g1/meta {\"seen\":true}" },
				seen.Select(r => r.Method + " " + r.Path.Substring(kRoot.Length) + " " + r.Body));
		}
	}

	[Fact]
	public void ConfigIsPostedAndRead()
	{
		using (GameServer server = Sdk.Start(Replies(Reply("GET", "config", 200, Success("{\"maxMembers\": 30}")))))
		{
			GuildApplicationConfigDataModel config = new GuildApplicationConfigDataModel();
			// The int 30 is sent as {"maxMembers":30} and read back as the long 30L.
			config.Config["maxMembers"] = 30;
			GuildsV2.CallbackArgs<GuildApplicationConfigDataModel> posted = Call<GuildApplicationConfigDataModel>(cb => GuildsV2.Config.Post(config, cb));
			GuildsV2.CallbackArgs<GuildApplicationConfigDataModel> read = Call<GuildApplicationConfigDataModel>(cb => GuildsV2.Config.Get(cb));

			Assert.Equal(30L, posted.ResponseContainer.Data.Config["maxMembers"]);
			Assert.Equal(30L, read.ResponseContainer.Data.Config["maxMembers"]);
			Assert.Equal("{\"maxMembers\":30}", server.Requests[0].Body);
		}
	}

	[Fact]
	public void FailuresReadAsNetworkOrMethodFailures()
	{
		using (GameServer server = Sdk.Start(Replies(
			Reply("GET", "guild/empty", 200, "\"\""),
			Reply("GET", "guild/gone", 404, "{\"status\": \"fail\", \"code\": \"GUILD_NOT_FOUND\", \"message\": \"no guild\"}"),
			Reply("GET", "guild/odd", 400, "{\"status\": \"fail\", \"code\": \"TOO_SOON\"}")), signedIn: false))
		{
			// With no session the call fails as a network failure with code OFFLINE and never
			// reaches the server.
			GuildsV2.CallbackArgs<GuildDataModel> noSession = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("g1", cb));
			Assert.Equal(GuildsV2.Result.NetworkFail, noSession.Result);
			Assert.Equal(ResultCode.OFFLINE, noSession.ResponseCodeAsEnum);
			Assert.Empty(server.Requests);

			// Setting a user session lets the later calls go out.
			DapiClientV2.Singleton.SetToUserContext(Sdk.Session(ZDKSNID.Facebook));
			GuildsV2.CallbackArgs<GuildDataModel> empty = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("empty", cb));
			GuildsV2.CallbackArgs<GuildDataModel> gone = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("gone", cb));
			GuildsV2.CallbackArgs<GuildDataModel> odd = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("odd", cb));
			// A 200 reply whose body is an empty JSON string still counts as a network failure,
			// with code OFFLINE.
			Assert.Equal(GuildsV2.Result.NetworkFail, empty.Result);
			Assert.Equal("OFFLINE", empty.ResponseCode);
			// A 404 with a fail body is a method failure, and its code and message are parsed. A
			// code not in ResultCode keeps its text but maps to UNKNOWN.
			Assert.Equal(GuildsV2.Result.MethodFail, gone.Result);
			Assert.Equal(404, gone.HttpStatus);
			Assert.Equal(ResultCode.GUILD_NOT_FOUND, gone.ResponseCodeAsEnum);
			Assert.Equal("no guild", gone.ResponseMessage);
			Assert.Equal("TOO_SOON", odd.ResponseCode);
			Assert.Equal(ResultCode.UNKNOWN, odd.ResponseCodeAsEnum);

			// The flag fails exactly one call without sending it. The server count therefore
			// reaches 4 (empty, gone, odd and next), not 5.
			GuildsV2.FailNextRequest = true;
			GuildsV2.CallbackArgs<GuildDataModel> failed = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("gone", cb));
			GuildsV2.CallbackArgs<GuildDataModel> next = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("gone", cb));
			Assert.Equal(GuildsV2.Result.NetworkFail, failed.Result);
			Assert.Equal(GuildsV2.Result.MethodFail, next.Result);
			Assert.Equal(4, server.Requests.Count);

			// The flag is static, so it is cleared right after the one call to keep later calls on
			// user auth.
			GuildsV2.UseAppAuthentication = true;
			Call<GuildDataModel>(cb => GuildsV2.Guild.Get("g1", cb));
			GuildsV2.UseAppAuthentication = false;
			GameServer.Seen app = server.Requests.Last();
			// App auth sends the app id instead of any player id.
			Assert.Equal("app", app.Headers["auth-type"]);
			Assert.Equal(WellezoConstants.AppId, app.Headers["app-id"]);
			Assert.False(app.Headers.ContainsKey("player-id"));
		}
	}
}
