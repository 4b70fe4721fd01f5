// Stand-in for the game's servers (DAPI, guilds, auction market, messaging, localization, EOS): answers from a replies file, else echoes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class GameServer : IDisposable
{
	/// <summary>
	/// A request as the server saw it.
	/// </summary>
	public class Seen
	{
		public string Method;
		public string Path;
		public string Query;
		public Dictionary<string, string> Headers;
		public string Body;

		public JsonNode Json
		{
			get { return string.IsNullOrEmpty(Body) ? null : JsonNode.Parse(Body); }
		}
	}

	private readonly HttpListener mListener = new HttpListener();
	private readonly List<Seen> mRequests = new List<Seen>();

	/// <summary>
	/// Answers by DAPI method name, or by "VERB /path" for other requests.
	/// </summary>
	public readonly Dictionary<string, JsonNode> Replies = new Dictionary<string, JsonNode>();

	public GameServer(int port, string repliesJson)
	{
		if (!string.IsNullOrEmpty(repliesJson))
		{
			foreach (KeyValuePair<string, JsonNode> reply in JsonNode.Parse(repliesJson).AsObject())
			{
				Replies[reply.Key] = reply.Value;
			}
		}
		mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		mListener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public List<Seen> Requests
	{
		get { lock (mRequests) { return mRequests.ToList(); } }
	}

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
		string replies = args.Length > 1 ? File.ReadAllText(args[1]) : null;
		using (new GameServer(port, replies))
		{
			Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}

	public void Dispose()
	{
		mListener.Close();
	}

	private void Serve()
	{
		while (mListener.IsListening)
		{
			try
			{
				Answer(mListener.GetContext());
			}
			catch (Exception)
			{
			}
		}
	}

	private void Answer(HttpListenerContext context)
	{
		Seen seen = new Seen();
		seen.Method = context.Request.HttpMethod;
		seen.Path = context.Request.Url.AbsolutePath;
		seen.Query = context.Request.Url.Query;
		seen.Headers = context.Request.Headers.AllKeys.ToDictionary(k => k, k => context.Request.Headers[k]);
		using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
		{
			seen.Body = reader.ReadToEnd();
		}
		Console.WriteLine(seen.Method + " " + seen.Path + seen.Query + " " + seen.Body);

		int status = 200;
		string body;
		try
		{
			body = seen.Method == "POST" && seen.Path == "/" ? AnswerBatch(seen) : AnswerRest(seen, out status);
		}
		catch (Exception e)
		{
			status = 400;
			body = "{\"error\": " + JsonValue.Create(e.Message).ToJsonString() + "}";
		}
		byte[] bytes = Encoding.UTF8.GetBytes(body);
		context.Response.StatusCode = status;
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
		// A request counts as seen once it is answered, so a test that ends on it leaves no answer in flight.
		lock (mRequests)
		{
			mRequests.Add(seen);
		}
	}

	private JsonNode Reply(string key)
	{
		JsonNode reply;
		lock (Replies)
		{
			return Replies.TryGetValue(key, out reply) && reply != null ? reply.DeepClone() : null;
		}
	}

	private string AnswerBatch(Seen seen)
	{
		JsonArray results = new JsonArray();
		foreach (JsonNode call in seen.Json["calls"].AsArray())
		{
			JsonNode result = Reply((string)call["method"]);
			results.Add(result ?? new JsonObject { ["data"] = call["params"] == null ? null : call["params"].DeepClone() });
		}
		return new JsonObject { ["calls"] = results }.ToJsonString();
	}

	private string AnswerRest(Seen seen, out int status)
	{
		JsonNode reply = Reply(seen.Method + " " + seen.Path);
		if (reply == null)
		{
			status = 200;
			return new JsonObject { ["status"] = "success", ["data"] = seen.Json }.ToJsonString();
		}
		status = (int)reply["status"];
		JsonNode body = reply["body"];
		return body == null ? "" : body.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)body : body.ToJsonString();
	}
}
