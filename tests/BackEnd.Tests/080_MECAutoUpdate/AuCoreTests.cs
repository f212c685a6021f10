using System;
using System.Collections;
using System.IO;
using System.Net;
using BackEnd.Tests.Notifications;
using LANDETRO.Common.AutoUpdate.Base;
using MimeKit;
using Xunit;

namespace BackEnd.Tests.AutoUpdate
{
	/// <summary>
	/// The auto-update core as the driver (105) runs it for one engine: created by assembly name, handed the driver's
	/// parameter table, with the licence (041) and notification (019) plug-ins that the service's config names. The
	/// licence stand-in refuses every key, so nothing may be fetched from the update location, the download ends in
	/// the invalid-key state and the administrator is mailed the download error.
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
			Directory.CreateDirectory(dir + "Templates/auerrordownload");
			Directory.CreateDirectory(dir + "temp");
			File.WriteAllText(dir + "Templates/auerrordownload/subject.txt", "[ENGINE] update failed on [SERVERNAME]");
			File.WriteAllText(dir + "Templates/auerrordownload/text.txt", "Error: [UPDATERERROR]");
			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				(licencePlugin ? "<add key=\"AuLicensePlugin\" value=\"MEC.AutoUpdate.AuLicense, MEC.AutoUpdate.AuLicense\"/>" : "") +
				"<add key=\"AuNotifyPlugin\" value=\"MEC.AutoUpdate.AuNotify, MEC.AutoUpdate.AuNotify\"/>" +
				"<add key=\"ProductPath\" value=\"" + dir + "\"/>" +
				"<add key=\"SettingsDir\" value=\"" + dir + "\"/>" +
				"<add key=\"TemplatePath\" value=\"" + dir + "Templates\"/>" +
				"<add key=\"TempPath\" value=\"" + dir + "temp\"/>" +
				"<add key=\"PickupDirectoryPath\" value=\"" + dir + "pickup\"/>" +
				"<add key=\"ModExch\" value=\"3\"/>" +
				"</appSettings><system.runtime.remoting><application><channels>" +
				"<channel ref=\"tcp\" name=\"notify-server\" port=\"" + NotificationServicesTests.FreePort() + "\" bindTo=\"127.0.0.1\"/>" +
				"</channels></application></system.runtime.remoting></configuration>");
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

				Assert.Equal("DOWNLOADUNSUCCESSFUL_KEYINVALID AU_UPDATE_FAILED", outcome);
			}
			if (!licencePlugin)
				AppDomain.Unload(domain);
			Assert.Equal(0, requests);
			string[] mails = Directory.GetFiles(dir + "pickup");
			Assert.Single(mails);
			using (FileStream fs = File.OpenRead(mails[0]))
				Assert.StartsWith("EED Engine update failed on ", MimeMessage.Load(fs).Subject);
		}
	}

	/// <summary>Runs in the domain with the service's settings: the driver's calls into the core.</summary>
	public class CoreRunner : MarshalByRefObject
	{
		public string Update(string remotePath, string workingDirectory)
		{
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
			return parm["DOWNLOADFINALSTATE"] + " " + parm["UPDATEFINALSTATE"];
		}
	}
}
