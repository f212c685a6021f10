using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using BackEnd.Tests.MECUnicornLicSvc;
using MailEssentials.ControlLists.GBL;
using MailEssentials.ControlLists.GWL;
using MEC.Configuration.Base.ControlLists;
using Microsoft.Owin.Hosting;
using Xunit;

namespace BackEnd.Tests.SmtpWebHookApi
{
	/// <summary>The web hook program's start (111 Program.Main) in a domain of its own: its config, then the OWIN self-host.</summary>
	public class WebHookRunner : MarshalByRefObject
	{
		IDisposable app;

		public void Start(string baseAddress)
		{
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			// the scan engine stand-in is in the product's bin/, beside the hook, not in the tests' folder
			AppDomain.CurrentDomain.AssemblyResolve += (o, e) => e.Name.StartsWith("GFISCANSLib,")
				? System.Reflection.Assembly.LoadFrom(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "GFISCANSLib.dll")) : null;
			app = WebApp.Start<smtpWebHookApi.Startup>(baseAddress);
		}

		public void Stop() { app.Dispose(); }
	}

	/// <summary>
	/// The relay's question to the web hook: the back end (published on a port of 127.0.0.1) gives the relay's
	/// smtprelay.ini, whose routed domain (example.test) makes the direction; inbound mail meets the global lists.
	/// </summary>
	public class ScanEmailTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "webhook-" + Guid.NewGuid().ToString("N")) + "/";
		readonly List<AppDomain> domains = new List<AppDomain>();
		PublishedBackEnd backEnd;
		WebHookRunner hook;

		public ScanEmailTests()
		{
			Directory.CreateDirectory(dir + "smtprelay");
			File.WriteAllText(dir + "smtprelay/smtprelay.ini", "listen = 127.0.0.1:2525\nremotes = smtp://mail.example.test:25?recipient=example.test\n");
			BackEnd.Tests.RemotingHost.RemotingHostFixture.LayDatabases(dir); // the scan engine reads the local domains of the suite's configuration
			string lists = dir + "Antispam/Data";
			using (CGBL_DBHandler blocklist = new CGBL_DBHandler())
				Assert.True(blocklist.Init(lists) && blocklist.AddOrUpdate(new GlobalBlacklist("bad.test", (EmailType)5, "test")));
			using (CGWL_DBHandler whitelist = new CGWL_DBHandler())
				Assert.True(whitelist.Init(lists) && whitelist.AddOrUpdate(new GlobalWhitelist("friend@good.test", (EmailType)3, "test")));
		}

		public void Dispose()
		{
			try
			{
				if (hook != null)
					hook.Stop();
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
			File.WriteAllText(dir + name + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>" + config + "</configuration>");
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = dir + name + ".config" };
			AppDomain domain = AppDomain.CreateDomain(name, null, setup);
			domains.Add(domain);
			return domain;
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Post(string url, string json, out int status)
		{
			using (WebClient client = new WebClient())
			{
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				try
				{
					string body = client.UploadString(url, json);
					status = 200;
					return body;
				}
				catch (WebException ex)
				{
					HttpWebResponse response = (HttpWebResponse)ex.Response;
					status = (int)response.StatusCode;
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
						return reader.ReadToEnd();
				}
			}
		}

		/// <summary>Publishes the back end and starts the web hook (its scan engine's queues in dir/MiddleQueue); answers the scan URL.</summary>
		string StartHook()
		{
			int port = FreePort();
			backEnd = (PublishedBackEnd)NewDomain("backend", "<appSettings><add key=\"DbPath\" value=\"" + dir + "config.mdb\" /><add key=\"ProductPath\" value=\"" + dir + "\" /></appSettings>")
				.CreateInstanceAndUnwrap(typeof(PublishedBackEnd).Assembly.FullName, typeof(PublishedBackEnd).FullName);
			backEnd.Publish(dir, port);
			string address = "http://127.0.0.1:" + FreePort() + "/";
			hook = (WebHookRunner)NewDomain("webhook", "<appSettings><add key=\"SuitePath\" value=\"" + dir + "\" /><add key=\"MalwareMiddleQueuePath\" value=\"" + dir + "MiddleQueue\" /></appSettings>" +
				"<system.runtime.remoting><application><client><wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"tcp://127.0.0.1:" + port + "/RemotingHelper\" />" +
				"</client></application></system.runtime.remoting>")
				.CreateInstanceAndUnwrap(typeof(WebHookRunner).Assembly.FullName, typeof(WebHookRunner).FullName);
			hook.Start(address);
			return address + "api/email/scan";
		}

		[Fact]
		public void Scan_BlockedSenderIsRefused_WhitelistedIsAccepted_UnknownDirectionIs400()
		{
			string scan = StartHook();
			int status;

			string blocked = Post(scan, "{\"Sender\":\"spam@bad.test\",\"Recipients\":[\"ann@example.test\"],\"EmlFilePath\":null}", out status);
			Assert.Equal(200, status);
			Assert.Contains("\"IsRejected\":true", blocked);
			Assert.Contains("\"SmtpCode\":550", blocked);

			string allowed = Post(scan, "{\"Sender\":\"friend@good.test\",\"Recipients\":[\"ann@example.test\"],\"EmlFilePath\":null}", out status);
			Assert.Equal(200, status);
			Assert.Contains("\"IsRejected\":false", allowed);
			Assert.Contains("\"IsWhitelisted\":true", allowed);
			Assert.Contains("\"SmtpCode\":250", allowed);

			// Outbound mail (sender in the routed domain) does not meet the inbound lists.
			string outbound = Post(scan, "{\"Sender\":\"ann@example.test\",\"Recipients\":[\"x@bad.test\"],\"EmlFilePath\":null}", out status);
			Assert.Contains("\"IsRejected\":false", outbound);

			Post(scan, "{\"Sender\":\"someone@else.test\",\"Recipients\":[\"bob@other.test\"],\"EmlFilePath\":null}", out status);
			Assert.Equal(400, status);
		}

		[Fact]
		public void Scan_TheScanEngineRefusesEicar_AcceptsACleanMessage()
		{
			string scan = StartHook();
			File.WriteAllText(dir + "eicar.eml", "From: x@sender.test\r\nSubject: test\r\n\r\nX5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*\r\n");
			File.WriteAllText(dir + "clean.eml", "From: x@sender.test\r\nSubject: test\r\n\r\nHello\r\n");
			int status;

			string infected = Post(scan, "{\"Sender\":\"x@sender.test\",\"Recipients\":[\"ann@example.test\"],\"EmlFilePath\":\"" + dir + "eicar.eml\"}", out status);
			Assert.Contains("\"IsRejected\":true", infected);
			Assert.Contains("\"SmtpMessage\":\"550 5.7.1 Message quarantined\"", infected);
			string clean = Post(scan, "{\"Sender\":\"x@sender.test\",\"Recipients\":[\"ann@example.test\"],\"EmlFilePath\":\"" + dir + "clean.eml\"}", out status);
			Assert.Contains("\"IsRejected\":false", clean);
			Assert.Contains("\"SmtpCode\":250", clean);
			Assert.Single(Directory.GetFiles(dir + "MiddleQueue/midlayerqueue")); // the infected one went to the quarantine queue
		}
	}
}
