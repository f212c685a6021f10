using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.LicSvc
{
	/// <summary>
	/// The licence watchdog as the README starts the program: listed after the remoting host, it reads the sales and
	/// product rules from the registry rules database, the serial key through ConfigurationService (Jet: empty here),
	/// and checks the licence at once. The licence component cannot be created without the product type, so the check
	/// ends in the licence error that the host logs, and the host keeps running.
	/// </summary>
	[Collection("Program start")]
	public class LicSvcTests
	{
		[Fact]
		public void ChecksTheLicenceAtStart_AndReportsThatItCannotBeRead()
		{
			string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "Plugin licsvc reported an error");

			Assert.Contains("Message id:1006 : Plugin MEC.LicSvc.LicSvc started.", output);
			Assert.Contains("LicSvc: Product name short: MailGuard", output);
			Assert.Contains("LicSvc: CheckLicense()", output);
			Assert.Contains("Warning message id:9902 : Plugin licsvc reported an error: The licence information could not be read.", output);
			Assert.DoesNotContain("Invalid license key", output);
			Assert.Contains("LicSvc: Stop requested", output);
		}
	}
}
