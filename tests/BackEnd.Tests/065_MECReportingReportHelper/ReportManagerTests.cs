using System;
using System.Linq;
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
	}
}
