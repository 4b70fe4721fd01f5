using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Legacy.Wellezo.Dravalin;
using Legacy.Wellezo.Dravalin.ZMiniJSON;

public class TradingService
{
	public const string VERB_GET = "GET";
	public const string VERB_PUT = "PUT";
	public const string VERB_DELETE = "DELETE";
	public const string VERB_POST = "POST";

	/// <summary>
	/// Every URL below is formatted with the app id as {0}. Where present, {1} is the local
	/// PlayerId and {2} is the offer id, or the member id for follows.
	/// </summary>
	private const string URL_PREFIX = "https://api.market.example/auctions/app/{0}/";
	private const string CREATE_OFFER_URL = URL_PREFIX+"player/{1}/market/{2}";
	private const string PURCHASE_OFFER_URL = URL_PREFIX+"player/{1}/market/{2}/buy";
	private const string REWARD_OFFER_URL = URL_PREFIX+"player/{1}/market/{2}/reward";
	private const string PROMOTE_OFFER_URL = URL_PREFIX+"player/{1}/rank/market/{2}";
	private const string CLOSE_OFFER_URL = URL_PREFIX+"player/{1}/market/{2}/close";
	private const string CANCEL_OFFER_URL = URL_PREFIX+"player/{1}/market/{2}/cancel";
	private const string CLAIM_OFFER_URL = URL_PREFIX+"player/{1}/market/{2}/claim";
	private const string FOLLOW_PLAYER_URL = URL_PREFIX+"player/{1}/follow/market/member/{2}";
	private const string UNFOLLOW_ALL_URL = URL_PREFIX+"player/{1}/follow/market/members";
	private const string SEARCH_URL = URL_PREFIX+"market/search";
	private const string USERS_OFFERS_URL = URL_PREFIX+"market/select/player";
	private const string WATCH_OFFER_URL = URL_PREFIX+"player/{1}/watch/market/{2}";
	/// <summary>
	/// This is the same path as WATCH_OFFER_URL. UnWatchOffer tells the two apart only by sending
	/// DELETE instead of PUT.
	/// </summary>
	private const string UNWATCH_OFFER_URL = URL_PREFIX+"player/{1}/watch/market/{2}";
	private const string VIEW_MARKET_MAPPINGS_URL = URL_PREFIX+"market/mappings";

	private const string DATA_KEY = "data";

	// Style for collections always trade when used through Trading UI surfaces
	public const string STYLE_KEY = "style";
	public const string STYLE_VALUE = "trade";

	private const string ZOOM_CLIENT = "AuctionService";
	private const string STATS_CLASS = "auction";

	private const int SUCCESS_CODE_MIN = 200;
	private const int SUCCESS_CODE_MAX = 299;

	//Generic Search Keys
	public static string SEARCH_QUERY_KEY = "queryId";
	public static string SEARCH_RESPONSE_MARKETS_KEY = "markets";
	// Zoom Keys
	public const string ZOOM_SOURCE_KEY = "source";
	public const string ZOOM_TYPE_KEY = "type";
	public const string ZOOM_SOURCE_VALUE = "auction";

	public const string ZOOM_DATA_KEY = "data";
	public const string ZOOM_MARKET_ID_KEY = "marketId";
	public const string ZOOM_STATE_KEY = "state";
	public const string ZOOM_BUYER_ID_KEY = "buyerId";
	public const string ZOOM_PRICE_ID_KEY = "price";

	/// <summary>
	/// This is read from the current session on every access, so URLs and new offer ids follow a
	/// session change. It is null without a session.
	/// </summary>
	public static string PlayerId
	{
		get
		{
			WellezoUsersession session = DapiClientV2.Singleton.CurrentSessionObject;
			return session == null ? null : session.PlayerId.ToString();
		}
	}

	/// <summary>
	/// This is a live view, so it changes as requests complete and must not be enumerated across a
	/// repost.
	/// </summary>
	public Dictionary<string, TradingOffer>.ValueCollection GetPendingCreateOffers()
	{
		return _cacheData.pendingCreateOffers.Values;
	}

	/**
	 * Simple caching data structure setup like:
	 *
	 * {
	 * 		uniqueOfferId_1 : { TradingOffer1 },
	 *  	uniqueOfferId_2 : { TradingOffer2 },
	 * 		...
	 * }
	 *
	 * Clients should query the cache for specific offerId's through TradingService and handle their
	 * own view of the data
	 */
	private TradingCache _cacheData;
	public TradingCache CacheData {
		get {
			return _cacheData;
	   	}
	}

	public SVZoomClient ZoomClient {
		get {
			return _zoomWrapper;
		}
	}

	public class TradingCache
	{
		public int uniqueOfferCounter = 0;

		//Local player serives
		public Dictionary<string, TradingOffer> allOffers = new Dictionary<string, TradingOffer>(); // offerId to offer mapping
		public Dictionary<string, List<TradingOffer>> zidToOfferList = new Dictionary<string, List<TradingOffer>>(); // zid to offers mapping
		public Dictionary<string, TradingOffer> pendingCreateOffers = new Dictionary<string, TradingOffer>(); // offerId to pending create offers
		public HashSet<string> pendingCollectOffers = new HashSet<string>(); // offerId to pending collect offers

		// advertised offers cache
		public long lastAdvertisedListSyncTime = 0;
		public List<TradingOffer> advertisedOffers = new List<TradingOffer>();
		public long nextAdvertisePostTime = 0;

		//Followed users
		public HashSet<string> reservedUserList = new HashSet<string>();
	}

	public void Initialize()
	{
		_zoomWrapper = SVZoomClient.Instance;
		_zoomWrapper.AddFriend(ZOOM_CLIENT);

		// An existing cache survives a second Initialize, so pending creations and collections are
		// kept.
		if (_cacheData == null)
		{
			_cacheData = new TradingCache();
			SchedulePendingCreations();
			SchedulePendingCollections();
		}
	}

	public void Destroy()
	{
		if (_zoomWrapper != null)
		{
			_zoomWrapper.RemoveFriend(ZOOM_CLIENT);
		}
		// These detach the handlers that SchedulePendingCreations and SchedulePendingCollections
		// attach.
		SVEngineNotifications.GameDidLoad -= RePostPendingCreateOffers;
		SVEngineNotifications.GameDidLoad -= ReCollectPendingOffers;
		TradingNotifications.Clear();
	}

	public TradingOffer PostOffer(TradingOffer newOffer, UserProc onSuccess, HandleOfferFailure onFailure)
	{
		string offerId = newOffer.id;
		// The offer is registered as pending before sending, so a game reload can repost it
		// through RePostPendingCreateOffers. Both success and failure remove the entry.
		_cacheData.pendingCreateOffers[offerId] = newOffer;

		string url = string.Format(CREATE_OFFER_URL, WellezoConstants.AppId, PlayerId, offerId);
		string verb = VERB_PUT;
		Dictionary<string, object> data = newOffer.Save();
		data[STYLE_KEY] = STYLE_VALUE;

		Action<HTTP.Response> success = delegate(HTTP.Response response) {
			// A fetch may already have found this offer on the server and cached it, removing it
			// from pending. This check keeps it from being added twice.
			if (_cacheData.pendingCreateOffers.ContainsKey(offerId))
			{
				_cacheData.pendingCreateOffers.Remove(offerId);
				AddOffer(newOffer);

				if (onSuccess != null)
				{
					List<TradingOffer> offerList = new List<TradingOffer>(0);
					offerList.Add(newOffer);
					onSuccess(PlayerId, offerList);
				}
			}
		};
		Action<HTTP.Response> failure = delegate(HTTP.Response response) {
			HandleOfferFailureCallback(onFailure, newOffer, response, "CreateOffer");
			_cacheData.pendingCreateOffers.Remove(newOffer.id);
			TradingNotifications.SendCreateFailureNotification(newOffer);
		};

		// When creating an offer, rank and span are pulled from the offer itself
		ZgCallHelper(url, verb, data, success, failure);

		return newOffer;
	}

	public void CollectOffer(TradingOffer offer, UserProc onSuccess, HandleOfferFailure onFailure)
	{
		string url = string.Format(REWARD_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
		string verb = VERB_POST;

		// We want the offer to disappear from our cache immediately for a better player experience.
		// Any reward we give are done through the path name ecomm_claim_purchase.  So, we should
		// just make sure that if we can't collect, then we need to set the reward state.
		_cacheData.pendingCollectOffers.Add(offer.id);
		// The offer leaves the cache before the request is sent. Its id stays in
		// pendingCollectOffers until success, so after a failure ReCollectPendingOffers retries it
		// on the next game load. The watch is kept.
		LocallyDeleteOffer(offer, false);

		Action<HTTP.Response> success = delegate(HTTP.Response response) {
			_cacheData.pendingCollectOffers.Remove(offer.id);
			TradingNotifications.SendCollectNotification(offer);

			if (onSuccess != null)
			{
				List<TradingOffer> offerList = new List<TradingOffer>(0);
				offerList.Add(offer);
				onSuccess(PlayerId, offerList);
			}
		};

		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			HandleOfferFailureCallback(onFailure, offer, response, "CollectOffer");
		};

		ZgCallHelper(url, verb, null, success, failure);
	}

	public void BuyOffer(TradingOffer offer, HandleOfferFailure onFailure)
	{
		string url = string.Format(PURCHASE_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
		string verb = VERB_PUT;

		// The offer is marked closed and announced before the request. No success handler is
		// needed, and a failure does not restore the state.
		offer.UpdateState(PlayerId, TradingOffer.State.CLOSED);
		TradingNotifications.SendBuyNotification(offer);

		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			HandleOfferFailureCallback(onFailure, offer, response, "BuyOffer");
		};

		ZgCallHelper(url, verb, null, null, failure);
	}

	public void AdvertiseOffer(TradingOffer offer, bool advertise, int duration, HandleOfferFailure onFailure)
	{
		// we're relying on the offer's advertised flag to be set/unset immediately sending the offer
		if(offer.IsAdvertised != advertise)
		{
			string  url = string.Format(PROMOTE_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
			string  verb;

			Dictionary<string, object> data = null;
			if(advertise)
			{
				data = new Dictionary<string, object>();
				// Promotion always requests rank 1. Only the span varies.
				data["rank"] = 1;
				data["span"] = duration;
				verb = VERB_PUT;
			}
			else
			{
				verb = VERB_DELETE;
			}

			// Hold the time so we can correct it after asyn call back if there is any issue
			long originalAdTime = offer.advertiseEndTime;
			if(advertise)
			{
				// For example, a duration of 3600 sets the end time one hour after the current
				// unix time. The old value is kept in originalAdTime so the failure handler can
				// restore it.
				offer.advertiseEndTime = SVTime.CurrentUnix() + duration;
			}
			else
			{
				offer.advertiseEndTime = 0;
			}

			Action<HTTP.Response> success = (response) => { };
			Action<HTTP.Response> failure = delegate(HTTP.Response response)
			{
				offer.advertiseEndTime = originalAdTime;
				HandleOfferFailureCallback(onFailure, offer, response, "AdvertiseOffer");
			};

			ZgCallHelper(url, verb, data, success, failure);
		}
	}

	public void CloseOffer(TradingOffer offer, UserProc onSuccess, HandleOfferFailure onFailure)
	{
		string url = string.Format(CLOSE_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
		string verb = VERB_POST;
		LocallyDeleteOffer(offer, true);

		Action<HTTP.Response> success = delegate(HTTP.Response response)
		{
			if (onSuccess != null)
			{
				List<TradingOffer> offerList = new List<TradingOffer>(0);
				offerList.Add(offer);
				onSuccess(PlayerId, offerList);
			}
		};
		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			HandleOfferFailureCallback(onFailure, offer, response, "CloseOffer");
		};

		ZgCallHelper(url, verb, null, success, failure);
	}

	public void CancelOffer(TradingOffer offer, UserProc onSuccess, HandleOfferFailure onFailure)
	{
		string url = string.Format(CANCEL_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
		string verb = VERB_POST;
		LocallyDeleteOffer(offer, true);

		Action<HTTP.Response> success = delegate(HTTP.Response response)
		{
			if (onSuccess != null)
			{
				List<TradingOffer> offerList = new List<TradingOffer>(0);
				offerList.Add(offer);
				onSuccess(PlayerId, offerList);
			}
		};
		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			HandleOfferFailureCallback(onFailure, offer, response, "CancelOffer");
		};

		ZgCallHelper(url, verb, null, success, failure);
	}

	public void ClaimOffer(TradingOffer offer, UserProc onSuccess, HandleOfferFailure onFailure)
	{
		string url = string.Format(CLAIM_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
		string verb = VERB_POST;

		Action<HTTP.Response> success = delegate(HTTP.Response response)
		{
			if (onSuccess != null)
			{
				List<TradingOffer> offerList = new List<TradingOffer>(0);
				offerList.Add(offer);
				onSuccess(PlayerId, offerList);
			}
		};
		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			HandleOfferFailureCallback(onFailure, offer, response, "CancelOffer");
		};

		ZgCallHelper(url, verb, null, success, failure);
	}

	/// <summary>
	/// This returns null when the dictionary has no marketId. Known offers are reloaded in place,
	/// so every holder of the instance sees the update. When a list is given, a new offer is added
	/// to it rather than filed by sellerZid.
	/// </summary>
	private TradingOffer LoadOrCreateOffer(Dictionary<string, object> offerDict, List<TradingOffer> offers = null)
	{
		TradingOffer offer = null;
		string offerId;
		if (offerDict.TryGetValueOfType(ZOOM_MARKET_ID_KEY, out offerId))
		{
			if (!_cacheData.allOffers.TryGetValue(offerId, out offer))
			{
				offer = TradingOffer.CreateOffer(offerId, offerDict);
				if (offers == null)
				{
					AddOffer(offer);
				}
				else
				{
					offers.Add(offer);
					_cacheData.allOffers[offer.id] = offer;
				}
			}
			else
			{
				offer.Load(offerDict);
			}
		}
		return offer;
	}

	/// <summary>
	/// A missing zid gets an empty list that is registered immediately, so later adds land in the
	/// map.
	/// </summary>
	private List<TradingOffer> GetOffersListOrCreate(string zid)
	{
		List<TradingOffer> offers = null;
		if (!_cacheData.zidToOfferList.TryGetValue(zid, out offers))
		{
			offers = new List<TradingOffer>(0);
			_cacheData.zidToOfferList[zid] = offers;
		}
		return offers;
	}

	/// <summary>
	/// The loop walks backwards because LocallyDeleteOffer removes entries from this same list.
	/// </summary>
	private void RemoveClosedOffers(List<TradingOffer> offers)
	{
		for (int i = (offers.Count - 1); i >= 0; i--)
		{
			TradingOffer offer = offers[i];
			if (offer.IsRewarded || offer.IsDeleted)
			{
				LocallyDeleteOffer(offer, true, offers);
			}
		}
	}

	public delegate void UserProc(string userZid, List<TradingOffer> offers);
	public delegate void UsersProc(Dictionary<string, List<TradingOffer>> users);

	/// <summary>
	/// When forceRefresh is false, zids found in the cache are removed from the caller's own list,
	/// so that list is changed on return. Zids whose response holds no offers get no entry in the
	/// result.
	/// </summary>
	public void FetchOffersByZids(List<string> zids, bool forceRefresh, UsersProc onSuccess, HandleGenericFailure onFailure = null)
	{
		string url = string.Format(USERS_OFFERS_URL, WellezoConstants.AppId);
		string verb = VERB_POST;

		Dictionary<string, List<TradingOffer>> users = new Dictionary<string, List<TradingOffer>>();
		if (!forceRefresh)
		{
			// check cache and skip if we already have data - clean up wanted zids
			for (int i=(zids.Count-1); i>=0; i--)
			{
				// The loop walks backwards because a served zid is overwritten by the last
				// element. The element moved into slot i has already been examined.
				string zid = zids[i];
				List<TradingOffer> offers = null;
				bool useFromCache = false;
				if (_cacheData.zidToOfferList.TryGetValue(zid, out offers))
				{
					useFromCache = true;
					// A cached list holding only one advertised offer may have come from the
					// advertised list rather than a full fetch, so it is fetched again.
					if (offers.Count == 1 && _cacheData.advertisedOffers.Contains(offers[0]))
					{
						useFromCache = false;
					}
					else
					{
						RemoveClosedOffers(offers);
					}
				}

				if (useFromCache)
				{
					users[zid] = offers;

					// replace entry in list with last if not already last
					if (i < (zids.Count-1))
					{
						zids[i] = zids[zids.Count-1];
						zids.RemoveAt(zids.Count-1);
					}
					else
					{
						zids.RemoveAt(zids.Count-1);
					}
				}
			}
		}

		if (zids.Count > 0)
		{
			// build request
			Dictionary<string, object> zidsPostData = new Dictionary<string, object>();
			zidsPostData["playerIds"] = zids;

			// build filters parameter
			List<string> filters = new List<string>();
			zidsPostData["filters"] = filters;

			filters.Add("range,state,2,3");
			// NOTE: When Context Filtering is enabled UserOffers must do buy and sells separate because the filter is at the offer level (buy or sell)
			//		, but all we have it the player id.  We can only query on offer data and not player data.

			Action<HTTP.Response> success = delegate(HTTP.Response response) {

				List<object> usersData = ExtractListDataFromResponse(response);

				List<TradingOffer> watchOffers = new List<TradingOffer>();
				List<TradingOffer> closedOffers = new List<TradingOffer>();
				HashSet<string> offerIdSet = new HashSet<string>();

				//for each user's data
				for (int userIdx = 0, total = usersData.Count; userIdx < total; ++userIdx)
				{
					Dictionary<string, object> userData = usersData[userIdx] as Dictionary<string, object>;
					List<object> userOffers = userData.GetList<object>("data");

					offerIdSet.Clear();

					List<TradingOffer> offers = null;
					string zid = null;

					for (int offerIdx = 0, totalOffers = userOffers.Count; offerIdx < totalOffers; ++offerIdx)
					{
						Dictionary<string, object> offerData = userOffers[offerIdx] as Dictionary<string, object>;

						// The owner is read from the first offer, so a player with an empty data
						// list never creates a cache list.
						if (offers == null) // may be many offers, but we want the list
						{
							zid = offerData["ownerId"] as string;
							offers = GetOffersListOrCreate(zid);
							users.Add(zid, offers);
						}

						TradingOffer offer = LoadOrCreateOffer(offerData, offers);
						if (!offer.watched)
						{
							watchOffers.Add(offer);
						}

						// cancels any pending collects for my offers that are now not in the list
						// usually overwritten (except in the case where a notification happened but the
						// request completed later)
						if (zid == PlayerId)
						{
							// An offer with a pending collect is skipped before its id goes into
							// offerIdSet. The outdated pass below then deletes it locally, so a
							// collected offer never reappears in the cache.
							if (_cacheData.pendingCollectOffers.Contains(offer.id))
							{
								continue;
							}
							else if (_cacheData.pendingCreateOffers.ContainsKey(offer.id))
							{
								// The server now has this offer, so it is no longer a pending
								// creation. Without this, the PostOffer success handler would add
								// it to the cache a second time.
								_cacheData.pendingCreateOffers.Remove(offer.id);
							}
						}
						offerIdSet.Add(offer.id);
					}

					// remove any outdated offers
					if (offers != null)
					{
						// Iteration runs backwards because LocallyDeleteOffer removes from this
						// same list. Watches are kept here and dropped in bulk below through
						// UnWatchOffers.
						for (int i=(offers.Count-1); i>=0; i--)
						{
							TradingOffer offer = offers[i];
							if (!offerIdSet.Contains(offer.id))
							{
								closedOffers.Add(offer);

								LocallyDeleteOffer(offer, false, offers);
							}
						}
					}
				}

				// unwatch and watch -- NOTE unwatchresponses must came before collecting watched offers because otherwise forceRefreshes may happen
				// and overwrite a watched offer and generate fake create notifications
				UnWatchOffers(closedOffers);
				WatchOffers(watchOffers);

				if (onSuccess != null)
					onSuccess(users);
			};
			Action<HTTP.Response> failure = delegate(HTTP.Response response) {
				HandleGenericFailureCallback(onFailure, response, "FetchUser");
			};

			ZgCallHelper(url, verb, zidsPostData, success, failure);
		}
		else if (onSuccess != null) // successfully skipped fetching list
		{
			onSuccess(users);
		}
	}

	public void FetchOffersByZid(string zid, bool forceRefresh, UserProc onSuccess, HandleGenericFailure onFailure = null)
	{
		List<string> zids = new List<string>();
		zids.Add(zid);
		FetchOffersByZids(zids, forceRefresh, (users) => {
			List<TradingOffer> offers = null;

			// The callback receives null offers when no player data came back.
			if (users != null && users.Count > 0)
				offers = users[zid];
			
			onSuccess(zid, offers);
		}, onFailure);
	}

	public void Search(ITradingSearch search, Action<ITradingSearch> onFailure)
	{
		string url = string.Format(SEARCH_URL, WellezoConstants.AppId);
		string verb = VERB_POST;

		Dictionary<string, object> searchPostData = new Dictionary<string, object>();

		searchPostData[SEARCH_QUERY_KEY] = search.QueryId;
		Dictionary<string, object> queryParams = search.GetParams();
		searchPostData["params"] = queryParams;

		// A page is processed until the search reports completion, even if results remain. A
		// search that is not finished goes on with the search for the next page. Results are
		// watched only once, when the search ends.
		Action<HTTP.Response> success = delegate(HTTP.Response response) {
			Dictionary<string, object> data = ExtractDataFromResponse(response);
			if (data != null)
			{
				//Process Offers returned from request
				List<Dictionary<string, object>> rawSearchResults = data.GetList(SEARCH_RESPONSE_MARKETS_KEY);
				for (var i = 0; i < rawSearchResults.Count; ++i)
				{
					if (search.IsComplete())
						break;

					var offerData = rawSearchResults[i];
					TradingOffer offer = LoadOrCreateOffer(offerData);
					search.ProcessResult(offer);
				}
			}

			//See if search is Done
			//See if new search been created
			ITradingSearch nextSearch = search.Next();
			if (search.IsComplete() || nextSearch == null)
			{
				//We have the tail end of the search so we have to close
				//out the search by informing any thing waiting on a callback
				List<TradingOffer> results = search.GetResults();
				if (results != null)
					WatchOffers(results);
					
				search.OnSuccess();
			}
			else
			{
				//We are continuing the search since we still need to find potential results
				this.Search(nextSearch, onFailure);
			}
		};
		Action<HTTP.Response> failure = delegate(HTTP.Response response) {
			if (onFailure != null)
			{
				onFailure(search);
			}

			search.OnFailure();

			LogFailedResponse(response, "Search");
		};

		ZgCallHelper(url, verb, searchPostData, success, failure);
	}

	private void WatchOffers(List<TradingOffer> offersToWatch)
	{
		for (int i = 0; i < offersToWatch.Count; i++)
		{
			TradingOffer offer = offersToWatch[i];

			// Already watched offers are skipped. The flag is set only when the server confirms,
			// so repeated calls before that send duplicate requests.
			if (offer.watched)
			{
				continue;
			}

			string url = String.Format(WATCH_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
			string verb = VERB_PUT;

			Action<HTTP.Response> success = delegate(HTTP.Response response) { offer.watched = true; };
			Action<HTTP.Response> failure = delegate(HTTP.Response response) { LogFailedResponse(response, "Watch"); };

			ZgCallHelper(url, verb, null, success, failure);
		}
	}

	private void UnWatchOffer(TradingOffer offer)
	{
		string url = String.Format(UNWATCH_OFFER_URL , WellezoConstants.AppId, PlayerId, offer.id);

		Action<HTTP.Response> success = delegate(HTTP.Response response){offer.watched = false; };
		Action<HTTP.Response> failure = delegate(HTTP.Response response) { LogFailedResponse(response, "UnWatch"); };

		ZgCallHelper(url, VERB_DELETE, null, success, failure);
	}

	public void FollowPlayer(string MemberId, Action callback = null)
	{
		string url = string.Format(FOLLOW_PLAYER_URL, WellezoConstants.AppId, PlayerId, MemberId);

		Action<HTTP.Response> success = delegate(HTTP.Response response) {
			if(callback != null)
			{
				callback();
			}
		};

		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			LogFailedResponse(response, "Auction Market Follow");
			if(callback != null)
			{
				callback();
			}
		};

		ZgCallHelper(url, VERB_PUT, null, success, failure);
	}


	public void UnFollowAll(Action callback = null)
	{
		string url = string.Format(UNFOLLOW_ALL_URL, WellezoConstants.AppId, PlayerId);

		Action<HTTP.Response> success = delegate(HTTP.Response response) {
			if(callback != null)
			{
				callback();
			}
		};

		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			LogFailedResponse(response, "Auction Market UnFollow");
			if(callback != null)
			{
				callback();
			}
		};

		ZgCallHelper(url, VERB_DELETE, null, success, failure);
	}

	public void ViewMarketMapping(Action<HTTP.Response> callback = null)
	{
		string url = string.Format(VIEW_MARKET_MAPPINGS_URL, WellezoConstants.AppId);

		Action<HTTP.Response> success = delegate(HTTP.Response response) {
			if(callback != null)
			{
				callback(response);
			}
		};

		Action<HTTP.Response> failure = delegate(HTTP.Response response)
		{
			LogFailedResponse(response, "Auction Market UnFollow");
			if(callback != null)
			{
				callback(response);
			}
		};

		ZgCallHelper(url, VERB_GET, null, success, failure);
	}

	public void UnWatchOffers(List<TradingOffer> offersToWatch)
	{
		for (int i = 0; i < offersToWatch.Count; i++)
		{
			UnWatchOffer(offersToWatch[i]);
		}
	}

	/**
	 * PRIVATE HELPERS
	 */

	private void SchedulePendingCreations()
	{
		SVEngineNotifications.GameDidLoad += RePostPendingCreateOffers;
	}

	private void SchedulePendingCollections()
	{
		SVEngineNotifications.GameDidLoad += ReCollectPendingOffers;
	}

	/// <summary>
	/// The callbacks remove entries from pendingCreateOffers. As in PostOffer, success adds the offer
	/// only while it is still pending, so it is not added twice. Unlike PostOffer, no create-failure
	/// notification is sent here.
	/// </summary>
	private void RePostPendingCreateOffers()
	{
		foreach (var offerEntry in new List<KeyValuePair<string, TradingOffer>>(_cacheData.pendingCreateOffers))
		{
			TradingOffer offer = offerEntry.Value;
			string url = string.Format(CREATE_OFFER_URL, WellezoConstants.AppId, PlayerId, offer.id);
			string verb = VERB_PUT;
			Dictionary<string, object> data = offer.Save();
			data[STYLE_KEY] = STYLE_VALUE;

			Action<HTTP.Response> success = delegate(HTTP.Response response) {
				if (_cacheData.pendingCreateOffers.ContainsKey(offer.id))
				{
					_cacheData.pendingCreateOffers.Remove(offer.id);
					AddOffer(offer);
				}
			};
			Action<HTTP.Response> failure = delegate(HTTP.Response response) {
				LogFailedResponse(response, "CreateOffer");
				_cacheData.pendingCreateOffers.Remove(offer.id);
			};

			// When creating an offer, rank and span are pulled from the offer itself
			ZgCallHelper(url, verb, data, success, failure);
		}
	}

	private void ReCollectPendingOffers()
	{
		// An id leaves the set only on success, so failed collections stay queued for the next
		// GameDidLoad.
		foreach (var offerId in _cacheData.pendingCollectOffers)
		{
			string url = string.Format(REWARD_OFFER_URL, WellezoConstants.AppId, PlayerId, offerId);
			string verb = VERB_POST;

			Action<HTTP.Response> success = delegate(HTTP.Response response) {
				_cacheData.pendingCollectOffers.Remove(offerId);
			};
			Action<HTTP.Response> failure = delegate(HTTP.Response response) {
				LogFailedResponse(response, "ReCollectPendingOffers");

			};

			ZgCallHelper(url, verb, null, success, failure);
		}
	}

	/// <summary>
	/// Every request passes through here. The failure callback is invoked without a null check, so
	/// callers must always supply one. The success callback may be null, as in BuyOffer. Failure
	/// can receive a null response, so every failure path must tolerate null.
	/// </summary>
	private void ZgCallHelper(string url,
			string methodType,
			Dictionary<string, object> payload,
			Action<HTTP.Response> successCallback,
			Action<HTTP.Response> failureCallback)
	{
		// Each request gets its own component on the shared DRAVALIN object. Every exit path below
		// destroys it, so components do not pile up.
		WellezoHttpCall request = DRAVALINComponent.Singleton.gameObject.AddComponent<WellezoHttpCall>();
		try
		{
			DapiClientV2 dapi = DapiClientV2.Singleton;
			// we require a WellezoUsersession
			if (!(dapi.CurrentSessionObject is WellezoUsersession)) {
				// Without a user session this fails synchronously, before returning to the caller.
				// Any caller that mutates state inside its failure callback must expect that to
				// run immediately.
				failureCallback(null);
				GameObject.Destroy(request);
				return;
			}
			string snid = string.Format("{0}", (int)dapi.CurrentSessionObject.SnId);
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["x-authorization-appid"] = WellezoConstants.AppId;
			headers["x-authorization-zid"] = dapi.CurrentSessionObject.Zid.ToString();
			headers["x-authorization-token"] = dapi.CurrentSessionObject.SessionToken;
			headers["x-authorization-snid"] = snid;

			headers["Authorization"] = ("Token " + dapi.CurrentSessionObject.SessionToken);
			headers["Content-Type"] = "application/json";
			headers["Accept"] = "application/json";

			request.ZGCall(url, payload, headers, methodType, delegate(HTTP.Request r) {
				if (r == null)
				{
					failureCallback(null);
				}
				else
				{
					HTTP.Response rr = r.response;
					// Statuses from 200 to 299 inclusive reach the success callback. A null
					// response or any status outside that range goes to the failure callback.
					if (rr == null || rr.status < SUCCESS_CODE_MIN || rr.status > SUCCESS_CODE_MAX)
					{
						failureCallback(rr);
					}
					else if (successCallback != null)
					{
						successCallback(rr);
					}
				}
				// The component is destroyed only after the callbacks run, so a callback that
				// throws leaves it in place.
				GameObject.Destroy(request);
			});
		}
		catch (Exception)
		{
			// An exception while building the request also reports failure with a null response,
			// after releasing the component.
			if (request != null)
			{
				GameObject.Destroy(request);
			}
			failureCallback(null);
		}
	}

	private Dictionary<string, object> ExtractDataFromResponse(HTTP.Response response)
	{
		Dictionary<string, object> data = null;
		if (response != null)
		{
			Dictionary<string,object> result = Json.Deserialize(response.Text) as Dictionary<string,object>;
			if (result != null)
			{
				data = result[DATA_KEY] as Dictionary<string, object>;
			}
		}
		return data;
	}

	private List<object> ExtractListDataFromResponse(HTTP.Response response)
	{
		List<object> data = null;
		if (response != null)
		{
			Dictionary<string,object> result = Json.Deserialize(response.Text) as Dictionary<string, object>;
			if (result != null)
			{
				data = result[DATA_KEY] as List<object>;
			}
		}
		return data;
	}

	public class AuctionError
	{
		public const string KEY_CODE = "code";
		public const string KEY_MESSAGE = "msg";
		public const string KEY_CATEGORY = "category";

		public long Code { get; private set; }
		public string Message { get; private set; }
		public string Category { get; private set; }

		public AuctionError(Dictionary<string, object> rawData)
		{
			if (rawData.ContainsKey(KEY_CODE))
			{
				// This cast requires the code to arrive boxed as a long. Any other numeric type
				// throws InvalidCastException.
				this.Code = (long)rawData[KEY_CODE];
			}
			if (rawData.ContainsKey(KEY_MESSAGE))
			{
				this.Message = (string)rawData[KEY_MESSAGE];
			}
			if (rawData.ContainsKey(KEY_CATEGORY))
			{
				this.Category = (string)rawData[KEY_CATEGORY];
			}
		}
	}

	public delegate bool HandleOfferFailure(TradingOffer offer, AuctionError error);
	public delegate bool HandleGenericFailure(AuctionError error);

	private Dictionary<string, object> ExtractErrorDataFromResponse(HTTP.Response response)
	{
		Dictionary<string, object> formattedErrorData = null;
		if (response != null)
		{
			Dictionary<string,object> result = Json.Deserialize(response.Text) as Dictionary<string,object>;
			if (result != null && result.ContainsKey("error_data"))
			{
				formattedErrorData = result["error_data"] as Dictionary<string, object>;
			}
		}
		return formattedErrorData;
	}

	private void HandleOfferFailureCallback(HandleOfferFailure onFailure, TradingOffer offer, HTTP.Response response, string method)
	{
		Dictionary<string, object> data = ExtractErrorDataFromResponse(response);
		AuctionError error = null;
		if (data != null)
			error = new AuctionError(data);
		
		// A handler returning true suppresses logging. The error is null when the response carries
		// no error_data, or when there is no response at all.
		bool silent = (onFailure != null && onFailure(offer, error)); // do not log the response if we had an error code
		LogFailedResponse(response, method, silent);
	}

	private void HandleGenericFailureCallback(HandleGenericFailure onFailure, HTTP.Response response, string method)
	{
		Dictionary<string, object> data = ExtractErrorDataFromResponse(response);
		AuctionError error = null;
		if (data != null)
			error = new AuctionError(data);

		bool silent = (onFailure != null && onFailure(error)); // do not log the response if we had an error code
		LogFailedResponse(response, method, silent);
	}

	private void LogFailedResponse(HTTP.Response response, string callingMethod, bool silent=false)
	{
		string logline = (response == null) ? callingMethod + " failed, empty response from Auction Service."
			: response.Text;
		if (!silent)
		{
		}
	}

	/// <summary>
	/// This never releases the local player or any reserved user. Offers are deleted backwards
	/// because each deletion shrinks the list.
	/// </summary>
	public void ReleaseUnreservedUser(string zid)
	{
		if (!_cacheData.reservedUserList.Contains(zid) && zid != PlayerId)
		{
			List<TradingOffer> offers = null;
			if (_cacheData.zidToOfferList.TryGetValue(zid, out offers))
			{
				for (int i = (offers.Count - 1); i >= 0; i--)
				{
					TradingOffer offer = offers[i];
					LocallyDeleteOffer(offer, true, offers);
				}
				_cacheData.zidToOfferList.Remove(zid);
				offers.Clear();
			}
		}
	}

	private void AddOffer(TradingOffer newOffer)
	{
		string zid = newOffer.sellerZid;
		List<TradingOffer> offers = GetOffersListOrCreate(zid);
		offers.Add(newOffer);

		_cacheData.allOffers[newOffer.id] = newOffer;
	}

	/// <summary>
	/// When no list is given, the list is looked up by sellerZid with the indexer, which throws
	/// KeyNotFoundException if that seller has no entry. An emptied list is dropped from the map,
	/// but callers holding it keep their reference.
	/// </summary>
	private void LocallyDeleteOffer(TradingOffer offer, bool unWatch = true, List<TradingOffer> offers = null)
	{
		_cacheData.allOffers.Remove(offer.id);

		if (offers == null)
		{
			offers = _cacheData.zidToOfferList[offer.sellerZid];
		}

		offers.Remove(offer);

		if (offers.Count == 0)
		{
			_cacheData.zidToOfferList.Remove(offer.sellerZid);
		}

		TradingNotifications.SendDeleteNotification(offer);

		// don't persist watches for local operations
		if (unWatch && offer.watched)
		{
			UnWatchOffer(offer);
		}
	}

	/// <summary>
	/// The counter is masked to 30 bits, so after 1073741823 it wraps to 0. For example, counter 5
	/// becomes 6, giving "6_&lt;unix seconds&gt;_&lt;PlayerId&gt;". The time and player parts keep
	/// ids distinct after a wrap or across sessions.
	/// </summary>
	public string GetNextOfferID()
	{
		// 2^30 offers in one session would be bad news
		_cacheData.uniqueOfferCounter = (_cacheData.uniqueOfferCounter + 1) & 0x3fffffff;
		StringBuilder sb = new StringBuilder();
		sb.Append(Convert.ToString(_cacheData.uniqueOfferCounter, CultureInfo.InvariantCulture)); // counter
		sb.Append("_");
		sb.Append(SVTime.CurrentUnix()); // timestamp
		sb.Append("_");
		sb.Append(PlayerId); // NOTE this makes the ID PlayerId dependent
		return sb.ToString();
	}

	/// <summary>
	/// Calls to this method are removed at compile time unless UNDEFINED is defined, and their
	/// arguments are not evaluated.
	/// </summary>
	[System.Diagnostics.Conditional("UNDEFINED")]
	public static void AggressiveValidate(bool condition, String message)
	{
	}

	private SVZoomClient _zoomWrapper;
}
