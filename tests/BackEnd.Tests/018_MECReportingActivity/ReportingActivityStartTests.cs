using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.ReportingActivity
{
	/// <summary>
	/// The reporting activity as the README starts the program: enabled in ASettings.xml, it reads its reporting
	/// settings from the configuration databases that setup lays (a fresh install: off, Firebird Data/REPORTS.FDB),
	/// applies them and waits on its MiddleMan queue.
	/// </summary>
	[Collection("Program start")]
	public class ReportingActivityStartTests
	{
		[Fact]
		public void StartsWithTheHost_AfterReadingItsSettings()
		{
			string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "Plugin ReportingActivity started.");

			Assert.Contains("ReportingConfiguration: INFO: Using Firebird Factory [Data/REPORTS.FDB]", output);
			Assert.Contains("ReportingActivity: INFO: ApplyConfiguration() <<", output);
			Assert.Contains("Message id:1006 : Plugin ReportingActivity started.", output);
		}
	}
}
