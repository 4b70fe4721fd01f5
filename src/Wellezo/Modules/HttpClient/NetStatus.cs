using System;
using System.Net;
using System.Threading.Tasks;
using Legacy.Wellezo.Dravalin;
using UnityEngine;

namespace Wellezo.Modules.HttpClient
{
	/// <summary>
	/// Checks from time to time whether the game's servers can be found, and says whether the network is reachable.
	/// </summary>
	public class NetStatus : MonoBehaviour
	{
		private const double kPollSeconds = 30;

		private DateTime mNextPoll = DateTime.MinValue;

		public static bool IsReachable { get; private set; }

		private void Update()
		{
			if (DateTime.UtcNow < mNextPoll)
			{
				return;
			}
			mNextPoll = DateTime.UtcNow.AddSeconds(kPollSeconds);
			Dns.GetHostAddressesAsync(WellezoConstants.DnsPollingHost).ContinueWith(lookup => {
				IsReachable = lookup.Status == TaskStatus.RanToCompletion && lookup.Result.Length > 0;
			});
		}
	}
}
