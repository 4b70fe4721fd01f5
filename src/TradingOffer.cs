/*
 * Wraps one market offer. Load merges raw service data into a private dictionary and copies known
 * keys into typed fields. Save returns that dictionary with the typed fields written over it, so
 * keys the class doesn't model are sent back unchanged.
 */
using System.Collections.Generic;

/// <summary>
/// An offer on the auction market, as the market service stores it.
/// </summary>
public class TradingOffer
{
	/// <summary>
	/// Numbered as the service numbers them: OPEN and CLOSED (bought, not yet collected) are the offers still to show.
	/// </summary>
	public enum State
	{
		/// <summary>
		/// Load casts the service's integer straight to this enum. A number with no name here still
		/// casts, but it matches none of the Is checks.
		/// </summary>
		NEW = 1,
		OPEN = 2,
		CLOSED = 3,
		REWARDED = 4,
		DELETED = 5,
	}

	private const string kOwnerIdKey = "ownerId";
	private const string kRankKey = "rank";
	private const string kSpanKey = "span";

	/// <summary>
	/// It keeps every key from every Load call, later values winning.
	/// </summary>
	private readonly Dictionary<string, object> mData = new Dictionary<string, object>();

	public string id;
	public string sellerZid;
	public bool watched;
	public long advertiseEndTime;
	/// <summary>
	/// OPEN is the state until a load supplies one.
	/// </summary>
	public State state = State.OPEN;
	public string buyerId;
	public long price;
	public long rank;
	public long span;

	public bool IsAdvertised
	{
		// Compares against the current Unix time in seconds. The default end time of 0 always
		// reads as not advertised.
		get { return advertiseEndTime > SVTime.CurrentUnix(); }
	}

	public bool IsRewarded
	{
		get { return state == State.REWARDED; }
	}

	public bool IsDeleted
	{
		get { return state == State.DELETED; }
	}

	public static TradingOffer CreateOffer(string id, Dictionary<string, object> data)
	{
		TradingOffer offer = new TradingOffer();
		offer.id = id;
		offer.Load(data);
		return offer;
	}

	public void UpdateState(string buyerId, State state)
	{
		this.buyerId = buyerId;
		this.state = state;
	}

	public void Load(Dictionary<string, object> data)
	{
		foreach (KeyValuePair<string, object> entry in data)
		{
			mData[entry.Key] = entry.Value;
		}
		// Each field changes only when its key is present and otherwise keeps its value, so a
		// partial update leaves the other fields alone.
		sellerZid = data.ContainsKey(kOwnerIdKey) ? WellezoConvert.ToStringInvariant(data[kOwnerIdKey]) : sellerZid;
		// Convert accepts the long that JSON parsing yields, so 3 becomes CLOSED.
		state = data.ContainsKey(TradingService.ZOOM_STATE_KEY) ? (State)System.Convert.ToInt32(data[TradingService.ZOOM_STATE_KEY]) : state;
		// A buyer value that is not a string gives null.
		buyerId = data.ContainsKey(TradingService.ZOOM_BUYER_ID_KEY) ? data[TradingService.ZOOM_BUYER_ID_KEY] as string : buyerId;
		price = data.ContainsKey(TradingService.ZOOM_PRICE_ID_KEY) ? System.Convert.ToInt64(data[TradingService.ZOOM_PRICE_ID_KEY]) : price;
		rank = data.ContainsKey(kRankKey) ? System.Convert.ToInt64(data[kRankKey]) : rank;
		span = data.ContainsKey(kSpanKey) ? System.Convert.ToInt64(data[kSpanKey]) : span;
	}

	/// <summary>
	/// The dictionary that creates the offer on the server.
	/// </summary>
	public Dictionary<string, object> Save()
	{
		// Starting from a copy leaves mData untouched. The typed fields then overwrite the same
		// raw keys.
		Dictionary<string, object> data = new Dictionary<string, object>(mData);
		data[TradingService.ZOOM_MARKET_ID_KEY] = id;
		data[kOwnerIdKey] = sellerZid;
		// The state is written as its integer, the form that Load reads back.
		data[TradingService.ZOOM_STATE_KEY] = (int)state;
		data[TradingService.ZOOM_BUYER_ID_KEY] = buyerId;
		data[TradingService.ZOOM_PRICE_ID_KEY] = price;
		data[kRankKey] = rank;
		data[kSpanKey] = span;
		return data;
	}
}
