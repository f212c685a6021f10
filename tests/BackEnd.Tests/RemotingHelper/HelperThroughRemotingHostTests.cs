using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using BackEnd.Tests.RemotingHost;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ExInfoStore;
using Xunit;

namespace BackEnd.Tests.RemotingHelper
{
	/// <summary>
	/// The configuration back end (IRemotingHelper) as its
	/// clients reach it: published by the remoting host program, called through a proxy. Only
	/// settings kept in files and statuses kept by the helper; nothing that ends in Jet.
	/// </summary>
	[Collection("Remoting host")]
	public class HelperThroughRemotingHostTests
	{
		/// <summary>URI the remoting host publishes the helper under (bin/RSettings.xml).</summary>
		const string Uri = "RemotingHelper";

		readonly RemotingHostFixture fx;
		readonly IRemotingHelper helper;

		public HelperThroughRemotingHostTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			helper = fx.Get<IRemotingHelper>(Uri);
		}

		[Fact]
		public void EwsScanStatusPushedByTheScannerIsWhatThePageReads()
		{
			helper.EWSScanStatus = PROCESS_SCAN_STATUS.Scanning;
			helper.EWSScanningMailboxes = new List<string> { "anna@example.org", "bob@example.org" };

			IRemotingHelper page = fx.Get<IRemotingHelper>(Uri);
			Assert.Equal(PROCESS_SCAN_STATUS.Scanning, page.EWSScanStatus);
			Assert.Equal(new[] { "anna@example.org", "bob@example.org" }, page.EWSScanningMailboxes);
		}

		[Fact]
		public void InstalledLanguageAndUserManagementComeThroughTheHost()
		{
			// no suite key for the host: the language the pages fall back to, and the access list file it keeps
			Assert.Equal("en", helper.GetInstalledLanguage());
			UserManagement users = helper.GetUserManagementObject();
			Assert.NotNull(users.UserList);
		}

		[Fact]
		public void SpecificCacheKeepsAValueAndAnswersNullForAnUnknownKey()
		{
			helper.AddOrUpdateSpecificCache("ChildAccountCheck-A", "master|S-1-5-21|acc|S-1-5-22|" + DateTime.Now);
			helper.AddOrUpdateSpecificCache("", "ignored");

			Assert.StartsWith("master|", (string)helper.GetSpecificCache("ChildAccountCheck-A"));
			Assert.Null(helper.GetSpecificCache("ChildAccountCheck-Unknown"));
			Assert.Null(helper.GetSpecificCache(""));
		}

		[Fact]
		public void LanguageDetectionSetIsReadBack()
		{
			LanguageDetectionObj settings = new LanguageDetectionObj { IsEnabled = true, LanguageListBlockingType = LanguageListBlockingType.BlockAllNotOnList };
			settings.LocaleIDs.Add(new LanguageDetectionLocale(1031, true));
			helper.SetLanguageDetectionInfo(settings);

			LanguageDetectionObj read = helper.GetLanguageDetectionInfo();
			Assert.True(read.IsEnabled);
			Assert.Equal(LanguageListBlockingType.BlockAllNotOnList, read.LanguageListBlockingType);
			Assert.Equal(1031, Assert.Single(read.LocaleIDs).LocaleID);
		}

		[Fact]
		public void IpBlocklistNewEntriesGetTheNextFreeId()
		{
			IPBlocklistObj list = new IPBlocklistObj { IsEnabled = true };
			list.IPBlocklist.Add(new IPBlocklistItemObj { Id = 4, Address = "192.0.2.1", Description = "kept" });
			list.IPBlocklist.Add(new IPBlocklistItemObj { Address = "198.51.100.0", Mask = "255.255.255.0", Description = "new" });
			helper.SetIPBlocklistInfo(list);

			IPBlocklistObj read = helper.GetIPBlocklistInfo();
			Assert.True(read.IsEnabled);
			Assert.Equal(new[] { 4, 5 }, read.IPBlocklist.ConvertAll(i => i.Id));
			Assert.Equal("255.255.255.0", read.IPBlocklist[1].Mask);
		}

		[Fact]
		public void PatchAndDirectorySettingsSetAreReadBack()
		{
			helper.SetPatchSettings(new PatchSettings { PatchMode = PatchMode.Manual, PatchFrequency = PatchFrequency.MonthEnd, UpdateHour = 22, DayOfWeek = DayOfWeek.Saturday });
			PatchSettings patch = helper.GetPatchSettings();
			Assert.Equal(PatchFrequency.MonthEnd, patch.PatchFrequency);
			Assert.Equal(22, patch.UpdateHour);

			helper.SetADSettings(new ADSettings { IsLocalAD = false, RemoteAD = new RemoteAD { Server = "dc1.example.org", Port = 636, IsSSL = true, Username = "svc" } });
			ADSettings ad = helper.GetADSettings();
			Assert.False(ad.IsLocalAD);
			Assert.Equal("dc1.example.org", ad.RemoteAD.Server);
			Assert.True(ad.RemoteAD.IsSSL);
		}

		[Fact]
		public void CentralizationSetIsReadBackWithItsChangeTimeAndHosts()
		{
			CentralizationObj settings = helper.GetCentralizationSettings();
			settings.MultiNodeSetup.Status = MultiNodeStatus.Master;
			settings.MultiNodeSetup.HostNames.Add(new CentralizationHost("http://node2.example.org/MailEssentials", "9095", "9095", "9096"));
			settings.QuarantineSettings.HostURL = "http://node2.example.org:8080/quarantine";
			settings.ReportingSettings.HostURL = string.Empty;
			helper.SetCentralizationSettings(settings, true);

			CentralizationObj read = helper.GetCentralizationSettings();
			Assert.Equal(MultiNodeStatus.Master, read.MultiNodeSetup.Status);
			Assert.Equal("NODE2.EXAMPLE.ORG", Assert.Single(read.MultiNodeSetup.HostNames).Server);
			Assert.NotNull(helper.GetCentralizationLastModified());
			Assert.True(helper.IsQuarantineHostAlreadyExist());
			Assert.False(helper.IsReportingHostAlreadyExist());
			// a master answers its own settings
			Assert.Single(helper.GetMasterCentralizationSettings().MultiNodeSetup.HostNames);
		}

		[Fact]
		public void MailMonitoringRuleAddedUpdatedAndDeletedById()
		{
			int id = helper.SetMailMonitoringInfo(new MailMonitoringObj { Name = "Legal copy", IsEnabled = true }, true);
			MailMonitoringObj rule = helper.GetMailMonitoringInfo(id);
			rule.IsEnabled = false;
			Assert.Equal(id, helper.SetMailMonitoringInfo(rule, false));
			Assert.False(helper.GetMailMonitoringInfo(id).IsEnabled);

			helper.DeleteMailMonitoringInfo(id);
			Assert.Null(helper.GetMailMonitoringInfo(id));
		}

		[Fact]
		public void UpdatingAnUnknownAutoReplyIsRefusedAndLeavesTheListAlone()
		{
			int id = helper.SetAutoReplyInfo(new AutoReplyObj { SentTo = "info@example.org", Subject = "Thanks" }, true);
			int before = helper.GetAutoReplyList().AutoReplies.Count;

			Assert.Throws<ArgumentException>(() => helper.SetAutoReplyInfo(new AutoReplyObj { Id = id + 1000, Subject = "x" }, false));
			Assert.Equal(before, helper.GetAutoReplyList().AutoReplies.Count);
			Assert.Equal("Thanks", helper.GetAutoReplyInfo(id).Subject);
			Assert.Null(helper.GetAutoReplyInfo(id + 1000));
		}

		[Fact]
		public void OutlookAddInSettingsSaveMovesTheContextValueTheClientsPoll()
		{
			int before = helper.GetClientAccessContextValue();
			OutlookPluginConfigurationSettings settings = helper.GetOutlookPluginConfigSettings(null);
			settings.IsAddToSpamEnabled = true;

			Assert.Equal(ClientAccessResult.Success, helper.SaveOutlookPluginConfigSettings(settings));
			Assert.Equal(before + 1, helper.GetClientAccessContextValue());
			Assert.True(helper.GetOutlookPluginConfigSettings("DOMAIN\\anna").IsAddToSpamEnabled);
		}

		[Fact]
		public void OutlookAddInUsageIsCounted()
		{
			OutlookPluginStats before = helper.GetOutlookPluginStats();
			Assert.True(helper.IncrementCount(ClientAccessCountIncrementer.MarkAsNotSpam));
			Assert.Equal(ClientAccessResult.Success, helper.SaveEnvironmentData("Windows 11", "x64", "16.0"));
			Assert.Equal(ClientAccessResult.Success, helper.SaveEnvironmentData("", "x64", "16.0"));

			OutlookPluginStats after = helper.GetOutlookPluginStats();
			Assert.Equal(before.TotalHam + 1, after.TotalHam);
			Assert.Equal(before.TotalSpam, after.TotalSpam);
			int win11;
			before.OSCount.TryGetValue("Windows 11", out win11);
			Assert.Equal(win11 + 1, after.OSCount["Windows 11"]);
			Assert.False(after.OSCount.ContainsKey(""));
			Assert.Equal((before.OutlookBitnessCount.ContainsKey("x64") ? before.OutlookBitnessCount["x64"] : 0) + 2, after.OutlookBitnessCount["x64"]);
		}

		[Fact]
		public void Pop2ExchangeSettingsSetAreReadBack()
		{
			POP2ExchangeObj settings = new POP2ExchangeObj();
			settings.POP.IsEnabled = true;
			settings.POP.CheckPeriod = 15;
			settings.POP.Mailboxes.Add(new POP2ExchangeMailbox { PopServer = "pop.example.org", Login = "sales", SendTo = "sales@example.org" });
			helper.SetPOP2ExchangeInfo(settings, false);

			POP2ExchangeObj read = helper.GetPOP2ExchangeInfo();
			Assert.Equal(15, read.POP.CheckPeriod);
			POP2ExchangeMailbox mailbox = Assert.Single(read.POP.Mailboxes);
			Assert.Equal("pop.example.org", mailbox.PopServer);
			Assert.Equal("110", mailbox.Port);
		}

		[Fact]
		public void ListServerAddedIsListedAndDeleted()
		{
			string id = helper.SetListServerInfo(new ListServerObj { Name = "News", ListName = "news", Domain = "example.org" }, true);

			Assert.Contains(helper.GetListServerList(), l => l.Id == id && l.Name == "News");
			Assert.Equal("example.org", helper.GetListServerInfo(id).Domain);
			Assert.Null(helper.GetListServerInfo("{00000000-0000-0000-0000-000000000000}"));

			helper.DeleteListServerInfo(id);
			Assert.DoesNotContain(helper.GetListServerList(), l => l.Id == id);
		}

		[Fact]
		public void TemplatesAreTheFoldersOfTheTemplatesFolder()
		{
			Directory.CreateDirectory(Path.Combine(fx.Dir, "Templates", "A_failedmails"));
			Assert.Contains("A_failedmails", helper.GetTemplates());
		}

		[Fact]
		public void HostsAndPortsAreCheckedForReal()
		{
			Assert.True(helper.IsMachinesTheSame("localhost", "127.0.0.1"));
			Assert.False(helper.IsMachinesTheSame("", "localhost"));
			Assert.True(helper.IsLocalMachine("127.0.0.1"));
			Assert.False(helper.IsLocalMachine(""));

			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			try
			{
				Assert.False(helper.IsTCPPortAvailable(int.Parse(port)));
				Assert.True(helper.TestMasterSettings(true, "127.0.0.1", port, "admin", "pw", port));
				Assert.False(helper.TestMasterSettings(true, "127.0.0.1", port, "admin", "pw", "not a port"));
			}
			finally
			{
				listener.Stop();
			}
			Assert.False(helper.TestMasterSettings(true, "127.0.0.1", port, "admin", "pw", port));
		}

		[Fact]
		public void NoCertificateOfAnUnknownSubject()
		{
			Assert.Empty(helper.GetCertificates("A_NoSuchSubject", X509FindType.FindBySubjectName, StoreName.My, StoreLocation.CurrentUser));
		}
	}
}
