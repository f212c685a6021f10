using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests.UnicornAuth
{
	/// <summary>A small accounts service on 127.0.0.1 that answers the accounts API client stand-in.</summary>
	public sealed class FakeAccountsService : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Thread thread;
		public string BaseUrl { get; }
		public string Username = "admin@example.test", Password = "s3cret";
		public readonly HashSet<string> RegisteredClientIds = new HashSet<string>();
		public int RegisterCalls, RefreshCalls;
		public int RegisterFailureCode;                  // 0: normal answers
		public int ExpiresIn = 3600;
		public int DelayMs;
		public bool RefuseRefresh;
		public readonly Dictionary<string, string> UpgradeableKeys = new Dictionary<string, string>();
		public JArray Licenses = new JArray();
		readonly HashSet<string> tokens = new HashSet<string>(), refreshTokens = new HashSet<string>();
		int counter;

		public FakeAccountsService()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			BaseUrl = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true };
			thread.Start();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch { return; }
				ThreadPool.QueueUserWorkItem(_ => { try { Answer(ctx); } catch { } });   // a late answer after Dispose may fail
			}
		}

		static JObject Ok() { return new JObject { ["Result"] = new JObject { ["IsSuccess"] = true, ["Code"] = 0, ["Message"] = "OK" } }; }
		static JObject Fail(int code, string msg) { return new JObject { ["Result"] = new JObject { ["IsSuccess"] = false, ["Code"] = code, ["Message"] = msg } }; }

		JObject Tokens()
		{
			int n = Interlocked.Increment(ref counter);
			string t = "token-" + n, r = "refresh-" + n;
			lock (tokens) { tokens.Add(t); refreshTokens.Add(r); }
			JObject o = Ok();
			o["AuthorizationToken"] = t; o["TokenType"] = "Bearer"; o["ExpiresIn"] = ExpiresIn; o["RefreshToken"] = r;
			return o;
		}

		bool TokenValid(JObject req) { lock (tokens) return tokens.Contains((string)req["AuthorizationToken"]); }

		void Answer(HttpListenerContext ctx)
		{
			if (DelayMs > 0) Thread.Sleep(DelayMs);
			JObject req = JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd());
			int status = 200;
			JObject resp;
			bool userOk = (string)req["Username"] == Username && (string)req["Password"] == Password;
			switch (ctx.Request.Url.AbsolutePath)
			{
				case "/api/products/register":
					Interlocked.Increment(ref RegisterCalls);
					if (RegisterFailureCode != 0) resp = Fail(RegisterFailureCode, "refused");
					else if (!userOk) resp = Fail(-401, "Unauthorized");
					else if (!RegisteredClientIds.Add((string)req["ClientId"])) resp = Fail(-60110, "Client ID already exists");
					else resp = Ok();
					break;
				case "/api/authorize":
					if (userOk && RegisteredClientIds.Contains((string)req["ClientId"])) resp = Tokens();
					else { status = 401; resp = null; }
					break;
				case "/api/authorize/refresh":
					Interlocked.Increment(ref RefreshCalls);
					bool known; lock (tokens) known = refreshTokens.Remove((string)req["RefreshToken"]);
					resp = known && !RefuseRefresh && RegisteredClientIds.Contains((string)req["ClientId"]) ? Tokens() : Fail(-401, "Invalid refresh token");
					break;
				case "/api/licenses/current":
					if (TokenValid(req)) { resp = Ok(); resp["Licenses"] = Licenses; }
					else resp = Fail(-401, "Unauthorized");
					break;
				case "/api/licenses/free-upgrade/verify":
					resp = TokenValid(req) && UpgradeableKeys.ContainsKey((string)req["ProductKey"]) ? Ok() : Fail(-70001, "Not upgradeable");
					break;
				case "/api/licenses/free-upgrade":
					string newKey;
					if (TokenValid(req) && UpgradeableKeys.TryGetValue((string)req["ProductKey"], out newKey)) { resp = Ok(); resp["ProductKey"] = newKey; }
					else resp = Fail(-70001, "Not upgradeable");
					break;
				default:
					status = 404; resp = null; break;
			}
			ctx.Response.StatusCode = status;
			if (resp != null)
			{
				byte[] b = Encoding.UTF8.GetBytes(resp.ToString());
				ctx.Response.ContentType = "application/json";
				ctx.Response.OutputStream.Write(b, 0, b.Length);
			}
			ctx.Response.Close();
		}

		public void Dispose()
		{
			try { listener.Stop(); listener.Close(); } catch { }
		}
	}
}
