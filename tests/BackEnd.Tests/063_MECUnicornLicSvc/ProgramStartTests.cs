using System;
using System.Threading.Tasks;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.UnicornAuth;
using MEC.UnicornLicSvc.Base;
using Newtonsoft.Json.Linq;
using UnicornAuthorization;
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
	/// the host's config, whose client rows lead 063 to the back end that 073 publishes. The accounts service is local.
	/// </summary>
	[Collection("Program start")]
	public class ProgramStartTests
	{
		[Fact]
		public async Task StartsBesideTheRemotingHost_AndHandsTheAccountsKeyToTheBackEnd_WhichRefusesIt()
		{
			using (FakeAccountsService service = new FakeAccountsService())
			{
				service.Licenses.Add(new JObject { ["ProductKey"] = "NEW-KEY", ["Seats1"] = 50, ["IsTrial"] = false, ["IsExpired"] = false });
				Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", service.BaseUrl);   // inherited by the program
				try
				{
					CustomerInformationProvider customer;
					AuthorizationClient client;
					UnicornLicSvcBase.InitializeUnicornAPI(out customer, out client, service.Username);
					Assert.True(await UnicornLicSvcBase.CreateOrReAuthorizeUnicornLicense(service.Username, service.Password, customer, client, 5000, "test"));

					string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "ValidateKey");

					Assert.Contains("Remoting Plugin: PublishComponents. Published:ConfigurationServices", output);
					Assert.Contains("Message id:1006 : Plugin MEC.UnicornLicSvc.UnicornLicSvc started.", output);
					// 073's side of 063's remote call: the licence component refuses the key.
					Assert.Contains("RemotingHelper: ERROR: ValidateKey: FailedToCreateRegCount", output);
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
}
