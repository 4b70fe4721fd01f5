/*
 * Exercises the DAPI client and the managers built on it. Sdk.Start takes a JSON map of canned
 * replies, keyed by DAPI method or by HTTP verb and path. Each test makes calls, runs frames with
 * Sdk.RunUntil until the callbacks have fired, and then checks the requests the GameServer saw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Legacy.Wellezo.Dravalin;
using UnityEngine;
using Xunit;

public class DapiTests
{
	[Fact]
	public void StartDrivesFramesCallbacksAndPause()
	{
		using (Sdk.Start())
		{
			Assert.NotNull(GameObject.Find("WellezoUnityCallbacks"));
			Assert.NotNull(GameObject.Find("DRAVALIN"));
			Assert.Same(Sdk.Config, DRAVALINComponent.DRAVALINConfig);
			Assert.Equal(typeof(Sdk.TestDravalin), DRAVALINComponent.DRAVALINType);
			Assert.NotNull(Sdk.TestDravalin.Created);
			Assert.Same(DRAVALINComponent.Singleton, Sdk.TestDravalin.Created.Component);

			int frames = 0;
			Action count = () => frames++;
			DRAVALINComponent.PerFrameUpdate += count;
			// One RunFrame raises PerFrameUpdate once; the handler is removed before the check.
			PlayerLoop.RunFrame();
			DRAVALINComponent.PerFrameUpdate -= count;
			Assert.Equal(1, frames);

			string outcome = "";
			string first = DRAVALINComponent.RegisterCallback(() => outcome += "ok", () => outcome += "error");
			string second = DRAVALINComponent.RegisterCallback(() => outcome += "ok", () => outcome += "error");
			DRAVALINComponent.Singleton.CallbackComplete(first);
			// first was already settled by CallbackComplete, so this call does nothing. Each id
			// fires only one of its actions, giving "okerror".
			DRAVALINComponent.Singleton.CallbackError(first);
			DRAVALINComponent.Singleton.CallbackError(second);
			Assert.Equal("okerror", outcome);

			bool? paused = null;
			DRAVALINComponent.Singleton.OnAppPaused += p => paused = p;
			// The pause message reaches DRAVALINComponent, which raises OnAppPaused with the same
			// flag.
			PlayerLoop.SendApplicationPause(true);
			Assert.True(paused);
		}
	}

	[Fact]
	public void QueuedCallsGoOutTogetherNextFrameAndImmediateOnesAtOnce()
	{
		using (GameServer server = Sdk.Start("{\"A.two\": {\"data\": \"second\"}}"))
		{
			Dictionary<string, object> answers = new Dictionary<string, object>();
			DapiClientV2.Singleton.Call("A.one", string.Empty, DapiClientV2.ParamsToHash("n", 1), false, r => answers["one"] = r.Data);
			DapiClientV2.Singleton.Call("A.two", string.Empty, DapiClientV2.ParamsToHash("n", 2), false, r => answers["two"] = r.Data);
			DapiClientV2.Singleton.CallImmediate("B.now", DapiClientV2.ParamsToHash("n", 3), r => answers["now"] = r.Data);
			// Nothing answers before frames run, not even the immediate call.
			Assert.Empty(answers);

			Sdk.RunUntil(() => answers.Count == 3);

			// The requests may arrive in either order, so they are sorted by body length; the
			// request holding only B.now has the shorter body.
			List<GameServer.Seen> requests = server.Requests.OrderBy(r => r.Body.Length).ToList();
			Assert.Equal(2, requests.Count);
			Assert.Equal("Token tok", requests[0].Headers["Authorization"]);
			Assert.Equal("[{\"method\":\"B.now\",\"params\":{\"n\":3}}]", requests[0].Json["calls"].ToJsonString());
			Assert.Equal("[\"A.one\",\"A.two\"]", new JsonArray(requests[1].Json["calls"].AsArray().Select(c => c["method"].DeepClone()).ToArray()).ToJsonString());
			// A method with no canned reply gets its own params back as data: B.now sent n 3 and
			// is answered with n 3L.
			Assert.Equal(3L, ((Dictionary<string, object>)answers["now"])["n"]);
			Assert.Equal(1L, ((Dictionary<string, object>)answers["one"])["n"]);
			Assert.Equal("second", answers["two"]);
		}
	}

	[Fact]
	public void FailedRequestsErrAtOnceOrRetryUntilLost()
	{
		Sdk.Start().Dispose();
		// Sends requests to a port from Sdk.FreePort, where they fail with "Network failure".
		Environment.SetEnvironmentVariable("HTTP_REDIRECT", "http://127.0.0.1:" + Sdk.FreePort());
		List<string> errors = new List<string>();
		List<string> lost = new List<string>();
		Action<string, int> onLost = (category, count) => lost.Add(category + count);
		DapiClientV2.Singleton.CallsLost += onLost;

		DapiClientV2.Singleton.CallImmediate("A.plain", null, r => errors.Add("plain " + r.ErrorMessage));
		DapiClientV2.Singleton.Call("A.kept", "saved", null, false, r => errors.Add("kept " + r.ErrorMessage));
		DapiClientV2.Singleton.Call("A.kept2", "saved", null, false, r => errors.Add("kept2 " + r.ErrorMessage));
		Sdk.RunUntil(() => errors.Count == 1);
		// The immediate call errs on its first failure while nothing is lost yet; the two queued
		// calls in category saved are still being retried.
		Assert.Equal("plain Network failure", errors[0]);
		Assert.Empty(lost);

		Sdk.RunUntil(() => errors.Count == 3);
		DapiClientV2.Singleton.CallsLost -= onLost;
		Assert.Equal(new[] { "kept Network failure", "kept2 Network failure" }, errors.Skip(1));
		// Once the retries run out, both queued callbacks get the error and CallsLost fires once
		// with the category and a count of 2.
		Assert.Equal(new[] { "saved2" }, lost);

		using (GameServer server = Sdk.Start())
		{
			// The next session reports that loss as track.logMilestone, with milestone saved and
			// value "2".
			Sdk.RunUntil(() => Sdk.DapiCalls(server).Count == 1);
			JsonNode milestone = Sdk.DapiCalls(server)[0];
			Assert.Equal("track.logMilestone", (string)milestone["method"]);
			Assert.Equal("saved", (string)milestone["params"]["milestone"]);
			Assert.Equal("2", (string)milestone["params"]["value"]);
		}
	}

	[Fact]
	public void ConversationCallsSendTheirPayloadAndHandBackTheAnswer()
	{
		using (GameServer server = Sdk.Start("{\"Conversation.create\": {\"error\": {\"message\": \"exists\"}}}"))
		{
			Dictionary<string, object> joined = null;
			string error = null;
			WellezoConversationManager.Join("c1", "1001", null, new List<string> { "2002" }, "", null, null, "a", null, "10", null, null, "7", (data, err) => joined = data);
			WellezoConversationManager.Create("c1", null, null, null, null, null, null, null, null, (data, err) => error = err);
			Sdk.RunUntil(() => joined != null && error != null);

			// Only arguments with a value appear, and null or empty ones are dropped. begin and
			// limit go under filters.range, and the timing value goes under
			// debug.networkCallTimeMS.
			Assert.Equal("{\"method\":\"Conversation.join\",\"params\":{\"id\":\"c1\",\"zid\":\"1001\",\"subscribers\":[\"2002\"],\"filters\":{\"range\":{\"begin\":\"a\",\"limit\":\"10\"}},\"debug\":{\"networkCallTimeMS\":\"7\"}}}", Sdk.DapiCalls(server).Single(c => (string)c["method"] == "Conversation.join").ToJsonString());
			Assert.Equal("c1", joined["id"]);
			// The canned error reply reaches the callback as its message, "exists".
			Assert.Equal("exists", error);
		}
	}

	[Fact]
	public void MessagesAskForProfanityFilteringInTheLocaleLanguage()
	{
		using (GameServer server = Sdk.Start())
		{
			SortedDictionary<string, object> locales = new SortedDictionary<string, object>();
			string culture = WellezoConstants.LocaleCode;
			WellezoConstants.LocaleCode = "pt-BR";
			// Clearing ZLocManager's private instance makes the next Instance start over from
			// LocaleCode pt-BR.
			typeof(ZLocManager).GetField("sInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			WellezoConversationManager.AddMessageToConversation("c1", "device", null, "", null, null, true, (data, err) => locales["device"] = data["profanityFilterLocales"]);
			// LocaleCode is restored before any frame runs, yet device still gets pt, so the
			// filter locale is taken when the message is added.
			WellezoConstants.LocaleCode = culture;
			foreach (string locale in new[] { "pt_BR", "xx_YY", "" })
			{
				ZLocManager.Instance.Locale = locale;
				WellezoConversationManager.AddMessageToConversation("c1", locale, null, "", null, null, true, (data, err) => locales[(string)data["text"]] = data["profanityFilterLocales"]);
			}
			WellezoConversationManager.AddMessageToConversation("c1", "off", null, "", null, null, false, (data, err) => locales["off"] = data.ContainsKey("profanityFilterLocales"));
			Sdk.RunUntil(() => locales.Count == 5);

			// The keys are the echoed text, which is the second argument, and the SortedDictionary
			// fixes their order. pt_BR gives pt, while xx_YY and the empty locale give all. With
			// filtering off, the key is left out.
			Assert.Equal("=all,device=pt,off=False,pt_BR=pt,xx_YY=all", string.Join(",", locales.Select(l => l.Key + "=" + l.Value)));
		}
	}

	[Fact]
	public void ExperimentCallsLeaveOutEmptyArgumentsAndFlattenTheAnswer()
	{
		using (GameServer server = Sdk.Start("{\"experiment.get\": {\"data\": 42}}"))
		{
			string status = null;
			string exists = null;
			WellezoExperimentManager.Singleton.GetExperimentStatus("exp", callback: (data, err) => status = data);
			WellezoExperimentManager.Singleton.ExperimentExists("exp", 3, overrideSnid: "24", callback: (data, err) => exists = data);
			WellezoExperimentManager.Singleton.LogGoal("exp", "bought", valueOfTheGoal: "12");
			// LogGoal takes no callback, so the wait also counts the server's three requests.
			Sdk.RunUntil(() => status != null && exists != null && server.Requests.Count == 3);

			List<JsonNode> calls = Sdk.DapiCalls(server);
			// Optional arguments left at their defaults are missing; clientId goes as a number and
			// overrideSnid as text.
			Assert.Equal("{\"experimentName\":\"exp\",\"clientId\":3,\"overrideSnid\":\"24\"}", calls.Single(c => (string)c["method"] == "experiment.exists")["params"].ToJsonString());
			Assert.Equal("{\"experimentName\":\"exp\"}", calls.Single(c => (string)c["method"] == "experiment.get")["params"].ToJsonString());
			Assert.Equal("{\"experimentName\":\"exp\",\"goal\":\"bought\",\"value\":\"12\"}", calls.Single(c => (string)c["method"] == "experiment.logGoal")["params"].ToJsonString());
			// The canned data 42 reaches the callback as the string "42".
			Assert.Equal("42", status);
		}
	}

	[Fact]
	public void EosAssignmentsNeedASession()
	{
		using (GameServer server = Sdk.Start("{\"POST /optimize/v3/assignments\": {\"status\": 200, \"body\": {\"assignments\": [1]}}}", signedIn: false))
		{
			WellezoHttpCall call = DRAVALINComponent.Singleton.gameObject.AddComponent<WellezoHttpCall>();
			List<Dictionary<string, object>> experiments = new List<Dictionary<string, object>> { DapiClientV2.ParamsToHash("expId", 5) };
			// The Sdk was started with signedIn false, so there is no user session yet and
			// GetAssignments returns false. Assert.Single below shows that nothing was sent.
			Assert.False(WellezoEosManager.GetAssignments(call, experiments));

			DapiClientV2.Singleton.SetToUserContext(Sdk.Session(ZDKSNID.Facebook));
			string answer = null;
			// After SetToUserContext the same call goes out, and the callback gets the raw,
			// unparsed body text.
			Assert.True(WellezoEosManager.GetAssignments(call, experiments, new Dictionary<string, string> { { "level", "3" } }, r => answer = r.response.Text));
			Sdk.RunUntil(() => answer != null);

			GameServer.Seen seen = Assert.Single(server.Requests);
			Assert.Equal("Token tok", seen.Headers["Authorization"]);
			Assert.Equal("p1001", (string)seen.Json["playerId"]);
			Assert.Equal(1001, (long)seen.Json["zid"]);
			Assert.Equal("3", (string)seen.Json["attributes"]["level"]);
			Assert.Equal("{\"assignments\":[1]}", answer);
		}
	}
}
