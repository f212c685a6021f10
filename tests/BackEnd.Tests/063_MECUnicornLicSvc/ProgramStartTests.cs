using System;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.RemotingHost;
using MEC.UnicornLicSvc.Base;
using UnicornAuthorization.Models;
using UnicornAuthorization.Providers;
using Xunit;

namespace BackEnd.Tests.MECUnicornLicSvc
{
	/// <summary>Runs alone: the program from the checkout (ports 8013 and 49000, bin/CSettings.xml) and the customer file.</summary>
	[CollectionDefinition("Program start", DisableParallelization = true)]
	public class ProgramStartCollection
	{
	}

	/// <summary>
	/// The licence sync plug-in as the README starts the program: beside the remoting host in one process, both over
	/// the host's config, whose client rows lead 063 to the back end that 073 publishes. The accounts service is the
	/// vendor's and is not here: nothing listens at the address the process variable names.
	/// </summary>
	[Collection("Program start")]
	public class ProgramStartTests
	{
		[Fact]
		public void StartsBesideTheRemotingHost_AndWithoutTheAccountsServiceTheSyncIsRefused()
		{
			Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", "http://127.0.0.1:" + RemotingHostFixture.FreePort() + "/");   // inherited by the program
			try
			{
				// signed in earlier (the customer file the licensing page writes), with a token that has not expired
				new CustomerInformationProvider { AuthorizationResult = new AuthorizationResult { Username = "admin@example.com",
					AuthorizationToken = "token", RefreshToken = "refresh", ExpiresUTC = DateTime.UtcNow.AddDays(1) } }.Save();

				string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "GetCurrentLicensesAsync");

				Assert.Contains("Remoting Plugin: PublishComponents. Published:ConfigurationServices", output);
				Assert.Contains("Message id:1006 : Plugin MEC.UnicornLicSvc.UnicornLicSvc started.", output);
				Assert.Contains("UnicornLicSvc: GetCurrentLicensesAsync Request failed(0)", output);
				Assert.Contains("UnicornLicSvc: GetAvailableLicenses Request failed.", output);
				Assert.DoesNotContain("ValidateKey", output);   // no key is offered to the licence component
				Assert.DoesNotContain("UnicornLicSvc: exception", output);
			}
			finally
			{
				UnicornLicSvcBase.desyncUnicorn();
				Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", null);
			}
		}
	}
}
