/*
 * Checks the analytics tracker through the shared WellezoTrack singleton. Each test starts the Sdk
 * and makes tracking calls. It then checks the OnTrackCall notifications that Observe collects,
 * the DAPI calls the GameServer recorded after Sdk.RunUntil has run frames, or both. Notifications
 * are raised when a call is made, but the server sees a call only after frames run, so the two are
 * checked at different points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Legacy.Wellezo.Dravalin;
using Xunit;

public class AnalyticsTests
{
	/// <summary>
	/// The handler is attached only while calls runs, so it sees only the notifications raised
	/// during that time. Each notification becomes the method name, a space, and comma-joined
	/// key=value pairs, leaving out clientDeviceTs and clientId. The finally removes the handler
	/// even when a call throws, so it can't stay attached to the singleton for later tests.
	/// </summary>
	private static List<string> Observe(Action calls)
	{
		List<string> seen = new List<string>();
		WellezoTrackCallHandler handler = (name, args, category) => seen.Add(name + " " + string.Join(",", args.Where(a => a.Key != "clientDeviceTs" && a.Key != "clientId").Select(a => a.Key + "=" + a.Value)));
		WellezoTrack.Singleton.OnTrackCall += handler;
		try
		{
			calls();
		}
		finally
		{
			WellezoTrack.Singleton.OnTrackCall -= handler;
		}
		return seen;
	}

	[Fact]
	public void LogCallSendsItsMethodArgumentsAndDefaults()
	{
		using (GameServer server = Sdk.Start())
		{
			// The extra pair comes after the level argument: LogLevel("7", {zone: beach}) is seen
			// as track.logLevel level=7,zone=beach.
			List<string> seen = Observe(() => WellezoTrack.Singleton.LogLevel("7", new Dictionary<string, object> { { "zone", "beach" } }, 1f));
			Sdk.RunUntil(() => Sdk.DapiCalls(server).Count == 1);

			Assert.Equal(new[] { "track.logLevel level=7,zone=beach" }, seen);
			JsonNode call = Sdk.DapiCalls(server)[0];
			Assert.Equal("track.logLevel", (string)call["method"]);
			Assert.Equal("7", (string)call["params"]["level"]);
			Assert.Equal("beach", (string)call["params"]["zone"]);
			Assert.Equal(WellezoConvert.ToStringInvariant((int)WellezoConstants.ClientId), (string)call["params"]["clientId"]);
			// clientDeviceTs arrives as text, and parsing it to more than 1.7e9 shows that a real
			// clock value was filled in.
			Assert.True(double.Parse((string)call["params"]["clientDeviceTs"], System.Globalization.CultureInfo.InvariantCulture) > 1.7e9);
		}
	}

	[Fact]
	public void DeferredSessionCollectsEntriesAndSendsThemTogether()
	{
		using (GameServer server = Sdk.Start("{\"track.initDeferredTrack\": {\"data\": \"batch-1\"}}"))
		{
			List<string> answers = new List<string>();
			WellezoTrack.Singleton.InitDeferredTrack(10f, 60f, (method, data, error) => answers.Add(method + " " + data));
			Sdk.RunUntil(() => answers.Count == 1);
			Assert.Equal("track.initDeferredTrack batch-1", answers[0]);

			WellezoTrack.Singleton.AddDeferredTrackLogCount("batch-1", "coins", new Dictionary<string, object> { { "value", 3 } });
			WellezoTrack.Singleton.AddDeferredTrackLogCountDetail("batch-1", new Dictionary<string, object> { { "kingdom", "shop" } });
			// "unknown" was never returned by InitDeferredTrack, and the batch below holds only
			// two calls, so this entry is sent nowhere.
			WellezoTrack.Singleton.AddDeferredTrackLogCount("unknown", "coins", new Dictionary<string, object>());
			WellezoTrack.Singleton.SetDeferredTrack("batch-1", (method, data, error) => answers.Add(method));
			Sdk.RunUntil(() => answers.Count == 2);

			JsonNode set = Sdk.DapiCalls(server).Last()["params"];
			Assert.Equal("batch-1", (string)set["batchKey"]);
			JsonArray batched = set["batchedTrackCalls"].AsArray();
			Assert.Equal(2, batched.Count);
			Assert.Equal("track.logCount", (string)batched[0]["callback"]);
			Assert.Equal("coins", (string)batched[0]["params"]["counter"]);
			// No zid was passed in, so the tracker filled in 1001 itself.
			Assert.Equal(1001, (long)batched[0]["params"]["zid"]);
			Assert.Equal("track.logCountDetail", (string)batched[1]["callback"]);

			// Reset empties the batch but keeps its key, so the next Set still sends batch-1, now
			// with an empty array.
			WellezoTrack.Singleton.ResetDeferredTrack("batch-1");
			WellezoTrack.Singleton.SetDeferredTrack("batch-1", (method, data, error) => answers.Add(method));
			Sdk.RunUntil(() => answers.Count == 3);
			Assert.Empty(Sdk.DapiCalls(server).Last()["params"]["batchedTrackCalls"].AsArray());
		}
	}

	[Fact]
	public void SampleRatePreSendHandlerAndInstallFlag()
	{
		using (GameServer server = Sdk.Start())
		{
			// The handler is cleared before any frame runs, yet the sent call carries clientId
			// custom, so the handler is applied when LogVisit is called. The call with rate 0 is
			// never sent.
			WellezoTrack.Singleton.PreSendHandler = args => args["clientId"] = "custom";
			WellezoTrack.Singleton.LogVisit(new Dictionary<string, object> { { "sampled", "never" } }, 0f);
			WellezoTrack.Singleton.LogVisit(new Dictionary<string, object> { { "sampled", "always" } }, 1f);
			WellezoTrack.Singleton.PreSendHandler = null;
			Sdk.RunUntil(() => Sdk.DapiCalls(server).Count == 1);
			// Three more frames give a late second call time to arrive before Assert.Single.
			PlayerLoop();

			JsonNode call = Assert.Single(Sdk.DapiCalls(server));
			Assert.Equal("always", (string)call["params"]["sampled"]);
			Assert.Equal("custom", (string)call["params"]["clientId"]);

			// Clears the stored flag so that LogInstall acts as it does on a first run; of the two
			// calls below, exactly one notification comes out.
			Preferences.DeleteKey("dravalin.track.logInstallCallMade");
			List<string> installs = Observe(() => {
				WellezoTrack.Singleton.LogInstall("store", null, 0f);
				WellezoTrack.Singleton.LogInstall("store", null, 1f);
			});
			Assert.Equal(new[] { "track.logInstall channel=store" }, installs);
		}
	}

	private static void PlayerLoop()
	{
		for (int i = 0; i < 3; i++)
		{
			UnityEngine.PlayerLoop.RunFrame();
		}
	}

	[Fact]
	public void PaymentsEconomyAndPermissionsSkipWhatTheyDoNotReport()
	{
		// The Sdk is started and disposed at once, so only notifications are checked here.
		Sdk.Start().Dispose();
		WellezoTrack track = WellezoTrack.Singleton;
		List<string> seen = Observe(() => {
			track.LogPayment("0", "USD", WellezoTrackPaymentProvider.WellezoTrackPaymentProviderPayPal, null, 0f);
			track.LogPayment("0.00", "USD", (WellezoTrackPaymentProvider)11, null, 0f);
			foreach (WellezoTrackPaymentProvider provider in Enum.GetValues(typeof(WellezoTrackPaymentProvider)))
			{
				track.LogPayment("1.99", "USD", provider, null, 0f);
			}
			track.LogEconomy(0, "coins", null, 0f);
			track.LogEconomy(-5, "coins", null, 0f);
			track.LogDirectPermission("camera", (WellezoTrackPermissionAction)5, null, 0f);
			track.LogDirectPermission("camera", WellezoTrackPermissionAction.WellezoTrackPermissionActionDeny, null, 0f);
		});

		// Substring skips the 9 characters of "provider=", so provider must be the last pair of
		// each payment entry. Eleven payment entries, then -5 coins at index 11 and deny at index
		// 12, make 13 in all. So the economy amount of 0 and permission action 5 add nothing.
		Assert.Equal(new[] { "android", "att", "fb_credits", "game_card", "global_collect", "itunes", "offerpal", "paymentech", "paypal", "sprint", "tmobile" },
			seen.Take(11).Select(s => s.Substring(s.IndexOf("provider=") + 9)));
		Assert.Equal("track.logEconomy amount1=-5,currency1=coins", seen[11]);
		Assert.Equal(13, seen.Count);
		Assert.StartsWith("track.logDirectPermission key=camera,action=deny", seen[12]);
	}
}
