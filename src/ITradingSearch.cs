using System.Collections.Generic;

/// <summary>
/// A search of the market, run page by page until it is complete.
/// </summary>
public interface ITradingSearch
{
	string QueryId { get; }
	Dictionary<string, object> GetParams();
	bool IsComplete();
	void ProcessResult(TradingOffer offer);

	/// <summary>
	/// The search for the next page, or null when there is none.
	/// </summary>
	ITradingSearch Next();
	List<TradingOffer> GetResults();
	void OnSuccess();
	void OnFailure();
}
