using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MEC.UnicornLicSvc.Base;
using Newtonsoft.Json.Linq;
using Unicorn.AccountsApi.Client.Models;
using UnicornAuthorization;
using UnicornAuthorization.Exceptions;
using UnicornAuthorization.Models;
using UnicornAuthorization.Providers;
using Xunit;

namespace BackEnd.Tests.UnicornAuth
{
	/// <summary>
	/// The accounts sign-in and licence sync as the licence service, the installer and the licensing page call them,
	/// against a local accounts service. The customer information file lives where the program keeps it here:
	/// Mono reports Machine-scope variables as unset, so it is /LANDETRO.ME.Unicorn/toolcfg_customerinfo.xml.
	/// </summary>
	[Collection("Unicorn customer information")]   // shares the store file and the service URL variable with 063's tests
	public class UnicornLicSvcBaseTests : IDisposable
	{
		const int Timeout = 5000;
		const string Category = "UnicornLicSvcTest";
		static readonly string StoreFile = "/LANDETRO.ME.Unicorn/toolcfg_customerinfo.xml";
		readonly FakeAccountsService service = new FakeAccountsService();
		readonly byte[] savedStore;
		readonly bool folderExisted = Directory.Exists(Path.GetDirectoryName(StoreFile));

		public UnicornLicSvcBaseTests()
		{
			savedStore = File.Exists(StoreFile) ? File.ReadAllBytes(StoreFile) : null;
			UnicornLicSvcBase.desyncUnicorn();
			Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", service.BaseUrl);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", null);
			service.Dispose();
			if (savedStore != null) File.WriteAllBytes(StoreFile, savedStore);
			else UnicornLicSvcBase.desyncUnicorn();
			if (!folderExisted && Directory.Exists(Path.GetDirectoryName(StoreFile)) && Directory.GetFileSystemEntries(Path.GetDirectoryName(StoreFile)).Length == 0)
				Directory.Delete(Path.GetDirectoryName(StoreFile));
		}

		async Task<CustomerInformationProvider> SignIn(string password)
		{
			CustomerInformationProvider cip;
			AuthorizationClient client;
			UnicornLicSvcBase.InitializeUnicornAPI(out cip, out client, service.Username);
			await UnicornLicSvcBase.CreateOrReAuthorizeUnicornLicense(service.Username, password, cip, client, Timeout, Category);
			return cip;
		}

		static JObject Lic(string key, int seats, bool expired, bool trial, int startDays, int endDays)
		{
			return new JObject
			{
				["ProductKey"] = key, ["Seats1"] = seats, ["IsExpired"] = expired, ["IsTrial"] = trial,
				["LicenseStartDate"] = DateTime.Now.AddDays(startDays), ["LicenseEndDate"] = DateTime.Now.AddDays(endDays)
			};
		}

		[Fact]
		public async Task SignInRegistersAuthorizesAndKeepsTheTokensForTheLicenceService()
		{
			Assert.False(UnicornLicSvcBase.isAutoSyncUnicorn());
			CustomerInformationProvider cip = await SignIn(service.Password);

			Assert.True(File.Exists(StoreFile));
			Assert.True(UnicornLicSvcBase.isAutoSyncUnicorn());
			var stored = new CustomerInformationProvider();
			Assert.True(stored.InitializedFromFile);
			string clientId = stored.ClientIdProvider.GetClientId(service.Username);
			Assert.True(stored.ClientIdProvider.UserHasId(service.Username));
			Assert.Contains(clientId, service.RegisteredClientIds);
			Assert.Equal(service.Username, stored.AuthorizationResult.Username);
			Assert.StartsWith("token-", stored.AuthorizationResult.AuthorizationToken);
			Assert.DoesNotContain("token-", File.ReadAllText(StoreFile));   // tokens are kept protected

			// signing in again reuses the stored client id: no second registration
			await SignIn(service.Password);
			Assert.Equal(1, service.RegisterCalls);

			// after the sync is turned off, the service still knows the client id: sign-in goes on
			UnicornLicSvcBase.desyncUnicorn();
			Assert.False(UnicornLicSvcBase.isAutoSyncUnicorn());
			await SignIn(service.Password);
			Assert.Equal(2, service.RegisterCalls);
			Assert.True(UnicornLicSvcBase.isAutoSyncUnicorn());
		}

		[Fact]
		public async Task LicenceSyncRefreshesAnExpiredTokenAndPicksTheActiveLicence()
		{
			service.ExpiresIn = 0;
			await SignIn(service.Password);
			service.ExpiresIn = 3600;
			service.Licenses = new JArray
			{
				Lic("OLD-KEY", 10, true, false, -400, -35),
				Lic("TRIAL-KEY", 25, false, true, -10, 20),
				Lic("FULL-KEY", 50, false, false, -30, 335),
			};

			// as the licence service does it at each run
			var cip = new CustomerInformationProvider();
			string expiredToken = cip.AuthorizationResult.AuthorizationToken;
			var client = new AuthorizationClient(cip.ClientIdProvider.GetClientId(cip.AuthorizationResult.Username));
			Assert.True(await UnicornLicSvcBase.ValidateAuthorizationToken(cip, client, Timeout, Category));
			Assert.Equal(1, service.RefreshCalls);
			Assert.NotEqual(expiredToken, new CustomerInformationProvider().AuthorizationResult.AuthorizationToken);

			List<License> licenses = await UnicornLicSvcBase.GetAvailableLicenses(cip, client, Timeout, Category);
			Assert.Equal(3, licenses.Count);
			License chosen = UnicornLicSvcBase.SelectLicenseProcessRules(licenses);
			Assert.Equal("FULL-KEY", chosen.ProductKey);
			Assert.Equal(50, chosen.Seats1);
		}

		[Fact]
		public async Task RefusedRefreshMeansReauthorizationIsNeeded()
		{
			service.ExpiresIn = 0;
			CustomerInformationProvider cip = await SignIn(service.Password);
			service.RefuseRefresh = true;
			var client = new AuthorizationClient(cip.ClientIdProvider.GetClientId(service.Username));
			Assert.False(await UnicornLicSvcBase.ValidateAuthorizationToken(cip, client, Timeout, Category));
		}

		[Fact]
		public async Task FreeLicenceIsVerifiedAndUpgraded()
		{
			CustomerInformationProvider cip = await SignIn(service.Password);
			service.UpgradeableKeys["FREE-KEY"] = "V21-KEY";
			var client = new AuthorizationClient(cip.ClientIdProvider.GetClientId(service.Username));

			Assert.True(await UnicornLicSvcBase.VerifyLicenseUpgrade("FREE-KEY", cip, client, Timeout, Category));
			Assert.Equal("V21-KEY", await UnicornLicSvcBase.UpgradeFreeLicense("FREE-KEY", cip, client, Timeout, Category));
			Assert.False(await UnicornLicSvcBase.VerifyLicenseUpgrade("PAID-KEY", cip, client, Timeout, Category));
			Assert.Null(await UnicornLicSvcBase.UpgradeFreeLicense("PAID-KEY", cip, client, Timeout, Category));
		}

		[Fact]
		public async Task WrongPasswordIsAnAuthorizationFailureAndNothingIsSaved()
		{
			await Assert.ThrowsAsync<UnicornAuthorizationException>(() => SignIn("wrong"));
			Assert.False(File.Exists(StoreFile));
		}

		[Fact]
		public async Task RefusedRegistrationIsARegistrationFailure()
		{
			service.RegisterFailureCode = -500;
			await Assert.ThrowsAsync<UnicornRegistrationException>(() => SignIn(service.Password));
			Assert.False(File.Exists(StoreFile));
		}

		[Fact]
		public async Task SlowServiceTimesOut()
		{
			service.DelayMs = 1500;
			CustomerInformationProvider cip;
			AuthorizationClient client;
			UnicornLicSvcBase.InitializeUnicornAPI(out cip, out client, service.Username);
			await Assert.ThrowsAsync<UnicornLicSvcException>(() =>
				UnicornLicSvcBase.CreateOrReAuthorizeUnicornLicense(service.Username, service.Password, cip, client, 200, Category));
		}

		[Fact]
		public void NonTrialLicenceWinsOverTrialAndAnyOverExpired()
		{
			var trial = new License { ProductKey = "T", IsTrial = true };
			var full = new License { ProductKey = "F" };
			var expired = new License { ProductKey = "E", IsExpired = true };
			Assert.Equal("F", UnicornLicSvcBase.SelectLicenseProcessRules(new List<License> { trial, full }).ProductKey);
			Assert.Equal("T", UnicornLicSvcBase.SelectLicenseProcessRules(new List<License> { expired, trial }).ProductKey);
			Assert.Equal("F", UnicornLicSvcBase.SelectLicenseProcessRules(new List<License> { full, trial }).ProductKey);
		}

		[Fact]
		public void LicenceViewShowsKeyAndSeats()
		{
			Assert.Equal("ABC: Unlimited", new LicenseView { License = new License { ProductKey = "ABC", Seats1 = int.MaxValue } }.ToString());
			Assert.Equal("ABC: 25", new LicenseView { License = new License { ProductKey = "ABC", Seats1 = 25 } }.ToString());
		}
	}
}
