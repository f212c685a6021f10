using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MEC.Configuration.Base;
using ML.Remoting;
using Xunit;

namespace BackEnd.Tests.RemotingHelper
{
	/// <summary>
	/// The configuration back end's members that keep their
	/// settings in files or answer from the machine (anti-spam settings, perimeter servers, local
	/// users, log files, SMTP port and certificate checks, DNS test, directory look-ups), reached
	/// through IRemotingHelper on a helper initialized on a settings folder of its own. Members
	/// that end in Jet (rules, MailEssentials.Configuration) are not called here.
	/// </summary>
	[Collection("RemotingHelper")]
	public class AntiSpamGeneralSmtpAndDirectoryTests : HelperOnOwnFolder
	{
		[Fact]
		public void WhitelistSetIsReadBack()
		{
			WhitelistObj whitelist = new WhitelistObj();
			whitelist.IsGeneralWhitelistEnabled = true;
			whitelist.AutoWhitelistLimit = 250;
			whitelist.IPWhiteList.Add(new IPWhitelistObj { Address = "192.0.2.10", Mask = "255.255.255.255", Description = "relay" });
			whitelist.Actions.TagEmailWithText = "[trusted]";
			_helper.SetWhitelistInfo(whitelist);

			WhitelistObj read = _helper.GetWhiteListInfo();
			Assert.Equal(250, read.AutoWhitelistLimit);
			Assert.Equal("192.0.2.10", read.IPWhiteList.Single().Address);
			Assert.Equal("[trusted]", read.Actions.TagEmailWithText);
			Assert.True(_helper.GetWhiteListEnabledInfo());
		}

		[Fact]
		public void NewSendersCanBeSwitchedOnOnlyWithTheAutomaticWhitelist()
		{
			NewSendersObj newSenders = new NewSendersObj { isEnabled = true, CanBeEnabled = true };
			_helper.SetNewSendersInfo(newSenders);
			Assert.True(_helper.GetNewSendersInfo().isEnabled);
			Assert.False(_helper.GetNewSendersInfo().CanBeEnabled);

			_helper.SetWhitelistInfo(new WhitelistObj { IsAutoWhitelistEnabled = true });
			Assert.True(_helper.GetNewSendersInfo().CanBeEnabled);
		}

		[Fact]
		public void PhishingLicenceStateComesFromTheLicenceNotFromTheSavedSettings()
		{
			PhishingObj phishing = new PhishingObj { IsEnabled = true, LicenseStatus = LicensingStatus.Licensed };
			phishing.Keywords.Add("verify your account");
			_helper.SetPhishingInfo(phishing);

			PhishingObj read = _helper.GetPhishingInfo();
			Assert.Equal("verify your account", read.Keywords.Single());
			Assert.Equal(LicensingStatus.NotLicensed, read.LicenseStatus);
		}

		[Fact]
		public void HeaderCheckingSetHereIsWhatTheOtherMembersRead()
		{
			HeaderCheckingObj headerChecking = new HeaderCheckingObj();
			headerChecking.IsMaximumNumberOfRecipientsLimit = true;
			headerChecking.MaximumNumberOfRecipientsLimit = 40;
			headerChecking.EmailExcludeList[7] = "news@contoso.example";
			_helper.SetHeaderCheckingInfo(headerChecking);

			HeaderCheckingObj read = _helper.GetHeaderCheckingInfo();
			Assert.Equal(40, read.MaximumNumberOfRecipientsLimit);
			Assert.Equal("news@contoso.example", read.EmailExcludeList[7]);
		}

		[Fact]
		public void DnsBlocklistsAreListedInPriorityOrder()
		{
			IPDNSBlocklistObj blocklist = new IPDNSBlocklistObj();
			blocklist.IPDNSs.Add(new IPDNS { Id = 1, Name = "c.dnsbl.example", Priority = 3 });
			blocklist.IPDNSs.Add(new IPDNS { Id = 2, Name = "a.dnsbl.example", Priority = 1 });
			blocklist.IPDNSs.Add(new IPDNS { Id = 3, Name = "b.dnsbl.example", Priority = 2 });
			_helper.SetIPDNSBlocklistInfo(blocklist);

			Assert.Equal(new[] { "a.dnsbl.example", "b.dnsbl.example", "c.dnsbl.example" }, _helper.LoadIPDNSBlockList().Select(d => d.Name));
		}

		[Fact]
		public void PerimeterServersShareTheListOfAddPerimeterSmtpAndGetFreeIds()
		{
			_helper.AddPerimeterSMTP("192.0.2.25", "edge");
			PerimeterSMTPServersObj perimeter = _helper.GetPerimeterSMTPInfo();
			Assert.Equal("192.0.2.25", perimeter.PerimeterSMTPServers.Single().Server);

			perimeter.PerimeterSMTPRecieveType = PerimeterSMTPRecieveType.RecieveAndForward;
			perimeter.PerimeterSMTPServers.Add(new PerimeterSMTPServer { Id = 0, Server = "192.0.2.26", Description = "second" });
			perimeter.PerimeterSMTPServers.Add(new PerimeterSMTPServer { Id = 0, Server = " ", Description = "blank" });
			_helper.SetPerimeterSMTPInfo(perimeter);

			PerimeterSMTPServersObj read = _helper.GetPerimeterSMTPInfo();
			Assert.Equal(PerimeterSMTPRecieveType.RecieveAndForward, read.PerimeterSMTPRecieveType);
			Assert.Equal(new[] { 1, 2 }, read.PerimeterSMTPServers.Select(s => s.Id));
			Assert.Equal(new[] { "192.0.2.25", "192.0.2.26" }, _helper.LoadIpsFromDomainList());
		}

		[Fact]
		public void PublicFolderScanningNeverSavedStillHasItsConnectionParts()
		{
			PublicFolderScanningObj scanning = _helper.GetPublicFolderScanningInfo();
			Assert.NotNull(scanning.PublicFolderIMAP);
			Assert.NotNull(scanning.PublicFolderWebDAV);
			Assert.NotNull(scanning.PublicFolderWebServices);
		}

		[Fact]
		public void LocalUsersAreSavedTrimmedWithoutBlanksOrRepeats()
		{
			Assert.Empty(_helper.GetLocalUsers());
			_helper.SetLocalUsers(new ArrayList { " anna@contoso.example", "", "ben@contoso.example", "anna@contoso.example" });

			Assert.Equal(new object[] { "anna@contoso.example", "ben@contoso.example" }, _helper.GetLocalUsers().ToArray());
		}

		[Fact]
		public void NewLogFileIsListedWithItsFolder()
		{
			string name = "rh-c-" + Guid.NewGuid().ToString("N") + ".log";
			string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
			Assert.True(_helper.CreateNewLogFile(name));
			try
			{
				Assert.Contains(Path.Combine(logs, name), _helper.GetLogsListing());
			}
			finally
			{
				File.Delete(Path.Combine(logs, name));
			}
		}

		[Fact]
		public void SmtpPortTestPassesOnAListeningPortAndFailsOnAClosedOne()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				Assert.True((bool)_helper.TestSmtpPort("127.0.0.1", port)["Success"]);
			}
			finally
			{
				listener.Stop();
			}
			Hashtable closed = _helper.TestSmtpPort("127.0.0.1", port);
			Assert.False((bool)closed["Success"]);
			Assert.False((bool)_helper.TestSmtpPort("127.0.0.1", 70000)["Success"]);
		}

		[Fact]
		public void SmtpCertificateTestNamesTheMissingFile()
		{
			string cert = Path.Combine(_configDir, "relay.crt");
			Hashtable noCert = _helper.TestSmtpCertificate(cert, Path.Combine(_configDir, "relay.key"));
			Assert.False((bool)noCert["Success"]);
			Assert.Equal("Certificate file not found", noCert["Message"]);

			File.WriteAllText(cert, "not read before the key is found");
			Hashtable noKey = _helper.TestSmtpCertificate(cert, Path.Combine(_configDir, "relay.key"));
			Assert.Equal("Key file not found", noKey["Message"]);
		}

		[Fact]
		public void SmtpIniAndSnapshotWithoutTheDatabaseAnswerError()
		{
			string ini = Path.Combine(_configDir, "smtprelay.ini");
			Assert.StartsWith("ERROR", _helper.GenerateSmtpIniFile(ini));
			Assert.False(File.Exists(ini));
			Assert.StartsWith("ERROR", _helper.CreateSmtpConfigSnapshot("admin"));
		}

		[Fact]
		public void DnsTestWithoutAServerFails()
		{
			Assert.False(_helper.IsDNSTestSuccessful("", false));
		}

		[Fact]
		public void DirectoryQuestionsWithoutAServerOrIdAnswerAsCallersExpect()
		{
			Assert.Empty(_helper.RetrieveBaseDNs("", "389", true, false, "", ""));
			Assert.Throws<UserNotFoundException>(() => _helper.ResolveUser("not-a-guid"));
		}
	}
}
