using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using ML.Svc;
using UnicornAuthorization.Models;
using UnicornAuthorization.Providers;
using Xunit;

namespace BackEnd.Tests.MECUnicornLicSvc
{
	/// <summary>The attendant host's side: records what the plug-in reports.</summary>
	public class RecordingHost : MarshalByRefObject, IServiceHost
	{
		readonly List<string> lines = new List<string>();

		public string GetConfigDir() { return AppDomain.CurrentDomain.BaseDirectory; }
		public void LogEvent(string message, int eventId) { lock (lines) lines.Add(eventId + " " + message); }
		public void LogException(string source, Exception ex) { lock (lines) lines.Add("exception " + source + ": " + ex.Message); }
		public void LogException(IServicePlugin source, Exception ex) { lock (lines) lines.Add("exception: " + ex.Message); }
		public string[] Lines { get { lock (lines) return lines.ToArray(); } }
	}

	/// <summary>
	/// The remoting host's side (073 in the product), in a domain of its own: the rules database and the
	/// configuration back end published on a tcp port of 127.0.0.1, under the URIs of RSettings.xml.
	/// </summary>
	public class PublishedBackEnd : MarshalByRefObject
	{
		IChannel channel;
		MEC.Configuration.RemotingHelper helper;

		public void Publish(string dir, int port)
		{
			Hashtable props = new Hashtable();
			props["name"] = "unicorn-tests-" + port;
			props["port"] = port;
			props["bindTo"] = "127.0.0.1";
			// The tcp channel of System.Runtime.Remoting, which the test project does not reference.
			channel = (IChannel)Activator.CreateInstance(Type.GetType("System.Runtime.Remoting.Channels.Tcp.TcpChannel, System.Runtime.Remoting, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true),
				props, null, null);
			ChannelServices.RegisterChannel(channel, false);
			ConfigurationService rules = new ConfigurationService();
			Assert.True(rules.Init(dir));
			helper = new MEC.Configuration.RemotingHelper();
			Assert.True(helper.Init(dir));
			RemotingServices.Marshal(rules, "ConfigurationServices");
			RemotingServices.Marshal(helper, "RemotingHelper");
		}

		public string LicenseKey { get { return helper.GetLicenseKey(); } }
		public string Oldkey { get { return helper.Oldkey; } set { helper.Oldkey = value; } }

		public void Close()
		{
			ChannelServices.UnregisterChannel(channel);
		}
	}

	/// <summary>
	/// The licence auto-update plug-in as the attendant host runs it: in a domain of its own over the host's
	/// settings file, whose remoting client rows point at the configuration back end; the accounts API
	/// is a small HTTP server on 127.0.0.1. The licence component (stand-in) refuses every key.
	/// </summary>
	[Collection("Unicorn customer information")]
	public class UnicornLicSvcTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "unicorn-" + Guid.NewGuid().ToString("N")) + "/";
		readonly int port = FreePort();
		readonly List<AppDomain> domains = new List<AppDomain>();
		PublishedBackEnd backEnd;

		public UnicornLicSvcTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			try
			{
				if (backEnd != null)
					backEnd.Close();
				foreach (AppDomain domain in domains)
					AppDomain.Unload(domain);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		AppDomain NewDomain(string name, string config)
		{
			File.WriteAllText(dir + name + ".config", config);
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + name + ".config";
			AppDomain domain = AppDomain.CreateDomain(name, null, setup);
			domains.Add(domain);
			return domain;
		}

		/// <summary>Loads the plug-in the way the attendant host does (009: CreateInstanceFromAndUnwrap).</summary>
		IServicePlugin LoadPlugin()
		{
			AppDomain domain = NewDomain("plugin",
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><system.runtime.remoting><application><client>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"tcp://127.0.0.1:" + port + "/RemotingHelper\" />" +
				"<wellknown type=\"MEC.ConfigurationServices.ConfigurationService, MEC.ConfigurationServices\" url=\"tcp://127.0.0.1:" + port + "/ConfigurationServices\" />" +
				"</client></application></system.runtime.remoting></configuration>");
			return (IServicePlugin)domain.CreateInstanceFromAndUnwrap(
				typeof(MEC.UnicornLicSvc.UnicornLicSvc).Assembly.Location, "MEC.UnicornLicSvc.UnicornLicSvc");
		}

		void PublishBackEnd()
		{
			AppDomain domain = NewDomain("remotinghost",
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>" +
				"<add key=\"DbPath\" value=\"" + dir + "config.mdb\" /></appSettings></configuration>");
			backEnd = (PublishedBackEnd)domain.CreateInstanceAndUnwrap(typeof(PublishedBackEnd).Assembly.FullName, typeof(PublishedBackEnd).FullName);
			backEnd.Publish(dir, port);
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int p = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return p;
		}

		[Fact]
		public void Init_ReachesTheBackEndThroughTheHostsClientRows()
		{
			IServicePlugin plugin = LoadPlugin();

			Assert.True(plugin.Init(new RecordingHost()));
			Assert.Equal("MEC.UnicornLicSvc.UnicornLicSvc", plugin.GetPluginName());
		}

		[Fact]
		public void DailyCheck_OffersTheAccountsKeyToTheLicenceComponent_WhichRefusesIt_SoTheKeyStays()
		{
			// The back end's DbPath names no database here: the current key reads empty.
			PublishBackEnd();
			backEnd.Oldkey = "not asked yet";
			List<string> requests = new List<string>();
			HttpListener api = new HttpListener();
			int apiPort = FreePort();
			api.Prefixes.Add("http://127.0.0.1:" + apiPort + "/");
			api.Start();
			Thread server = new Thread(delegate ()
			{
				while (api.IsListening)
				{
					HttpListenerContext context;
					try { context = api.GetContext(); }
					catch (HttpListenerException) { return; }
					catch (ObjectDisposedException) { return; }
					using (StreamReader reader = new StreamReader(context.Request.InputStream))
						lock (requests) requests.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
					byte[] body = Encoding.UTF8.GetBytes(
						"{\"Result\":{\"IsSuccess\":true,\"Code\":0},\"Licenses\":[" +
						"{\"ProductKey\":\"TRIAL-KEY\",\"Seats1\":10,\"IsTrial\":true,\"IsExpired\":false,\"LicenseEndDate\":\"2031-01-01T00:00:00\"}," +
						"{\"ProductKey\":\"NEW-KEY\",\"Seats1\":50,\"IsTrial\":false,\"IsExpired\":false,\"LicenseEndDate\":\"2030-01-01T00:00:00\"}]}");
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			server.IsBackground = true;
			server.Start();
			Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", "http://127.0.0.1:" + apiPort + "/");
			CustomerInformationProvider customer = new CustomerInformationProvider();
			customer.AuthorizationResult = new AuthorizationResult
			{
				Username = "admin@example.test", AuthorizationToken = "token-1", RefreshToken = "refresh-1",
				TokenType = "Bearer", ExpiresUTC = DateTime.UtcNow.AddDays(1)
			};
			customer.Save();
			try
			{
				IServicePlugin plugin = LoadPlugin();
				RecordingHost host = new RecordingHost();
				Assert.True(plugin.Init(host));
				Assert.True(plugin.Start());

				// The loop sets Oldkey to the current key just before it asks the licence component.
				DateTime until = DateTime.UtcNow.AddSeconds(60);
				while (backEnd.Oldkey == "not asked yet" && DateTime.UtcNow < until)
					Thread.Sleep(100);
				plugin.Stop();

				Assert.Equal("", backEnd.Oldkey);
				// Refused, so nothing was saved: saving would have failed on the rules database and been reported.
				Assert.Equal("", backEnd.LicenseKey);
				lock (requests)
					Assert.Contains(requests, r => r.StartsWith("/api/licenses/current ") && r.Contains("token-1"));
				Assert.DoesNotContain(host.Lines, l => l.StartsWith("exception"));
				Assert.Contains("3000 Stopping Unicorn license auto-update service.", host.Lines);
			}
			finally
			{
				CustomerInformationProvider.ClearInformation();
				Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", null);
				api.Close();
			}
		}
	}
}
