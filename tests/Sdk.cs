using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Legacy.Wellezo.Dravalin;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's side of an SDK test: a DRAVALIN subclass, the stand-in server in-process, and frames run until an answer has come.
/// </summary>
public static class Sdk
{
	public class TestDravalin : DRAVALIN
	{
		public static TestDravalin Created;

		public TestDravalin(DRAVALINComponent component, Dictionary<string, object> config) : base(component, config)
		{
			Created = this;
		}
	}

	public static readonly Dictionary<string, object> Config = new Dictionary<string, object> { { "game", "test" } };

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Starts the system and a server with these replies, and signs a player in unless told not to.
	/// </summary>
	public static GameServer Start(string replies = null, bool signedIn = true)
	{
		int port = FreePort();
		GameServer server = new GameServer(port, replies);
		Environment.SetEnvironmentVariable("HTTP_REDIRECT", "http://127.0.0.1:" + port);
		DRAVALINComponent.Initialize(typeof(TestDravalin), Config);
		DapiClientV2.Singleton.SetToUserContext(signedIn ? Session(ZDKSNID.Facebook) : null);
		return server;
	}

	public static WellezoUsersession Session(ZDKSNID snid)
	{
		WellezoUsersession session = new WellezoUsersession(snid, WellezoConstants.AppId);
		session.Zid = 1001;
		session.PlayerId = "p1001";
		session.SessionToken = "tok";
		return session;
	}

	public static void RunUntil(Func<bool> done)
	{
		DateTime deadline = DateTime.UtcNow.AddSeconds(10);
		while (!done())
		{
			Assert.True(DateTime.UtcNow < deadline, "no answer in time");
			PlayerLoop.RunFrame();
			Thread.Sleep(2);
		}
	}

	/// <summary>
	/// The DAPI calls of the server's requests, in order.
	/// </summary>
	public static List<JsonNode> DapiCalls(GameServer server)
	{
		return server.Requests.Where(r => r.Path == "/").SelectMany(r => r.Json["calls"].AsArray()).ToList();
	}

	/// <summary>
	/// Plays the device: answers the callback key of the last bridge call to this method, as the native plugin would.
	/// </summary>
	public static void DeviceAnswers(string method, string data, string error = null)
	{
		AndroidJavaObject.JavaCall call = AndroidJavaObject.Calls.Last(c => c.Method == method);
		JsonObject message = new JsonObject { ["callbackKey"] = (string)call.Args.Last(), ["data"] = data == null ? null : JsonNode.Parse(data), ["error"] = error };
		GameObject.Find("WellezoUnityCallbacks").SendMessage("NativeCallback", message.ToJsonString());
	}
}
