using System.Collections.Generic;

namespace Legacy.Wellezo.Dravalin
{
	/// <summary>
	/// Runs on a track call's arguments before the defaults are added.
	/// </summary>
	public delegate void WellezoTrackPreSendHandler(Dictionary<string, object> args);

	/// <summary>
	/// Told of every track call, sampled out or not.
	/// </summary>
	public delegate void WellezoTrackCallHandler(string name, Dictionary<string, object> args, string category);

	/// <summary>
	/// Gets a track call's answer as text, or its error.
	/// </summary>
	public delegate void WellezoTrackResponseHandler(string trackMethod, string data, string errorMessage);

	public enum WellezoTrackFriendAction
	{
		WellezoTrackFriendActionAdd,
		WellezoTrackFriendActionRemove,
	}

	public enum WellezoTrackGoodsType
	{
		WellezoTrackGoodsTypeConsumable,
		WellezoTrackGoodsTypeDurable,
	}

	public enum WellezoTrackGoodsSubType
	{
		WellezoTrackGoodsSubTypeNull,
		WellezoTrackGoodsSubTypePerpetual,
	}

	public enum WellezoTrackPaymentProvider
	{
		WellezoTrackPaymentProviderAndroid,
		WellezoTrackPaymentProviderATT,
		WellezoTrackPaymentProviderFBCredits,
		WellezoTrackPaymentProviderGameCard,
		WellezoTrackPaymentProviderGlobalCollect,
		WellezoTrackPaymentProviderITunes,
		WellezoTrackPaymentProviderOfferPal,
		WellezoTrackPaymentProviderPaymenTech,
		WellezoTrackPaymentProviderPayPal,
		WellezoTrackPaymentProviderSprint,
		WellezoTrackPaymentProviderTMobile,
	}

	public enum WellezoTrackPermissionAction
	{
		WellezoTrackPermissionActionGrant,
		WellezoTrackPermissionActionDeny,
	}

	public enum WellezoTrackPerfMetric
	{
		WellezoTrackPerfMetricLoadTime,
		WellezoTrackPerfMetricFrameRate,
		WellezoTrackPerfMetricMemory,
	}

	/// <summary>
	/// The DAPI call of a track method.
	/// </summary>
	public class DAPICallV2_Track : DapiCallV2
	{
		public DAPICallV2_Track(string name, Dictionary<string, object> args, string category, DapiResponseCallback callback) : base(name, args, category, callback)
		{
		}
	}
}
