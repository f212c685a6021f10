using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.LicSvc
{
	/// <summary>
	/// The licence watchdog as the README starts the program: listed after the remoting host, it reads the sales and
	/// product rules from the registry rules database, the serial key through ConfigurationService (empty as setup lays it),
	/// and checks the licence at once. The licence component is created with the product type of the host config and the
	/// product id that setup.sh writes; the licence stand-in refuses the key, which the watchdog logs, and the host keeps running.
	/// </summary>
	[Collection("Program start")]
	public class LicSvcTests
	{
		[Fact]
		public void ChecksTheLicenceAtStart_AndTheLicenceCheckRefusesTheKey()
		{
			string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "LicSvc: Invalid license key");

			Assert.Contains("Message id:1006 : Plugin MEC.LicSvc.LicSvc started.", output);
			Assert.Contains("LicSvc: Product name short: MailGuard", output);
			Assert.Contains("LicSvc: CheckLicense()", output);
			Assert.Contains("RC Remote: Client connected. Key passed", output);
			Assert.Contains("LicSvc: Invalid license key", output);
			Assert.DoesNotContain("message id:9902", output);
			Assert.Contains("LicSvc: Stop requested", output);
		}
	}
}
