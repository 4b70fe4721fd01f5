/*
 * Static events that hand a TradingOffer to listeners, one event for each of four outcomes. Each
 * Send method raises its event through the shared helper, and Clear detaches every listener at
 * once.
 */
using System;

/// <summary>
/// Tells the market screens what happened to offers.
/// </summary>
public static class TradingNotifications
{
	public static event Action<TradingOffer> OnCreateFailure;
	public static event Action<TradingOffer> OnCollect;
	public static event Action<TradingOffer> OnBuy;
	public static event Action<TradingOffer> OnDelete;

	public static void SendCreateFailureNotification(TradingOffer offer)
	{
		Send(OnCreateFailure, offer);
	}

	public static void SendCollectNotification(TradingOffer offer)
	{
		Send(OnCollect, offer);
	}

	public static void SendBuyNotification(TradingOffer offer)
	{
		Send(OnBuy, offer);
	}

	public static void SendDeleteNotification(TradingOffer offer)
	{
		Send(OnDelete, offer);
	}

	/// <summary>
	/// Drops the listeners.
	/// </summary>
	public static void Clear()
	{
		// Setting an event to null inside its own class drops all of its handlers together.
		OnCreateFailure = null;
		OnCollect = null;
		OnBuy = null;
		OnDelete = null;
	}

	private static void Send(Action<TradingOffer> notification, TradingOffer offer)
	{
		// An event with no handlers is null, so raising it without this check would throw.
		if (notification != null)
		{
			notification(offer);
		}
	}
}
