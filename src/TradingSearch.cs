/*
 * Runs a paged offer query. GetParams adds the current page number, and the caller feeds each
 * offer of that page to ProcessResult. The caller then checks IsComplete and, if it is not, calls
 * Next. Every page's search object shares one results list and the same callbacks.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A search for a number of offers: it keeps each offer found, and goes on to the next page while the last one brought offers.
/// </summary>
public class TradingSearch : ITradingSearch
{
	public const string kPageKey = "page";

	private readonly Dictionary<string, object> mParams;
	private readonly int mWanted;
	private readonly int mPage;
	private readonly List<TradingOffer> mResults;
	private readonly Action<ITradingSearch> mOnSuccess;
	private readonly Action<ITradingSearch> mOnFailure;
	/// <summary>
	/// This counts only this page's offers, since each Next builds a new object starting at zero.
	/// </summary>
	private int mFoundOnPage;

	public TradingSearch(string queryId, Dictionary<string, object> queryParams, int wanted, Action<ITradingSearch> onSuccess, Action<ITradingSearch> onFailure)
		: this(queryId, queryParams, wanted, onSuccess, onFailure, 0, new List<TradingOffer>())
	{
	}

	private TradingSearch(string queryId, Dictionary<string, object> queryParams, int wanted, Action<ITradingSearch> onSuccess, Action<ITradingSearch> onFailure, int page, List<TradingOffer> results)
	{
		QueryId = queryId;
		mParams = queryParams;
		mWanted = wanted;
		mOnSuccess = onSuccess;
		mOnFailure = onFailure;
		mPage = page;
		mResults = results;
	}

	public string QueryId { get; private set; }

	public Dictionary<string, object> GetParams()
	{
		// The copy keeps the page number out of mParams, which every page shares.
		Dictionary<string, object> pageParams = new Dictionary<string, object>(mParams);
		pageParams[kPageKey] = mPage;
		return pageParams;
	}

	public bool IsComplete()
	{
		// A wanted count of 0 or less is complete from the start.
		return mResults.Count >= mWanted;
	}

	public void ProcessResult(TradingOffer offer)
	{
		// Null offers are skipped and don't count toward the page.
		if (offer != null)
		{
			mResults.Add(offer);
			mFoundOnPage++;
		}
	}

	public ITradingSearch Next()
	{
		// For example, wanting 10 when page 0 brings 6 leaves the search incomplete, so page 1
		// follows. If page 1 brings none, Next gives null and paging stops with 6 results.
		return mFoundOnPage > 0 ? new TradingSearch(QueryId, mParams, mWanted, mOnSuccess, mOnFailure, mPage + 1, mResults) : null;
	}

	public List<TradingOffer> GetResults()
	{
		return mResults;
	}

	public void OnSuccess()
	{
		if (mOnSuccess != null)
		{
			mOnSuccess(this);
		}
	}

	public void OnFailure()
	{
		if (mOnFailure != null)
		{
			mOnFailure(this);
		}
	}
}
