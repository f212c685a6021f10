using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LANDETRO.ML.MiddleMan;
using BackEnd.Tests.RemotingHost;
using MEC;
using MailEssentials.Utilities.NativeWrappers;
using Microsoft.Win32;
using ML.Svc;
using SelraNix.ML.QSS;
using Xunit;
using MEC.ConfigurationServices;
using CoordinatorTests = BackEnd.Tests.QasCoordinator.CoordinatorTests;

namespace BackEnd.Tests.AntispamCoordinator
{
	/// <summary>
	/// The older QAS coordinator (005) in an AppDomain of its own, created from bin/ and started as the service
	/// host does, with the plug-ins of the shipped bin/asqasc.xml (log action, tagging, move to inbox,
	/// notification) over items that producers put into its MiddleMan queue, which the registry key under the
	/// product's usekey names. The rules come from the rules database that the remoting host publishes, where
	/// the coordinator's ConfigurationService client row points; the test writes its rules there through
	/// ConfigurationService. The quarantine action stores into the store server (121) of the remoting host.
	/// </summary>
	[Collection("Remoting host")]
	public class AntispamCoordinatorTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "asqas" + Guid.NewGuid().ToString("N")) + "/";
		readonly string key = @"SOFTWARE\LANDETRO\Tests\" + Guid.NewGuid().ToString("N");
		readonly AppDomain domain;
		readonly Runner runner;
		readonly IQuarantineStore store;
		readonly IRuleDb rules;
		// the rules the items infringe: notify the manager; log only; quarantine (each logs to antispam.csv)
		readonly string spam, other, quarantine;

		public AntispamCoordinatorTests(RemotingHostFixture fx)
		{
			store = fx.Get<IQuarantineStore>("QuarantineStore");
			rules = fx.Get<IRuleDb>("ConfigurationServices");
			spam = NewRule("Spam rule", true, 3);
			other = NewRule("Other rule", false, 3);
			quarantine = NewRule("Quarantine rule", false, 0);
			CoordinatorTests.LocalDomain(rules, "corp.com", true);
			Reports(true); // the log action's DLE line follows the reporting switch, off as setup lays it
			string root = AttendantService.AttendantServiceTests.Root;
			foreach (string d in new[] { "MiddleQueue", "pickup", "temp", "Templates/notifymanager", "Templates/notifyuser" })
				Directory.CreateDirectory(dir + d);
			File.WriteAllText(dir + "Templates/notifymanager/subject.txt", Xsl("notifymanager: <xsl:value-of select=\"/properties/infringedrules/rule\"/>"));
			File.WriteAllText(dir + "Templates/notifymanager/text.txt", Xsl("<xsl:value-of select=\"/properties\"/>"));
			File.WriteAllText(dir + "registrykey.ini", "[registrykey]\nusekey=" + key + "\n");
			// plug-in paths of asqasc.xml are relative to ProductPath (here the test folder)
			File.WriteAllText(dir + "asqasc.xml", File.ReadAllText(root + "/bin/asqasc.xml").Replace("<Path>bin/", "<Path>../.." + root + "/bin/"));
			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				"<add key=\"ProductPath\" value=\"" + dir + "\"/>" +
				"<add key=\"SettingsDir\" value=\"" + dir + "\"/>" +
				"<add key=\"AntispamQASCSettings\" value=\"asqasc.xml\"/>" +
				"<add key=\"AntispamMiddleQueuePath\" value=\"" + dir + "MiddleQueue/\"/>" +
				"<add key=\"TemplatePath\" value=\"" + dir + "Templates\"/>" +
				"<add key=\"TempPath\" value=\"" + dir + "temp\"/>" +
				"<add key=\"PickupDirectoryPath\" value=\"" + dir + "pickup\"/>" +
				"</appSettings><system.runtime.remoting><application><client>" +
				"<wellknown type=\"MEC.ConfigurationServices.ConfigurationService, MEC.ConfigurationServices\" url=\"tcp://127.0.0.1:" + fx.Port + "/ConfigurationServices\"/>" +
				"<wellknown type=\"SelraNix.ML.QSS.QuarantineStoreServices, SelraNix.ML.QSS\" url=\"tcp://127.0.0.1:" + fx.Port + "/QuarantineStore\"/>" +
				"</client></application></system.runtime.remoting></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + "app.config";
			domain = AppDomain.CreateDomain("asqas", null, setup);
			runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
		}

		public void Dispose()
		{
			runner.Stop(key);
			AppDomain.Unload(domain);
			Directory.Delete(dir, true);
			foreach (string rule in new[] { spam, other, quarantine })
				rules.Delete(rule);
			CoordinatorTests.LocalDomain(rules, "corp.com", false);
			Reports(false);
		}

		void Reports(bool on)
		{
			IRule general = rules.Read("Rule://general/<General>");
			general.SetValue("ENABLEREPORTS", on);
			rules.Write(general, false);
		}

		/// <summary>A virus scanning rule written through ConfigurationService: it blocks, logs, and takes the action (0 quarantines; 3 neither quarantines nor deletes).</summary>
		string NewRule(string name, bool notifyManager, int action)
		{
			IRule rule = rules.GetNewRule("Rule://virusscan");
			foreach (var v in new Dictionary<string, object> { { "DISPLAYNAME", name }, { "BLOCK", true }, { "NOTIFYUSER", false }, { "NOTIFYMANAGER", notifyManager },
				{ "ACTIONTYPE", action }, { "LOG", true }, { "LOGFILE", "antispam.csv" } })
				rule.SetValue(v.Key, v.Value);
			rules.Write(rule, true);
			return (string)rule.GetValue("RECORDID");
		}

		static string Xsl(string body)
		{
			return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>" +
				"<xsl:template match=\"/\">" + body + "</xsl:template></xsl:stylesheet>";
		}

		string Queue(string name)
		{
			return dir + "MiddleQueue/antispamqueue" + name;
		}

		/// <summary>Puts an item into the coordinator's queue through the queue's Tx side, as producers do.</summary>
		string Enqueue(string subject, int scanPlugin, string rule, int action, string without = null)
		{
			string id = Guid.NewGuid().ToString("N");
			File.WriteAllText(dir + "MiddleQueue/" + id + ".eml", "From: spammer@bad.example\r\nTo: someone@corp.com\r\nSubject: " + subject + "\r\n\r\nbody\r\n");
			var settings = PropertyBag.CreatePropertyBag();
			object folder = dir + "MiddleQueue", name = "antispamqueue";
			settings.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref folder);
			settings.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref name);
			IMiddleManTx tx = new MiddleManTxClass();
			tx.Init((LANDETRO.ML.MiddleMan.IPropertyBag)settings);
			var props = new Dictionary<string, object>
			{
				{ ItemSchema.PROPID_ItemMessageId, "<" + id + "@bad.example>" },
				{ ItemSchema.PROPID_ItemThreatReport, "<ThreatReport><threat><threatpluginid>" + scanPlugin + "</threatpluginid><threatinfringedruleid>" + rule +
					"</threatinfringedruleid><threatdetail>found</threatdetail><threaterror></threaterror><isitemlevel>true</isitemlevel></threat></ThreatReport>" },
				{ ItemSchema.PROPID_ItemSubject, subject },
				{ ItemSchema.PROPID_ItemSenderEmailAddress, "spammer@bad.example" },
				{ ItemSchema.PROPID_ItemAddrTo, "SMTP:someone@corp.com;SMTP:other@elsewhere.example" },
				{ ItemSchema.PROPID_ItemDeliveryTime, new DateTime(2026, 12, 18, 14, 30, 0) },
				{ ItemSchema.PROPID_ItemRawDataFile, id + ".eml" },
				{ ItemSchema.PROPID_ItemMultiPartType, (uint)ItemSchema.ItemMultiPartType.Uni },
				{ ItemSchema.PROPID_ItemSourceId, 151u },
				{ ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION, action },
				{ ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_TAG, "SPAM" },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT, subject },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER, new[] { "spammer@bad.example" } },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST, new string[,] { { "1", "someone@corp.com" } } },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID, "<" + id + "@bad.example>" },
			};
			if (without != null)
				props.Remove(without);
			var item = PropertyBag.CreatePropertyBag();
			foreach (var p in props)
			{
				object v = p.Value;
				item.Write(p.Key, ref v);
			}
			tx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)item, null);
			return id;
		}

		void WaitUntilQueueIsDone()
		{
			for (int i = 0; i < 150; i++)
			{
				if (Directory.GetFiles(Queue(""), "*.item").Length == 0 && Directory.GetFiles(Queue(".inflight")).Length == 0)
					return;
				Thread.Sleep(100);
			}
			Assert.Fail("the coordinator did not take the items");
		}

		static uint Crc32(string messageId)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.Unicode.GetBytes(messageId))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}

		[Fact]
		public void ItemsAreLoggedTaggedResubmittedAndNotified()
		{
			runner.Start(key, dir);
			string tagged = Enqueue("win a prize", 6, spam, ItemSchema.MES_ACTION_TAG_SUBJECT);
			string moved = Enqueue("cheap pills", 6, other, ItemSchema.MES_ACTION_MOVE_TO_INBOX);
			WaitUntilQueueIsDone();
			Assert.Empty(Directory.GetFiles(Queue(".failed")));

			// log action: one CSV line per item (both rules log to antispam.csv) and one DLE line with the CRC-32 of the message id
			string[] csv = File.ReadAllLines(dir + "Logs/antispam.csv");
			Assert.Equal(2, csv.Length);
			Assert.Contains(csv, l => l.StartsWith("\"18/12/2026\",\"14:30:00\",\"Virus Scanning Engines\",\"<" + tagged + "@bad.example>\",\"win a prize\",\"spammer@bad.example\",\"someone@corp.com; other@elsewhere.example\",\"found\""));
			string dle = File.ReadAllText(dir + "Logs/dle.log");
			Assert.Contains("QAS_LOGGING/Hash=" + (int)Crc32("<" + moved + "@bad.example>"), dle);
			Assert.Contains("QAS_LOGGING/Recipients=someone@corp.com,True|other@elsewhere.example,False", dle);
			// tagging: the message's subject carries the tag
			Assert.Contains("Subject: [SPAM] - win a prize", File.ReadAllText(dir + "MiddleQueue/" + tagged + ".eml"));
			// move to inbox resubmits the message to its recipient; notification tells the manager about the spam rule
			string[] mails = Array.ConvertAll(Directory.GetFiles(dir + "pickup"), File.ReadAllText);
			Assert.Equal(2, mails.Length);
			Assert.Contains(mails, m => m.Contains("Subject: cheap pills") && m.Contains("someone@corp.com") && m.Contains("Old-Message-ID: <" + moved + "@bad.example>"));
			Assert.Contains(mails, m => m.Contains("Subject: notifymanager: Spam rule") && m.Contains("administrator@contoso.example"));
		}

		[Fact]
		public void AnItemOfAScanPluginTheLogActionDoesNotKnowIsAbortedToTheFailedQueue()
		{
			runner.Start(key, dir);
			string failed = Enqueue("unknown", 99, other, 0);
			WaitUntilQueueIsDone();
			Assert.Contains(failed, File.ReadAllText(Assert.Single(Directory.GetFiles(Queue(".failed")))));
			Assert.Contains("PluginProcessingFailed", runner.Errors);
		}

		[Fact]
		public void AnItemToMoveToTheInboxWithoutItsRecipientListIsAbortedToTheFailedQueue()
		{
			runner.Start(key, dir);
			string failed = Enqueue("no recipients", 6, other, ItemSchema.MES_ACTION_MOVE_TO_INBOX, ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST);
			WaitUntilQueueIsDone();
			Assert.Contains(failed, File.ReadAllText(Assert.Single(Directory.GetFiles(Queue(".failed")))));
			Assert.Empty(Directory.GetFiles(dir + "pickup"));
		}

		[Fact]
		public void AnItemThatARuleQuarantinesEndsInTheQuarantineStore()
		{
			runner.Start(key, dir);
			string subject = "quarantined " + Guid.NewGuid().ToString("N");
			Enqueue(subject, 6, quarantine, 0);
			WaitUntilQueueIsDone();
			Assert.Empty(Directory.GetFiles(Queue(".failed")));
			QuarFilterDef def = new QuarFilterDef("");
			def.FilterDefString = QuarFilterCoDec.GetDefStringFromFilter(new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, subject));
			ArrayList page;
			store.getQuarFilterManager().getQuarSnapShotFromFilter(def, null, 10).getPage(1, out page);
			Assert.Equal(subject, ((Hashtable)Assert.Single(page))["ItemSubject"]);
			// the log action writes the action the quarantine action took
			Assert.Contains(",\"Quarantined\",", File.ReadAllLines(dir + "Logs/antispam.csv").Single());
		}

		[Fact]
		public void ASubjectWithQuotesStaysOneFieldOfTheLogLine()
		{
			runner.Start(key, dir);
			Enqueue("say \"hi\"", 6, other, 0);
			WaitUntilQueueIsDone();
			Assert.Contains(",\"say \"\"hi\"\"\",", File.ReadAllLines(dir + "Logs/antispam.csv").Single());
		}

		public class Runner : MarshalByRefObject, IServiceHost
		{
			IServicePlugin coordinator;
			public string Errors = "";

			/// <summary>Names the queue under the usekey (in this domain: Mono's registry is written back later).</summary>
			public void Start(string key, string dir)
			{
				Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key + @"\MiddleMan", "MidManDir", dir + "MiddleQueue");
				Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key + @"\MiddleMan", "qname_base", "antispamqueue");
				string root = AttendantService.AttendantServiceTests.Root;
				coordinator = (IServicePlugin)Activator.CreateInstanceFrom(root + "/bin/SelraNix.ML.QAS.Coordinator.dll", "SelraNix.ML.QAS.Coordinator").Unwrap();
				Assert.True(coordinator.Init(this));
				Assert.True(coordinator.Start());
			}

			public void Stop(string key)
			{
				if (coordinator != null)
					coordinator.Stop();
				Registry.LocalMachine.DeleteSubKeyTree(key, false);
			}

			public string GetConfigDir() { return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.Replace("app.config", ""); }
			public void LogEvent(string Message, int EventID) { }
			public void LogException(string PluginName, Exception Exception) { Errors += Exception.Message + "\n"; }
			public void LogException(IServicePlugin Plugin, Exception Exception) { Errors += Exception.Message + "\n"; }
		}
	}

	/// <summary>The older coordinator as the README starts the program: listed in ASettings.xml, stopped by Enter.</summary>
	[Collection("Cassini port")]
	public class AntispamCoordinatorInHostTests
	{
		[Fact]
		public void EnterStopsTheOlderCoordinatorAndItsPlugins()
		{
			string output = AttendantService.AttendantServiceTests.RunHost(AttendantService.AttendantServiceTests.Root, "Loading [SelraNix.ML.QAS.Plugins.NAPlugin]");
			int enter = output.IndexOf("Press Enter");
			Assert.Contains("Loading [SelraNix.ML.QAS.Plugins.LAPlugin] from [bin/SelraNix.ML.QAS.LAPlugin.dll]", output);
			Assert.True(output.IndexOf("MEC.QAS.Tagging: Init complete") < enter);
			Assert.True(output.IndexOf("LAPlugin: Dispose: <<") > enter);
			Assert.True(output.IndexOf("QAS.MoveToInbox: QASCPlugin uninitialized.") > enter);
		}
	}
}
