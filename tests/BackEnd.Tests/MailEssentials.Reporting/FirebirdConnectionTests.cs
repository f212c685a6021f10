using System;
using System.Configuration;
using System.IO;
using MailEssentials.Reporting;
using Xunit;

namespace BackEnd.Tests.Reporting
{
	/// <summary>
	/// A domain of the back end where a part loaded System.Web (the multi-server page's WCF call does) keeps reading its own
	/// app settings after an embedded Firebird connection (the reporting store here): under Mono, a connection without an
	/// application name asked System.Web's hosting path, which put the web configuration system in place of the domain's.
	/// </summary>
	public class FirebirdConnectionTests
	{
		public class Runner : MarshalByRefObject
		{
			public string OpenStoreThenReadSetting(string db)
			{
				System.Reflection.Assembly.Load("System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				ReportingDataAccessLayerFactory.UsingFirebird(db).InitializeBackend();
				return ConfigurationManager.AppSettings["ProductPath"];
			}
		}

		[Fact]
		public void AppSettingsStayTheDomainsAfterAnEmbeddedConnectionWithSystemWebLoaded()
		{
			string dir = Path.Combine(Path.GetTempPath(), "fbweb" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(dir);
			File.WriteAllText(dir + "d.config", "<configuration><appSettings><add key=\"ProductPath\" value=\"kept\" /></appSettings></configuration>");
			AppDomain domain = AppDomain.CreateDomain("fbweb", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = dir + "d.config" });
			try
			{
				Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
				Assert.Equal("kept", runner.OpenStoreThenReadSetting(dir + "REPORTS.FDB"));
			}
			finally
			{
				AppDomain.Unload(domain);
				Directory.Delete(dir, true);
			}
		}
	}
}
