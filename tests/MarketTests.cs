/*
 * Exercises the trading service against the same canned-reply server, checking both what it caches
 * locally and the requests it sends. Market builds and initializes a fresh service for each test,
 * and each test destroys it at the end. Many actions change the cache or the offer's state before
 * their request goes out. Tests therefore assert that immediate state first, then pump the SDK
 * with RunUntil and check the requests, often sorted so the check does not depend on send order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Legacy.Wellezo.Dravalin;
using Xunit;

public class MarketTests
{
	/// <summary>
	/// Every market path starts with this root, which embeds the app id.
	/// </summary>
	private static readonly string kRoot = "/auctions/app/" + WellezoConstants.AppId + "/";

	private static string Reply(string verb, string path, int status, string body)
	{
		return "\"" + verb + " " + kRoot + path + "\": {\"status\": " + status + ", \"body\": " + body + "}";
	}

	private static TradingService Market()
	{
		TradingService market = new TradingService();
		market.Initialize();
		return market;
	}

	/// <summary>
	/// Every offer is a corn offer priced at 50 unless a price is given. The owner id decides which
	/// cached list the offer lands in.
	/// </summary>
	private static TradingOffer Offer(string id, string owner, long price = 50)
	{
		return TradingOffer.CreateOffer(id, new Dictionary<string, object> { { "ownerId", owner }, { "price", price }, { "item", "corn" } });
	}

	private static string Requests(GameServer server)
	{
		return string.Join(" | ", server.Requests.Select(r => r.Method + " " + r.Path.Substring(kRoot.Length)));
	}

	[Fact]
	public void PostedOfferIsPendingUntilAnsweredThenCached()
	{
		using (GameServer server = Sdk.Start())
		{
			TradingService market = Market();
			string id = market.GetNextOfferID();
			// Ids are two groups of digits followed by the signed-in player's id.
			Assert.Matches("^[0-9]+_[0-9]+_p1001$", id);
			List<TradingOffer> posted = null;
			TradingOffer offer = market.PostOffer(Offer(id, "p1001"), (zid, offers) => posted = offers, null);
			// The offer is pending from the moment PostOffer returns until the server answers.
			Assert.Contains(offer, market.GetPendingCreateOffers());
			Sdk.RunUntil(() => posted != null);

			// Once answered, the offer leaves the pending list and is cached both by id and under
			// its owner.
			Assert.Empty(market.GetPendingCreateOffers());
			Assert.Same(offer, market.CacheData.allOffers[id]);
			Assert.Same(offer, market.CacheData.zidToOfferList["p1001"][0]);
			GameServer.Seen put = Assert.Single(server.Requests);
			Assert.Equal("PUT", put.Method);
			Assert.Equal(kRoot + "player/p1001/market/" + id, put.Path);
			// The offer's fields are sent flat in the body, together with style trade and its id
			// as marketId.
			Assert.Equal("trade", (string)put.Json["style"]);
			Assert.Equal(id, (string)put.Json["marketId"]);
			Assert.Equal("p1001", (string)put.Json["ownerId"]);
			Assert.Equal("corn", (string)put.Json["item"]);
			Assert.Equal(50, (long)put.Json["price"]);
			// The session token, the zid 1001 and the numeric social network id of the session go
			// in the authorization headers.
			Assert.Equal("Token tok", put.Headers["Authorization"]);
			Assert.Equal("1001", put.Headers["x-authorization-zid"]);
			Assert.Equal(((int)ZDKSNID.Facebook).ToString(), put.Headers["x-authorization-snid"]);
			market.Destroy();
		}
	}

	[Fact]
	public void OfferActionsSendTheirRequestsAndUpdateTheCache()
	{
		using (GameServer server = Sdk.Start())
		{
			TradingService market = Market();
			TradingOffer mine = Offer("o1", "p1001");
			TradingOffer theirs = Offer("o2", "p2002");
			TradingOffer other = Offer("o3", "p1001");
			TradingOffer cancelled = Offer("o4", "p1001");
			int answered = 0;
			market.PostOffer(mine, (zid, offers) => answered++, null);
			market.PostOffer(other, (zid, offers) => answered++, null);
			market.PostOffer(cancelled, (zid, offers) => answered++, null);
			// The three posts produce three PUTs, so the following actions start from a filled
			// cache.
			Sdk.RunUntil(() => answered == 3);
			List<TradingOffer> bought = new List<TradingOffer>();
			TradingNotifications.OnBuy += bought.Add;

			// Collecting removes the offer from the cache at once and keeps its id in
			// pendingCollectOffers until the reply arrives.
			market.CollectOffer(mine, (zid, offers) => answered++, null);
			Assert.False(market.CacheData.allOffers.ContainsKey("o1"));
			Assert.Contains("o1", market.CacheData.pendingCollectOffers);
			// Buying closes the offer, records the signed-in player as buyer and raises OnBuy
			// before any reply.
			market.BuyOffer(theirs, null);
			Assert.Equal(TradingOffer.State.CLOSED, theirs.state);
			Assert.Equal("p1001", theirs.buyerId);
			Assert.Equal(new[] { theirs }, bought);
			// Advertising marks the offer at once. The request follows with rank 1 and span 3600.
			market.AdvertiseOffer(other, true, 3600, null);
			Assert.True(other.IsAdvertised);
			market.ClaimOffer(theirs, (zid, offers) => answered++, null);
			// Closing drops the offer from the cache at once.
			market.CloseOffer(other, (zid, offers) => answered++, null);
			Assert.False(market.CacheData.allOffers.ContainsKey("o3"));
			market.CancelOffer(cancelled, null, null);
			// Six answers come from the three posts plus collect, claim and close. Nine requests
			// come from the three post PUTs plus reward, buy, rank, claim, close and cancel.
			Sdk.RunUntil(() => answered == 6 && server.Requests.Count == 9);

			Assert.Empty(market.CacheData.pendingCollectOffers);
			Assert.Equal(new[] { "POST player/p1001/market/o1/reward", "POST player/p1001/market/o2/claim", "POST player/p1001/market/o3/close", "POST player/p1001/market/o4/cancel",
				"PUT player/p1001/market/o1", "PUT player/p1001/market/o2/buy", "PUT player/p1001/market/o3", "PUT player/p1001/market/o4", "PUT player/p1001/rank/market/o3" },
				server.Requests.Select(r => r.Method + " " + r.Path.Substring(kRoot.Length)).OrderBy(r => r, StringComparer.Ordinal));
			Assert.Equal("{\"rank\":1,\"span\":3600}", server.Requests.Single(r => r.Path.Contains("/rank/")).Body);

			// Un-advertising clears the flag at once and sends one DELETE, the tenth request.
			market.AdvertiseOffer(other, false, 0, null);
			Assert.False(other.IsAdvertised);
			Sdk.RunUntil(() => server.Requests.Count == 10);
			Assert.Equal("DELETE", server.Requests.Last().Method);
			market.Destroy();
		}
	}

	[Fact]
	public void FetchCachesAndWatchesOffersAndDropsOutdatedOnes()
	{
		// The reply holds two result lists, one per requested player; the second is empty.
		string both = "{\"data\": [{\"data\": [{\"marketId\": \"o1\", \"ownerId\": \"p2002\", \"state\": 2}, {\"marketId\": \"o2\", \"ownerId\": \"p2002\", \"state\": 3}]}, {\"data\": []}]}";
		using (GameServer server = Sdk.Start("{" + Reply("POST", "market/select/player", 200, both) + "}"))
		{
			TradingService market = Market();
			Dictionary<string, List<TradingOffer>> users = null;
			market.FetchOffersByZids(new List<string> { "p2002", "p3003" }, false, u => users = u);
			Sdk.RunUntil(() => users != null && server.Requests.Count == 3);

			// A player with no offers gets no key, so only p2002 appears, and the second offer's
			// state is read as CLOSED.
			Assert.Equal(new[] { "p2002" }, users.Keys);
			Assert.Equal(new[] { "o1", "o2" }, users["p2002"].Select(o => o.id));
			Assert.Equal(TradingOffer.State.CLOSED, users["p2002"][1].state);
			// Both ids go in one POST together with a fixed state range filter.
			Assert.Equal("{\"playerIds\":[\"p2002\",\"p3003\"],\"filters\":[\"range,state,2,3\"]}", server.Requests[0].Body);
			// Each fetched offer is then watched with its own PUT, which makes three requests in
			// all.
			Assert.Equal("PUT player/p1001/watch/market/o1 | PUT player/p1001/watch/market/o2", string.Join(" | ", server.Requests.Skip(1).Select(r => r.Method + " " + r.Path.Substring(kRoot.Length)).OrderBy(r => r)));
			Sdk.RunUntil(() => users["p2002"].All(o => o.watched));

			List<TradingOffer> cached = null;
			// Without a forced refresh, the cached list object itself is returned and no request
			// is sent.
			market.FetchOffersByZid("p2002", false, (zid, offers) => cached = offers);
			Assert.Same(users["p2002"], cached);
			Assert.Equal(3, server.Requests.Count);

			server.Replies["POST " + kRoot + "market/select/player"] = JsonNode.Parse("{\"status\": 200, \"body\": {\"data\": [{\"data\": []}]}}");
			// The variable starts non-null, so the wait ends only when the callback hands back
			// null for a player with no offers.
			List<TradingOffer> none = new List<TradingOffer>();
			market.FetchOffersByZid("p3003", false, (zid, offers) => none = offers);
			Sdk.RunUntil(() => none == null);

			server.Replies["POST " + kRoot + "market/select/player"] = JsonNode.Parse("{\"status\": 200, \"body\": {\"data\": [{\"data\": [{\"marketId\": \"o1\", \"ownerId\": \"p2002\", \"state\": 2}]}]}}");
			List<TradingOffer> refreshed = null;
			// A forced refresh replaces the list with the server's. The offer no longer returned,
			// o2, is unwatched with a DELETE as the last request.
			market.FetchOffersByZid("p2002", true, (zid, offers) => refreshed = offers);
			Sdk.RunUntil(() => refreshed != null && server.Requests.Count == 6);
			Assert.Equal(new[] { "o1" }, refreshed.Select(o => o.id));
			Assert.Equal("DELETE player/p1001/watch/market/o2", server.Requests.Last().Method + " " + server.Requests.Last().Path.Substring(kRoot.Length));

			// With an advertised offer in the cache, a plain fetch goes to the server again. Two
			// select bodies then end with the single id p2002: the forced one and this one, since
			// the first body also listed p3003.
			market.AdvertiseOffer(refreshed[0], true, 600, null);
			market.CacheData.advertisedOffers.Add(refreshed[0]);
			market.FetchOffersByZid("p2002", false, (zid, offers) => refreshed = null);
			Sdk.RunUntil(() => refreshed == null);
			Assert.Equal(2, server.Requests.Count(r => r.Path.EndsWith("select/player") && r.Body.Contains("p2002\"]")));

			// Releasing the player drops its list and every cached offer with it, since all of
			// them belonged to p2002.
			market.ReleaseUnreservedUser("p2002");
			Assert.False(market.CacheData.zidToOfferList.ContainsKey("p2002"));
			Assert.Empty(market.CacheData.allOffers);
			market.Destroy();
		}
	}

	[Fact]
	public void SearchGoesOnPageByPageUntilComplete()
	{
		using (GameServer server = Sdk.Start("{" + Reply("POST", "market/search", 200, "{\"data\": {\"markets\": [{\"marketId\": \"s1\", \"ownerId\": \"p4\"}, {\"marketId\": \"s2\", \"ownerId\": \"p5\"}]}}") + "}"))
		{
			TradingService market = Market();
			ITradingSearch done = null;
			// Asks for 3 results, while each page here returns the same two offers.
			market.Search(new TradingSearch("cheap", new Dictionary<string, object> { { "item", "corn" } }, 3, s => done = s, null), null);
			Sdk.RunUntil(() => done != null && server.Requests.Count == 5);

			List<GameServer.Seen> searches = server.Requests.Where(r => r.Path.EndsWith("search")).ToList();
			// Page 0 gives s1 and s2, and page 1 adds s1 again to reach 3, so the search stops
			// after two pages.
			Assert.Equal(new[] { 0, 1 }, searches.Select(s => (int)s.Json["params"]["page"]));
			Assert.Equal("cheap", (string)searches[0].Json["queryId"]);
			Assert.Equal(new[] { "s1", "s2", "s1" }, done.GetResults().Select(o => o.id));
			// Every result is watched, s1 twice; with the two searches that makes five requests.
			Assert.Equal(3, server.Requests.Count(r => r.Path.Contains("/watch/")));
			market.Destroy();
		}
	}

	[Fact]
	public void FollowsAndMappings()
	{
		using (GameServer server = Sdk.Start("{" + Reply("GET", "market/mappings", 200, "{\"data\": {\"corn\": 1}}") + "}"))
		{
			TradingService market = Market();
			int calls = 0;
			string mappings = null;
			market.FollowPlayer("p2002", () => calls++);
			market.UnFollowAll(() => calls++);
			market.ViewMarketMapping(response => mappings = response.Text);
			Sdk.RunUntil(() => calls == 2 && mappings != null);

			// The mapping text comes back without the spaces of the canned body.
			Assert.Equal("{\"data\":{\"corn\":1}}", mappings);
			// Following one player PUTs under member/p2002, and unfollowing all DELETEs members.
			Assert.Equal("DELETE player/p1001/follow/market/members | GET market/mappings | PUT player/p1001/follow/market/member/p2002", string.Join(" | ", server.Requests.Select(r => r.Method + " " + r.Path.Substring(kRoot.Length)).OrderBy(r => r)));
			market.Destroy();
		}
	}

	[Fact]
	public void PendingCreationsAndCollectionsAreSentAgainOnGameLoad()
	{
		// Only the reward call has a canned reply, a 500, so collecting fails until that reply is
		// removed.
		using (GameServer server = Sdk.Start("{" + Reply("POST", "player/p1001/market/o1/reward", 500, "{\"error_data\": {}}") + "}"))
		{
			TradingService market = Market();
			// The call components that exist before the post are noted so the new ones can be
			// awaited. A destroyed component compares equal to null.
			WellezoHttpCall[] earlier = DRAVALINComponent.Singleton.GetComponentsInChildren<WellezoHttpCall>();
			market.PostOffer(Offer("o1", "p1001"), null, null);
			// Game load resends the pending creation, so the same offer is PUT twice yet cached
			// only once.
			SVEngineNotifications.SendGameDidLoad();
			WellezoHttpCall[] sent = DRAVALINComponent.Singleton.GetComponentsInChildren<WellezoHttpCall>().Except(earlier).ToArray();
			Sdk.RunUntil(() => sent.All(call => call == null));
			Assert.Equal(2, server.Requests.Count(r => r.Method == "PUT"));
			Assert.Single(market.CacheData.zidToOfferList["p1001"]);

			bool failed = false;
			// The 500 reaches the failure callback, and the id stays in pendingCollectOffers.
			market.CollectOffer(market.CacheData.allOffers["o1"], null, (offer, error) => failed = true);
			Sdk.RunUntil(() => failed);
			Assert.Contains("o1", market.CacheData.pendingCollectOffers);

			server.Replies.Remove("POST " + kRoot + "player/p1001/market/o1/reward");
			// With the reply removed, the next game load resends the reward and the pending set
			// empties, for two reward requests in all.
			SVEngineNotifications.SendGameDidLoad();
			Sdk.RunUntil(() => market.CacheData.pendingCollectOffers.Count == 0);
			Assert.Equal(2, server.Requests.Count(r => r.Path.EndsWith("reward")));

			earlier = DRAVALINComponent.Singleton.GetComponentsInChildren<WellezoHttpCall>();
			market.PostOffer(Offer("o2", "p1001"), null, null);
			sent = DRAVALINComponent.Singleton.GetComponentsInChildren<WellezoHttpCall>().Except(earlier).ToArray();
			// Without a user session, game load leaves no pending creations. The wait then lets
			// the earlier call finish before the service is destroyed.
			DapiClientV2.Singleton.SetToPublic();
			SVEngineNotifications.SendGameDidLoad();
			Assert.Empty(market.GetPendingCreateOffers());
			Sdk.RunUntil(() => sent.All(call => call == null));
			market.Destroy();
		}
	}

	[Fact]
	public void FailuresReportTheirErrorAndRestoreState()
	{
		using (GameServer server = Sdk.Start("{" + Reply("PUT", "player/p1001/market/bad", 400, "{\"error_data\": {\"code\": 17, \"msg\": \"Too many offers\", \"category\": \"limit\"}}") + ","
			+ Reply("PUT", "player/p1001/rank/market/ad", 500, "{\"error_data\": {}}") + "," + Reply("POST", "player/p1001/market/c300/claim", 300, "{\"error_data\": {}}") + ","
			+ Reply("POST", "player/p1001/market/c404/claim", 404, "{\"message\": \"gone\"}") + "}"))
		{
			TradingService market = Market();
			List<TradingOffer> createFailures = new List<TradingOffer>();
			TradingNotifications.OnCreateFailure += createFailures.Add;
			TradingService.AuctionError error = null;
			// The error callback returns a bool, here true.
			market.PostOffer(Offer("bad", "p1001"), null, (offer, e) => { error = e; return true; });
			Sdk.RunUntil(() => error != null);
			// The error_data fields are read into the error: code 17 as a long, plus the message
			// and the category.
			Assert.Equal(17L, error.Code);
			Assert.Equal("Too many offers", error.Message);
			Assert.Equal("limit", error.Category);
			// A failed creation leaves the pending list and raises OnCreateFailure with the offer.
			Assert.Empty(market.GetPendingCreateOffers());
			Assert.Equal("bad", Assert.Single(createFailures).id);

			TradingOffer ad = Offer("ad", "p1001");
			bool adFailed = false;
			market.AdvertiseOffer(ad, true, 3600, (offer, e) => adFailed = true);
			// Advertising marks the offer before the reply, and the 500 then resets
			// advertiseEndTime to 0.
			Assert.True(ad.IsAdvertised);
			Sdk.RunUntil(() => adFailed);
			Assert.Equal(0, ad.advertiseEndTime);

			List<string> claimFailures = new List<string>();
			// A 300 status counts as a failure too, as does a 404 whose body has message instead
			// of error_data.
			market.ClaimOffer(Offer("c300", "p1001"), null, (offer, e) => { claimFailures.Add(offer.id); return false; });
			market.ClaimOffer(Offer("c404", "p1001"), null, (offer, e) => { claimFailures.Add(offer.id); return false; });
			Sdk.RunUntil(() => claimFailures.Count == 2);

			int sent = server.Requests.Count;
			// In public context the fetch reports a null error at once and sends nothing, so the
			// request count stays the same.
			DapiClientV2.Singleton.SetToPublic();
			bool noSession = false;
			market.FetchOffersByZids(new List<string> { "p2002" }, true, null, e => noSession = e == null);
			Assert.True(noSession);
			Assert.Equal(sent, server.Requests.Count);
			market.Destroy();
		}
	}
}
