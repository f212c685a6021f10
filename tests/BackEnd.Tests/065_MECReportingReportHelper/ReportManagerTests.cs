using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using BackEnd.Tests.RemotingHost;
using MEC.Reporting.Base;
using Xunit;

namespace BackEnd.Tests.ReportManager
{
	/// <summary>The report manager (065) as the remoting host publishes it from RSettings.xml, called through IReporting as the reporting pages call it.</summary>
	[Collection("Remoting host")]
	public class ReportManagerTests
	{
		readonly RemotingHostFixture fx;

		public ReportManagerTests(RemotingHostFixture fx)
		{
			this.fx = fx;
		}

		[Fact]
		public void CustomReportSavedIsListedAndDeleted()
		{
			IReporting reporting = fx.Get<IReporting>("ReportManager");
			CustomReport report = new CustomReport { Name = "Weekly traffic " + Guid.NewGuid().ToString("N"), Recipient = "admin@corp.test" };
			try
			{
				Assert.True(reporting.AddCustomReport(report));
				Assert.Contains(reporting.GetCustomReports(), r => r.Name == report.Name && r.Id == report.Id);
				Assert.Equal(report.Name, reporting.GetCustomReport(report.Id.ToString()).Name);
			}
			finally
			{
				Assert.True(reporting.DeleteCustomReport(report.Id.ToString()));
			}
			Assert.DoesNotContain(reporting.GetCustomReports(), r => r.Name == report.Name);
		}

		[Fact]
		public void ReportingServersAreReadWithoutLeavingTheReportingDatabaseAttached()
		{
			// the reporting store of the host's settings (config.mdb dledb: Data/REPORTS.FDB); an attachment left open is
			// detached at exit by fb_shutdown on the main thread, where the engine spun and Enter did not end the program
			Directory.CreateDirectory(fx.Dir + "Data");
			FbConnection.CreateDatabase(new FbConnectionStringBuilder { Database = fx.Dir + "Data/REPORTS.FDB", UserID = "SYSDBA", Password = "masterkey", ServerType = FbServerType.Embedded, Pooling = false }.ToString());
			fx.Get<IReporting>("ReportManager").GetReportingServers();
			string pid = Directory.GetDirectories("/proc").Select(Path.GetFileName).First(p => { try { return File.ReadAllText("/proc/" + p + "/cmdline").Contains(fx.Dir + "bin/ML.Remoting.exe"); } catch (IOException) { return false; } catch (UnauthorizedAccessException) { return false; } });
			using (Process ls = Process.Start(new ProcessStartInfo("ls", "-l /proc/" + pid + "/fd") { UseShellExecute = false, RedirectStandardOutput = true }))
				Assert.DoesNotContain("REPORTS.FDB", ls.StandardOutput.ReadToEnd());
		}
	}
}
