using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MEC.Configuration.Base;
using Microsoft.Win32;
using ML.Remoting;
using Xunit;

namespace BackEnd.Tests.RemotingHelper
{
	/// <summary>
	/// The configuration back end's members that keep their
	/// settings in files, in the registry or in the helper itself (anti-spam settings, access list
	/// source, product facts, string protection, dashboard periods), reached through
	/// IRemotingHelper on a helper initialized on a settings folder of its own. Members that end
	/// in Jet or Firebird are not called here.
	/// </summary>
	[Collection("RemotingHelper")]
	public class AntiSpamFiltersAndSystemTests : HelperOnOwnFolder
	{
		[Fact]
		public void SpamDigestSetIsReadBack()
		{
			SpamDigestObj digest = new SpamDigestObj();
			digest.IsSendAdminDigest = true;
			digest.HourFrequencyForAdmin = 7;
			digest.RecepientList[3] = "anna@contoso.example";
			_helper.SetSpamDigestInfo(digest);

			SpamDigestObj read = _helper.GetSpamDigestInfo();
			Assert.True(read.IsSendAdminDigest);
			Assert.Equal(7, read.HourFrequencyForAdmin);
			Assert.Equal("anna@contoso.example", read.RecepientList[3]);
		}

		[Fact]
		public void SenderPolicyGivesNewExceptionsTheNextFreeIdOfTheirList()
		{
			SenderPolicyFrameworkObj spf = _helper.GetSenderPolicyInfo();
			spf.SenderPolicyBlockLevel = SenderPolicyBlockLevel.High;
			spf.IPExceptions.Add(new SenderPolicyExceptionObj(4, "192.0.2.1", "gateway"));
			spf.IPExceptions.Add(new SenderPolicyExceptionObj(0, "192.0.2.2", "new"));
			spf.EmailExceptions.Add(new SenderPolicyExceptionObj(0, "news@contoso.example", "new"));
			_helper.SetSenderPolicyInfo(spf);

			Assert.Equal(SenderPolicyBlockLevel.High, _helper.GetSenderPolicyInfo().SenderPolicyBlockLevel);
			Assert.Equal(new[] { 4, 5 }, _helper.LoadSenderPolicyIPExceptionList().Select(e => e.Id));
			Assert.Equal(1, _helper.LoadSenderPolicyEmailExceptionList().Single().Id);
		}

		[Fact]
		public void DeletingAnIPDnsBlocklistServerClosesTheGapInThePriorities()
		{
			IPDNSBlocklistObj list = new IPDNSBlocklistObj();
			list.IPDNSs.Add(new IPDNS { Id = 1, Name = "zen.example", Priority = 1 });
			list.IPDNSs.Add(new IPDNS { Id = 2, Name = "bl.example", Priority = 2 });
			list.IPDNSs.Add(new IPDNS { Id = 3, Name = "dnsbl.example", Priority = 3 });
			_helper.SetIPDNSBlocklistInfo(list);

			_helper.DeleteIPDNS(2);

			List<IPDNS> left = _helper.GetIPDNSBlocklistInfo().IPDNSs;
			Assert.Equal(new[] { "zen.example", "dnsbl.example" }, left.Select(d => d.Name));
			Assert.Equal(new[] { 1, 2 }, left.Select(d => d.Priority));
		}

		[Fact]
		public void DeletingAnUnknownDnsServerChangesNothing()
		{
			_helper.DeleteURIDNS(42);
			_helper.DeleteIPDNS(42);
			Assert.False(File.Exists(Path.Combine(_configDir, "URIDNSBlocklist.xml")));
			Assert.Empty(_helper.GetIPDNSBlocklistInfo().IPDNSs);
		}

		[Fact]
		public void PerimeterServerIsAddedOnceAndDeletedByItsAddress()
		{
			_helper.AddPerimeterSMTP("192.0.2.25", "edge");
			_helper.AddPerimeterSMTP(" 192.0.2.25 ", "again");
			_helper.AddPerimeterSMTP("mx.contoso.example", "mx");
			_helper.DeletePerimeterSMTP(0, "192.0.2.25");

			PerimeterSMTPServer left = _helper.LoadPerimeterSMTPList().Single();
			Assert.Equal("mx.contoso.example", left.Server);
			Assert.Equal(2, left.Id);
			Assert.Throws<ArgumentException>(() => _helper.AddPerimeterSMTP(" ", "none"));
		}

		[Fact]
		public void FilterPriorityListsEveryFilterAndKeepsTheStoredOrder()
		{
			FilterPriorityObj first = _helper.GetFilterPriorityInfo();
			Assert.Equal(Enum.GetValues(typeof(FilterTypeEnum)).Length, first.Filters.Count);

			FilterObj size = first.Filters.Single(f => f.Id == (int)FilterTypeEnum.EmailSizeFilter);
			size.Priority = 99;
			_helper.SetFilterPriorityInfo(first);

			FilterPriorityObj read = _helper.GetFilterPriorityInfo();
			Assert.Equal((int)FilterTypeEnum.EmailSizeFilter, read.Filters.Last().Id);
			Assert.Equal(first.Filters.Count, read.Filters.Count);
		}

		[Fact]
		public void UnknownSpamKeywordListIsRefused()
		{
			Assert.Throws<ArgumentException>(() => _helper.GetSpamContentConditions("header"));
		}

		[Fact]
		public void AntiSpamGroupIsOnUntilSwitchedOff()
		{
			ScanningGroupsManagerObj groups = new ScanningGroupsManagerObj { IsAntiMalwareEnabled = true };
			_helper.GetScanningGroupsInfo(ref groups);
			Assert.True(groups.IsAntiSpamEnabled);

			_helper.SetScanningGroupsInfo(new ScanningGroupsManagerObj { IsAntiSpamEnabled = false });
			_helper.GetScanningGroupsInfo(ref groups);
			Assert.False(groups.IsAntiSpamEnabled);
			Assert.True(groups.IsAntiMalwareEnabled);
		}

		[Fact]
		public void UserListSourceChangeIsStoredAndFlaggedForThePages()
		{
			_helper.IsUserListSourceChanged = false;
			_helper.ChangeUserListSource(true);

			Assert.True(_helper.IsUserListSourceChanged);
			Assert.True(_helper.GetUserManagementObject().UsingActiveDirectory);
			_helper.IsUserListSourceChanged = false;
			Assert.False(_helper.IsUserListSourceChanged);
		}

		[Fact]
		public void SpecificCacheEntryRemovedIsGone()
		{
			_helper.AddOrUpdateSpecificCache("ChildAccountCheck-B", "cached");
			_helper.RemoveSpecificCache("ChildAccountCheck-B");
			_helper.RemoveSpecificCache(null);

			Assert.Null(_helper.GetSpecificCache("ChildAccountCheck-B"));
		}

		[Fact]
		public void LanguageInstallTypeAndInstallationIdComeFromTheSuiteRegistryKey()
		{
			Assert.Equal("en", _helper.GetInstalledLanguage());

			string suiteKey = @"SOFTWARE\BackEndTestsB" + Guid.NewGuid().ToString("N");
			File.WriteAllText(Path.Combine(_configDir, "registrykey.ini"), "[registrykey]\r\nsuitekey=" + suiteKey + "\r\n");
			try
			{
				using (RegistryKey suite = Registry.LocalMachine.CreateSubKey(suiteKey))
				{
					using (RegistryKey config = suite.CreateSubKey("Config"))
						config.SetValue("language", "de-DE");
					using (RegistryKey config = suite.CreateSubKey(@"EmailSecurity\Config"))
						config.SetValue("usermode", "ADO");
				}

				Assert.Equal("de-DE", _helper.GetInstalledLanguage());
				Assert.Equal("ADO", _helper.GetInstallType());
				string id = _helper.GetInstallationGuid();
				Assert.Equal(id, _helper.GetInstallationGuid());
				Assert.True(Guid.TryParse(id, out Guid unused));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(suiteKey, false);
			}
		}

		[Fact]
		public void ProtectedStringsComeBackAsTheyWere()
		{
			string msec = _helper.EncryptMSECString("ldap-pass");
			Assert.NotEqual("ldap-pass", msec);
			Assert.Equal("ldap-pass", _helper.DecryptMSECString(msec));

			string proxy = _helper.EncryptProxyString("proxy-pass");
			Assert.NotEqual("proxy-pass", proxy);
			Assert.Equal("proxy-pass", _helper.DecryptProxyString(proxy));

			Assert.Equal("sql-pass", _helper.SimpleDecrypt(_helper.SimpleEncrypt("sql-pass")));
		}

		[Fact]
		public void LogFileNameThatIsNotAPlainFileNameIsRefused()
		{
			Assert.False(_helper.CreateNewLogFile(".."));
			Assert.False(_helper.CreateNewLogFile(string.Empty));
			Assert.False(_helper.CreateNewLogFile("a\0b.log"));
		}

		[Fact]
		public void DashboardPeriodStartsOnTheHourOrTheDayItCovers()
		{
			DateTime start, end;
			_helper.GetDashboardEmailStatsCachedTimes(out start, out end, REFRESH.Last6hours);
			Assert.Equal(0, start.Minute);
			Assert.Equal(5, (int)(new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0) - start).TotalHours);

			_helper.GetDashboardEmailStatsCachedTimes(out start, out end, REFRESH.LastWeek);
			Assert.Equal(end.Date.AddDays(-6), start);
		}

		[Fact]
		public void EngineInformationOfNoEngineIsTheFixedText()
		{
			Assert.Equal("Could not retrieve engine information", _helper.GetEngineInfo(string.Empty, null));
		}

		[Fact]
		public void ThirdPartyVirusScanLibraryIsToldFromTheProductsOwn()
		{
			const string vsapiKey = @"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan";
			using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(vsapiKey))
				Assert.True(existing == null, "the test would change a VirusScan registration of this machine");
			try
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(vsapiKey))
					key.SetValue("Library", @"C:\Program Files\Other\othervsapi.dll");
				Assert.True(_helper.IsThirdPartyVSAPIDLLRegistered());

				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(vsapiKey))
					key.SetValue("Library", @"C:\Program Files\Product\vespa64.dll");
				Assert.False(_helper.IsThirdPartyVSAPIDLLRegistered());
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(vsapiKey, false);
			}
		}
	}
}
