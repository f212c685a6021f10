using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.Notifications;
using MEC.AutoUpdate;
using MEC.ConfigurationServices;
using Xunit;

namespace BackEnd.Tests.AutoUpdate
{
	/// <summary>
	/// The driver (105) as the dashboard calls it (UpdateComponent) in a domain with the service's settings and the rules
	/// database that setup lays: an engine's rule (id in another case than the driver's, as Jet compares it) reaches the
	/// core, which stops at its licence step; an engine without a rule takes the driver's error path.
	/// </summary>
	public class AuDriverTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "audriver" + Guid.NewGuid().ToString("N")) + "/";
		readonly AppDomain domain;

		public AuDriverTests() : this(NotificationServicesTests.FreePort())
		{
		}

		/// <summary>The domain with the core published on the given port (the dashboard's test publishes the driver there too).</summary>
		internal AuDriverTests(int port)
		{
			foreach (string engine in new[] { "Avira", "AVX", "sophos" })
			{
				Directory.CreateDirectory(dir + "updater/" + engine + "/meta");
				File.WriteAllText(dir + "updater/" + engine + "/meta/meta.xml", "<avengine><DisplayName value=\"" + engine + "\"/></avengine>");
			}
			File.Copy(Path.Combine(AttendantServiceTests.Root, "bin", "registrykey.ini"), dir + "registrykey.ini");
			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				"<add key=\"DbPath\" value=\"" + Path.Combine(AttendantServiceTests.Root, "EmailSecurity", "Data", "avapicfg.mdb") + "\"/>" +
				"<add key=\"SuitePath\" value=\"" + dir + "\"/>" +
				"<add key=\"AuLicensePlugin\" value=\"MEC.AutoUpdate.AuLicense, MEC.AutoUpdate.AuLicense\"/>" +
				"<add key=\"TempPath\" value=\"" + dir + "\"/>" +
				"</appSettings><system.runtime.remoting><application><service>" +
				"<wellknown mode=\"Singleton\" type=\"LANDETRO.Common.AutoUpdate.AuCore, landetro.common.autoupdate.aucore\" objectUri=\"AuCore\"/>" +
				"</service><channels><channel ref=\"tcp\" port=\"" + port + "\" bindTo=\"127.0.0.1\"/>" +
				"</channels></application></system.runtime.remoting></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + "app.config";
			domain = AppDomain.CreateDomain("audriver", null, setup);
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
			Directory.Delete(dir, true);
		}

		internal DriverRunner Runner()
		{
			return (DriverRunner)domain.CreateInstanceAndUnwrap(typeof(DriverRunner).Assembly.FullName, typeof(DriverRunner).FullName);
		}

		[Fact]
		public void EngineReadFromTheRulesReachesTheLicenceStep_AMissingEngineFailsToReadConfig()
		{
			DriverRunner runner = Runner();
			string log = runner.Update("AVIRA");
			Assert.True(log.StartsWith("0\n"), log);
			Assert.Contains("COMPONENTID: Avira", log);
			Assert.Contains("Not licensed: DOWNLOADUNSUCCESSFUL_KEYINVALID", log);

			log = runner.Update("NOENGINE");
			Assert.StartsWith("-1\n", log);
			Assert.Contains("error: Failed to read config", log);
			Assert.DoesNotContain("Creating core", log);
		}
	}

	/// <summary>Runs in the domain with the service's settings: the driver once the service has initialized it, and its trace.</summary>
	public class DriverRunner : MarshalByRefObject
	{
		readonly AuDriver driver = new AuDriver();

		public DriverRunner()
		{
			// the rules database as the remoting host (073) initializes it, then what the driver's Run does after its 4-minute start delay
			new ConfigurationService().Init(AttendantServiceTests.Root);
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);   // as the service (080) publishes the core
			typeof(AuDriver).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(driver, null);
		}

		/// <summary>Publishes the driver at the URI where the auto-update service (080) publishes it, keeping its trace.</summary>
		public void Publish(string uri)
		{
			Trace.Listeners.Add(new TextWriterTraceListener(log));
			RemotingServices.Marshal(driver, uri);
		}

		readonly StringWriter log = new StringWriter();

		public string Log
		{
			get { Trace.Flush(); return log.ToString(); }
		}

		public string Update(string engine)
		{
			using (StringWriter writer = new StringWriter())
			using (TextWriterTraceListener listener = new TextWriterTraceListener(writer))
			{
				Trace.Listeners.Add(listener);
				try
				{
					int result = driver.UpdateComponent(engine);
					listener.Flush();
					return result + "\n" + writer;
				}
				finally { Trace.Listeners.Remove(listener); }
			}
		}
	}
}
