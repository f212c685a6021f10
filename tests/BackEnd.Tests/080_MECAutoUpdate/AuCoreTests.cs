using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.Notifications;
using LANDETRO.Common.AutoUpdate.Base;
using MimeKit;
using Xunit;

namespace BackEnd.Tests.AutoUpdate
{
	/// <summary>
	/// The auto-update core as the driver (105) runs it for one engine: created by assembly name, handed the driver's
	/// parameter table, under the service's own settings (bin/MEC.AutoUpdate.AuSvc.exe.config) with the licence (041) and
	/// notification (019) plug-ins that they name. The licence step reaches the licence stand-in, which refuses every key, so
	/// nothing may be fetched from the update location, the download ends in the invalid-key state, the notification services
	/// start and the administrator is mailed the download error through the shipped template auerrordownload.
	/// </summary>
	public class AuCoreTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "aucore" + Guid.NewGuid().ToString("N")) + "/";
		readonly AppDomain domain;

		public AuCoreTests()
		{
			domain = CreateDomain(true);
		}

		AppDomain CreateDomain(bool licencePlugin)
		{
			// the service's own settings, its relative folders resolved in bin/ where it runs; mail goes into the test's pickup
			Directory.CreateDirectory(dir);
			string bin = Path.Combine(AttendantServiceTests.Root, "bin");
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(bin, "MEC.AutoUpdate.AuSvc.exe.config"));
			foreach (XmlElement add in config.SelectNodes("/configuration/appSettings/add").Cast<XmlElement>().ToList())
			{
				if (add.GetAttribute("key") == "AuLicensePlugin" && !licencePlugin)
					add.ParentNode.RemoveChild(add);
				else if (add.GetAttribute("key") == "PickupDirectoryPath")
					add.SetAttribute("value", dir + "pickup");
				else if (add.GetAttribute("value").StartsWith("."))
					add.SetAttribute("value", Path.GetFullPath(Path.Combine(bin, add.GetAttribute("value"))));
			}
			config.Save(dir + "app.config");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + "app.config";
			return AppDomain.CreateDomain("aucore", null, setup);
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
			Directory.Delete(dir, true);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]   // no licence plug-in set: no licence either
		public void WithTheKeyRefused_NothingIsFetched_AndTheDownloadErrorIsMailed(bool licencePlugin)
		{
			AppDomain domain = licencePlugin ? this.domain : CreateDomain(false);
			int port = NotificationServicesTests.FreePort();
			int requests = 0;
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add("http://127.0.0.1:" + port + "/");
				server.Start();
				server.BeginGetContext(delegate(IAsyncResult ar)
				{
					try { server.EndGetContext(ar); requests++; }
					catch (Exception) { }   // the listener closed
				}, null);

				CoreRunner runner = (CoreRunner)domain.CreateInstanceAndUnwrap(typeof(CoreRunner).Assembly.FullName, typeof(CoreRunner).FullName);
				string outcome = runner.Update("http://127.0.0.1:" + port + "/", dir + "updater");

				Assert.StartsWith("DOWNLOADUNSUCCESSFUL_KEYINVALID AU_UPDATE_FAILED", outcome);
				Assert.Contains("Notification services initializing...ok", outcome);
				if (licencePlugin)
					Assert.Contains("Failed to decode license key for product: 91", outcome);
			}
			if (!licencePlugin)
				AppDomain.Unload(domain);
			Assert.Equal(0, requests);
			string[] mails = Directory.GetFiles(dir + "pickup");
			Assert.Single(mails);
			using (FileStream fs = File.OpenRead(mails[0]))
				Assert.EndsWith("] EED Engine: update download failed", MimeMessage.Load(fs).Subject);
		}
	}

	/// <summary>Runs in the domain with the service's settings: the driver's calls into the core.</summary>
	public class CoreRunner : MarshalByRefObject
	{
		public string Update(string remotePath, string workingDirectory)
		{
			StringWriter trace = new StringWriter();
			Trace.Listeners.Add(new TextWriterTraceListener(trace));
			IAUCore core = (IAUCore)Activator.CreateInstance("landetro.common.autoupdate.aucore", "LANDETRO.Common.AutoUpdate.AuCore").Unwrap();
			core.Init();
			Hashtable parm = new Hashtable();
			parm["ENGINEID"] = "EED";
			parm["MSECPROPERTY_PRODUCTID"] = 91;
			parm["MAXTRIES"] = 3;
			parm["REMOTEPATH"] = remotePath;
			parm["USER"] = "";
			parm["PASSWORD"] = "";
			parm["WORKINGDIRECTORYBASE"] = workingDirectory;
			parm["MSECPROPERTY_COMPONENTID"] = "EED";
			parm["MSECPROPERTY_DISPLAYNAME"] = "EED Engine";
			parm["BASENAME"] = "eed";
			parm["MSECPROPERTY_ENGINEFLAG"] = 0;
			parm["CHECKUPDATES"] = false;
			parm["MSECPROPERTY_NOTIFYONSUCCESS"] = true;
			parm["LICENSEKEY"] = "ANY-LICENCE-KEY";
			parm["ADMINISTRATOREMAIL"] = "admin@example.com";
			parm["MSECPROPERTY_SALESEMAIL"] = "sales@contoso.example";
			parm["MSECPROPERTY_PRODUCTSHORTNAME"] = "MailGuard";
			core.DoUpdate(ref parm);
			core.Uninit();
			return parm["DOWNLOADFINALSTATE"] + " " + parm["UPDATEFINALSTATE"] + "\n" + trace;
		}
	}
}
