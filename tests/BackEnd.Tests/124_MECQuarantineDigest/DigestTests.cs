using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using BackEnd.Tests.RemotingHost;
using MEC;
using MEC.Configuration.Base;
using ML.Svc;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.QuarantineDigest
{
	/// <summary>
	/// The quarantine digest plug-in (124) loaded from bin/ into a domain of its own, as the service host
	/// does, over the remoting host: the MECS configuration (040) gives it the user quarantine settings
	/// of the configuration back end, the quarantine store (108) the users and items of the store server
	/// (121) that the quarantine actions fill. Its digests are resolved from a template and written to the
	/// pickup folder.
	/// </summary>
	[Collection("Remoting host")]
	public class DigestTests
	{
		readonly RemotingHostFixture host;
		readonly string dir = Path.Combine(Path.GetTempPath(), "digest" + Guid.NewGuid().ToString("N")) + "/";

		public DigestTests(RemotingHostFixture host)
		{
			this.host = host;
		}

		// Every user of the store except those of the list gets one digest of their items; an address
		// the settings page marked for deletion no longer excludes its user. With DigestPostmaster empty, as the
		// host config ships it, the sender is the administrator of the rules database.
		[Fact]
		public void EachRecipientButTheExcludedGetsADigestOfTheirItems()
		{
			var store = host.Get<IQuarantineStore>("QuarantineStore");
			var helper = host.Get<IRemotingHelper>("RemotingHelper");
			Directory.CreateDirectory(dir + "Templates/QuarDigest");
			File.WriteAllText(dir + "Templates/QuarDigest/text.txt",
				"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='text'/>" +
				"<xsl:template match='/'><xsl:for-each select='//MAIL'>[<xsl:value-of select='SUBJECT'/>]</xsl:for-each></xsl:template></xsl:stylesheet>");
			string raw = dir + "raw.eml";
			File.WriteAllText(raw, "Subject: x\r\n\r\nbody\r\n");
			string carol = "carol" + Guid.NewGuid().ToString("N") + "@corp.example", bob = "bob" + Guid.NewGuid().ToString("N") + "@corp.example";
			// stored as the quarantine actions store an agent's item (recipients in the agent's form)
			foreach (string[] m in new[] { new[] { carol, "Pills" }, new[] { carol, "Prize" }, new[] { bob, "Invoice" } })
			{
				Hashtable props = new Hashtable { { ItemSchema.PROPID_ItemMultiPartType, (uint)ItemSchema.ItemMultiPartType.Uni },
					{ ItemSchema.PROPID_ItemSourceId, 1u }, { ItemSchema.PROPID_ItemSubject, m[1] }, { ItemSchema.PROPID_ItemSenderEmailAddress, "eve@spam.example" },
					{ ItemSchema.PROPID_ItemAddrTo, "SMTP:" + m[0] + ";" }, { ItemSchema.PROPID_ItemDeliveryTime, DateTime.Now.AddMinutes(-1) }, { ItemSchema.PROPID_ItemRawDataFile, raw } };
				string id;
				Assert.Equal(QSSRESULT.QSS_OK, store.getQuarInput().addQuarItem(props, raw, out id));
			}

			QuarantineSettingsObj saved = helper.GetQuarantineSettings();
			QuarantineSettingsObj qs = helper.GetQuarantineSettings();
			qs.UserSettingsObj.SendUserQuarantineReports = true;
			qs.UserSettingsObj.UserToReceiveReport = 0;
			qs.UserSettingsObj.QuarantineUrl = "http://127.0.0.1/Configuration/";
			qs.UserSettingsObj.Emails = new System.Collections.Generic.List<EmailList> { new EmailList(EmailAction.None, bob), new EmailList(EmailAction.Delete, carol) };
			helper.SaveQuarantineSettings(qs);

			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				"<add key='DigestUserLookup' value='0'/><add key='QuarDigestTesting' value='2'/><add key='DigestPostmaster' value=''/>" +
				"<add key='SuitePath' value='" + RemotingHostFixture.Root + "'/><add key='TemplatePath' value='" + dir + "Templates'/>" +
				"<add key='PickupDirectoryPath' value='" + dir + "pickup/'/><add key='TempPath' value='" + dir + "'/>" +
				"</appSettings><system.runtime.remoting><application><client>" +
				"<wellknown type='SelraNix.ML.MECS.IConfiguration, SelraNix.ML.MECS' url='tcp://127.0.0.1:" + host.Port + "/MECSConfiguration'/>" +
				"<wellknown type='SelraNix.ML.Quar.IQuar, SelraNix.ML.Quar' url='tcp://127.0.0.1:" + host.Port + "/Quar'/>" +
				"<wellknown type='MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base' url='tcp://127.0.0.1:" + host.Port + "/RemotingHelper'/>" +
				"</client></application></system.runtime.remoting></configuration>");
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.Combine(RemotingHostFixture.Root, "bin"), ConfigurationFile = dir + "app.config" };
			AppDomain domain = AppDomain.CreateDomain("digest", null, setup);
			try
			{
				var runner = (Runner)domain.CreateInstanceFromAndUnwrap(typeof(Runner).Assembly.Location, typeof(Runner).FullName);
				string[] mails = runner.Run(dir + "pickup", "To: " + carol);
				string toCarol = mails.Single(t => t.Contains("To: " + carol));
				string body = toCarol.Replace("=\r\n", "");
				Assert.Contains("[Prize]", body);
				Assert.Contains("[Pills]", body);
				Assert.Contains("From: administrator@contoso.example", toCarol);
				Assert.DoesNotContain(mails, t => t.Contains("To: " + bob));
			}
			finally
			{
				AppDomain.Unload(domain);
				helper.SaveQuarantineSettings(saved);
				Directory.Delete(dir, true);
			}
		}

		// A digest run reads the store (the users, then each one's snapshot) while the quarantine actions add items to it:
		// each store call attaches and detaches embedded Firebird, and the run must end (it hung in a detach beside an attach).
		[Fact]
		public void TheDigestsReadsEndWhileItemsAreAdded()
		{
			var store = host.Get<IQuarantineStore>("QuarantineStore");
			var quar = host.Get<SelraNix.ML.Quar.IQuar>("Quar");
			Directory.CreateDirectory(dir);
			string raw = dir + "raw.eml", ann = "ann" + Guid.NewGuid().ToString("N") + "@corp.example";
			File.WriteAllText(raw, "Subject: x\r\n\r\nbody\r\n");
			try
			{
				var adding = new Thread(() =>
				{
					for (int i = 0; i < 30; i++)
					{
						Hashtable props = new Hashtable { { ItemSchema.PROPID_ItemMultiPartType, (uint)ItemSchema.ItemMultiPartType.Uni },
							{ ItemSchema.PROPID_ItemSourceId, 1u }, { ItemSchema.PROPID_ItemSubject, "EICAR " + i }, { ItemSchema.PROPID_ItemSenderEmailAddress, "eve@spam.example" },
							{ ItemSchema.PROPID_ItemAddrTo, "SMTP:" + ann + ";" }, { ItemSchema.PROPID_ItemDeliveryTime, DateTime.Now }, { ItemSchema.PROPID_ItemRawDataFile, raw } };
						string id;
						store.getQuarInput().addQuarItem(props, raw, out id);
					}
				});
				var reading = new Thread(() =>
				{
					for (int i = 0; i < 30; i++)
					{
						quar.GetUserId(ann);
						quar.GetQuarSnapshot(10);
					}
				});
				adding.Start();
				reading.Start();
				Assert.True(adding.Join(TimeSpan.FromMinutes(2)) && reading.Join(TimeSpan.FromMinutes(2)), "the store calls did not end");
				Assert.Equal(ann, quar.GetUserId(ann));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		// With the directory lookup on, a directory that does not answer fails the run (which then sends nothing and
		// keeps the last-sent time) instead of dropping every recipient as not in the directory.
		[Fact]
		public void ADirectoryThatDoesNotAnswerFailsTheUserLookup()
		{
			Type type = Assembly.LoadFrom(Path.Combine(RemotingHostFixture.Root, "bin/MEC.QuarantineDigest.dll")).GetType("MEC.QuarantineDigest.ADUsersLookup");
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			object lookup = Activator.CreateInstance(type, flags, null, new object[] { '1' }, null);
			type.GetField("m_cDigestUserLookup", flags).SetValue(lookup, '1');
			type.GetField("m_bIsConnectedToDomain", flags).SetValue(lookup, true);
			((System.Collections.Specialized.StringDictionary)type.GetField("m_sdDomains", flags).GetValue(lookup)).Add("corp.example", "LDAP://127.0.0.1:1/DC=corp,DC=example");
			var recipients = new System.Collections.Generic.Dictionary<string, string> { { "1", "ann@corp.example" } };
			Assert.Throws<TargetInvocationException>(() => type.GetMethod("CheckQuarDigestUsers", flags).Invoke(lookup, new object[] { recipients }));
			Assert.Throws<TargetInvocationException>(() => type.GetMethod("GetAllUserAddresses", flags).Invoke(lookup, new object[] { "ann@corp.example" }));
		}

		public class Runner : MarshalByRefObject
		{
			// Starts the plug-in as the host does and returns the digests once the first check wrote the expected one.
			public string[] Run(string pickup, string expected)
			{
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
				Type type = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MEC.QuarantineDigest.dll")).GetType("MEC.QuarantineDigest.Digest");
				IServicePlugin plugin = (IServicePlugin)Activator.CreateInstance(type);
				if (!plugin.Init(null) || !plugin.Start())
					throw new InvalidOperationException("the plug-in did not start");
				for (int i = 0; i < 300 && (!Directory.Exists(pickup) || !Directory.GetFiles(pickup).Any(f => File.ReadAllText(f).Contains(expected))); i++)
					Thread.Sleep(100);
				Thread.Sleep(1000);
				plugin.Stop();
				return Directory.Exists(pickup) ? Directory.GetFiles(pickup).Select(File.ReadAllText).ToArray() : new string[0];
			}
		}
	}
}
