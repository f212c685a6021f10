using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using BackEnd.Tests.RemotingHost;
using LANDETRO.ML.MiddleMan;
using MEC;
using MEC.ConfigurationServices;
using MEC.QAS;
using MailEssentials.Utilities.NativeWrappers;
using ML.Svc;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.QasCoordinator
{
	/// <summary>
	/// The QAS coordinator (024) in an AppDomain of its own, initialized and started as the service
	/// host does, over items that the routing agent (029) hands the scan engine, which queues the infected
	/// ones in its MiddleMan queue. It loads the plug-ins of the shipped bin/qasc.xml (or a list of the
	/// test's). The rules database, the quarantine store server (121), the Quar store (108) and the
	/// configuration back end are the remoting host's, reached through the client rows as the service
	/// host's config names them.
	/// </summary>
	[Collection("Remoting host")]
	public class CoordinatorTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "qas" + Guid.NewGuid().ToString("N")) + "/";
		readonly RemotingHostFixture fx;
		readonly AppDomain domain;
		readonly Runner runner;

		public CoordinatorTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			string url = "tcp://127.0.0.1:" + fx.Port + "/";
			foreach (string d in new[] { "MiddleQueue", "Raw", "pickup", "temp", "Templates/notifymanager", "Templates/notifyuser" })
				Directory.CreateDirectory(dir + d);
			foreach (string t in new[] { "notifymanager", "notifyuser" })
			{
				File.WriteAllText(dir + "Templates/" + t + "/subject.txt", Xsl(t + ": <xsl:value-of select=\"/properties/infringedrules/rule\"/> / <xsl:value-of select=\"/properties/itemsubject\"/> after <xsl:value-of select=\"/properties/qaspluginlist\"/>"));
				File.WriteAllText(dir + "Templates/" + t + "/text.txt", Xsl("<xsl:value-of select=\"/properties\"/>"));
			}
			// the test's own binding redirects (MimeKit's dependencies) with the coordinator's settings and client rows
			XmlDocument own = new XmlDocument();
			own.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			File.WriteAllText(dir + "app.config",
				"<configuration>" + own.SelectSingleNode("/configuration/runtime").OuterXml + "<appSettings>" +
				"<add key=\"ProductPath\" value=\"" + AttendantService.AttendantServiceTests.Root + "\"/>" +
				"<add key=\"MalwareMiddleQueuePath\" value=\"" + dir + "MiddleQueue\"/>" +
				"<add key=\"AntispamMiddleQueuePath\" value=\"" + dir + "Raw\"/>" +
				"<add key=\"QASubmissionMinutes\" value=\"600\"/>" +
				"<add key=\"TemplatePath\" value=\"" + dir + "Templates\"/>" +
				"<add key=\"TempPath\" value=\"" + dir + "temp\"/>" +
				"<add key=\"PickupDirectoryPath\" value=\"" + dir + "pickup\"/>" +
				"<add key=\"ModExch\" value=\"3\"/>" +
				"<add key=\"SettingsDir\" value=\"" + dir + "\"/>" +
				"</appSettings><system.runtime.remoting><application><channels>" +
				"<channel ref=\"tcp\" name=\"qas\" port=\"0\" bindTo=\"127.0.0.1\"/>" +
				"</channels><client>" +
				"<wellknown type=\"MEC.ConfigurationServices.IRuleDb, MEC.ConfigurationServices\" url=\"" + url + "ConfigurationServices\"/>" +
				"<wellknown type=\"SelraNix.ML.QSS.QuarantineStoreServices, SelraNix.ML.QSS\" url=\"" + url + "QuarantineStore\"/>" +
				"<wellknown type=\"SelraNix.ML.Quar.IQuar, SelraNix.ML.Quar\" url=\"" + url + "Quar\"/>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"" + url + "RemotingHelper\"/>" +
				"<wellknown type=\"SelraNix.ML.MECS.IConfiguration, SelraNix.ML.MECS\" url=\"" + url + "MECSConfiguration\"/>" +
				"</client></application></system.runtime.remoting></configuration>");

			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + "app.config";
			domain = AppDomain.CreateDomain("qas", null, setup);
			runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
		}

		public void Dispose()
		{
			runner.Stop();
			AppDomain.Unload(domain);
			Directory.Delete(dir, true);
		}

		static string Xsl(string body)
		{
			return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>" +
				"<xsl:template match=\"/\">" + body + "</xsl:template></xsl:stylesheet>";
		}

		static string Report(string rule)
		{
			return "<ThreatReport><threat><threatpluginid>6</threatpluginid><threatinfringedruleid>" + rule +
				"</threatinfringedruleid><threatdetail>found</threatdetail><isitemlevel>true</isitemlevel></threat></ThreatReport>";
		}

		string Queue(string name)
		{
			return dir + "MiddleQueue/midlayerqueue" + name;
		}

		/// <summary>Puts an item into the coordinator's receive queue through the queue's Tx side, as producers do.</summary>
		string Enqueue(string subject, string recipient, string threatReport)
		{
			string id = Guid.NewGuid().ToString();
			File.WriteAllText(dir + "Raw/" + id + ".eml", "Subject: " + subject + "\r\n\r\nbody\r\n");
			var settings = PropertyBag.CreatePropertyBag();
			object folder = dir + "MiddleQueue", name = "midlayerqueue";
			settings.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref folder);
			settings.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref name);
			IMiddleManTx tx = new MiddleManTxClass();
			tx.Init((LANDETRO.ML.MiddleMan.IPropertyBag)settings);

			string ns = ItemSchema.MES_ACTIONS_DEFINITIONS_NAMESPACE;
			var props = new Dictionary<string, object>
			{
				{ ItemSchema.PROPID_ItemMessageId, "<" + id + "@bad.example>" },
				{ ItemSchema.PROPID_ItemThreatReport, threatReport },
				{ ItemSchema.PROPID_ItemSubject, subject },
				{ ItemSchema.PROPID_ItemRawDataFile, id + ".eml" },
				{ ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION, 0x800 },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER, new[] { "spammer@bad.example" } },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST, new[] { "1", recipient } },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT, subject },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT, "Keyword filter" },
				{ ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID, "<" + id + "@bad.example>" },
				{ ns + "quarantine/pluginid", 6 },
				{ ns + "quarantine/processtime", DateTime.Now },
				{ ns + "quarantine/emailid", "{" + id + "}" },
			};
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
				if (Directory.GetFiles(Queue(""), "*.item").Length == 0 && Directory.GetFiles(Queue(".inflight")).Length == 0 &&
					Directory.GetFiles(Queue(".recovery")).Length == 0)
					return;
				Thread.Sleep(100);
			}
			Assert.Fail("the coordinator did not take the items");
		}

		/// <summary>Sets a value of a rule in the rules database through ConfigurationService, as the rule pages do.</summary>
		internal static void SetRuleValue(IRuleDb rules, string id, string name, object value)
		{
			IRule rule = rules.Read(id);
			rule.SetValue(name, value);
			rules.Write(rule, false);
		}

		/// <summary>Adds (or removes) a local domain of the general rule through ConfigurationService.</summary>
		internal static void LocalDomain(IRuleDb rules, string domain, bool add)
		{
			IRule general = rules.Read("Rule://general/<General>");
			IRuleValueList list = general.GetValueEx("LOCALDOMAIN");
			if (add)
				list.AddValue("LOCALDOMAIN", domain);
			else
				for (int i = list.Count - 1; i >= 0; i--)
					if (domain.Equals(list.GetValue("LOCALDOMAIN", i)))
						list.DeleteValue(i);
			general.SetValueEx("LOCALDOMAIN", list);
			rules.Write(general, false);
		}

		string[] Mails()
		{
			return Array.ConvertAll(Directory.GetFiles(dir + "pickup"), File.ReadAllText);
		}

		// The virus scanning rule that setup lays blocks, quarantines and notifies the administrator; the recipient
		// (of a local domain) is notified only once the rule's NOTIFYUSER is set.
		[Fact]
		public void AnInfectedMessageIsStoredAndNotifiedAsTheRuleSaysAndAMalformedReportIsAbortedToFailed()
		{
			IRuleDb rules = fx.Get<IRuleDb>("ConfigurationServices");
			LocalDomain(rules, "corp.example", true);
			try
			{
				runner.Start(AttendantService.AttendantServiceTests.Root + "/bin/");
				string subject = "virus " + Guid.NewGuid().ToString("N").Substring(0, 8);
				Assert.True(runner.Send("Message-ID: <" + subject + "@x>\r\nSubject: " + subject + "\r\n\r\n" + ExchangeAgents.ExchangeAgentTests.Eicar + "\r\n"));
				Assert.False(runner.Send("Subject: clean\r\n\r\nbody\r\n"));
				WaitUntilQueueIsDone();

				// the quarantine action (026) stored it in the store server
				QuarFilterDef def = new QuarFilterDef("");
				def.FilterDefString = QuarFilterCoDec.GetDefStringFromFilter(new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, subject));
				ArrayList page;
				fx.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager().getQuarSnapShotFromFilter(def, null, 10).getPage(1, out page);
				Assert.Equal(subject, ((Hashtable)Assert.Single(page))["ItemSubject"]);
				// the notification plug-in told the administrator of the rules database, after the routing (3) and
				// quarantine (4) plug-ins, in the priority order of qasc.xml; not the recipient
				string mail = Assert.Single(Mails());
				Assert.Contains("Subject: notifymanager: Virus Scanning / " + subject + " after 3;4;", mail);
				Assert.Contains("administrator@contoso.example", mail);

				SetRuleValue(rules, "Rule://virusscan/virusscan", "NOTIFYUSER", true);
				Assert.True(runner.Send("Subject: again " + subject + "\r\n\r\n" + ExchangeAgents.ExchangeAgentTests.Eicar + "\r\n"));
				Enqueue("broken", "third@corp.example", "<ThreatReport><threat>");
				// FenroTia gives its recipients as its own list (RCPTLIST:...): both notices name bob
				Assert.True(runner.Send("Subject: list " + subject + "\r\n\r\n" + ExchangeAgents.ExchangeAgentTests.Eicar + "\r\n", "SelraNix.ExchangeAgents.fenrotia.dll", "bob@corp.example"));
				WaitUntilQueueIsDone();
				Assert.Equal(5, Mails().Length);
				Assert.Contains(Mails(), m => m.Contains("Subject: notifyuser: Virus Scanning / again " + subject) && m.Contains("carol@corp.example"));
				Assert.Contains(Mails(), m => m.Contains("Subject: notifyuser: Virus Scanning / list " + subject) && m.Contains("X-Receiver: bob@corp.example"));
				Assert.Contains(Mails(), m => m.Contains("Subject: notifymanager: Virus Scanning / list " + subject) && m.Contains("bob@corp.example") && !m.Contains("RCPTLIST"));
				// the malformed report was aborted to the failed queue
				Assert.Single(Directory.GetFiles(Queue(".failed")));
				Assert.Contains("PropertyDataCorrupt", runner.Errors);
			}
			finally
			{
				SetRuleValue(rules, "Rule://virusscan/virusscan", "NOTIFYUSER", false);
				LocalDomain(rules, "corp.example", false);
			}
		}

		[Fact]
		public void APluginThatStopsTheChainEndsItAndAnItemLeftInFlightIsRecoveredAtStart()
		{
			File.WriteAllText(dir + "qasc.xml",
				"<Plugins xmlns=\"http://schemas.example/selranix/QASPlugins.xsd\">" +
				"<Plugin><Path>tests/BackEnd.Tests/bin/BackEnd.Tests.dll</Path><Priority>1</Priority><StartupObject>" + typeof(StopOnSubject).FullName +
				"</StartupObject><Enabled>true</Enabled><PluginID>5</PluginID></Plugin>" +
				"<Plugin><Path>bin/SelraNix.ML.Quar.dll</Path><Priority>2</Priority><StartupObject>Quar.QA.QuarantineAction</StartupObject><Enabled>true</Enabled><PluginID>1</PluginID></Plugin>" +
				"</Plugins>");
			string leftOver = Enqueue("from the last run", "someone@corp.com", Report("Rule://virusscan/virusscan"));
			foreach (string file in Directory.GetFiles(Queue(""), "*.item"))
				File.Move(file, Queue(".inflight/") + Path.GetFileName(file));

			runner.Start(dir);
			string stopped = Enqueue("stop", "other@corp.com", Report("Rule://virusscan/virusscan"));
			WaitUntilQueueIsDone();

			Assert.Equal(new[] { "someone@corp.com" }, runner.StoredUsers(leftOver));
			Assert.Null(runner.StoredUsers(stopped));
			Assert.Empty(Directory.GetFiles(Queue(".failed")));
		}

		/// <summary>A QAS plug-in that ends the plug-in chain for items with the subject "stop".</summary>
		public class StopOnSubject : IPlugin
		{
			public bool Init(IHost Host) { return true; }
			public bool Uninit() { return true; }

			public bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags)
			{
				if ((string)item.Properties[ItemSchema.PROPID_ItemSubject] == "stop")
					flags |= PluginFlags.STOPPLUGINCHAIN;
				return true;
			}
		}

		public class Runner : MarshalByRefObject, IServiceHost
		{
			Coordinator coordinator;
			string configDir;
			public string Errors = "";

			public void Start(string configDir)
			{
				this.configDir = configDir;
				coordinator = new Coordinator();
				if (!coordinator.Init(this) || !coordinator.Start())
					throw new InvalidOperationException("the coordinator did not start: " + Errors);
			}

			public void Stop()
			{
				if (coordinator != null)
					coordinator.Stop();
			}

			/// <summary>Gives the message to carol through the routing agent (029), or to the recipient through that agent; true when the agent took it out of the mail flow.</summary>
			public bool Send(string mime, string agentAssembly = "MEC.ExchangeAgents.LandetroAvRoutingAgent.dll", string to = "carol@corp.example")
			{
				var agent = ExchangeAgents.ExchangeAgentTests.Agent<Microsoft.Exchange.Data.Transport.Routing.RoutingAgent>(agentAssembly);
				return agent.RaiseSubmittedMessage(ExchangeAgents.ExchangeAgentTests.Item(mime, to)).Deleted;
			}

			public string[] StoredUsers(string id)
			{
				return global::Quar.QA.QuarantineAction.GetQuarInstance().GetQuarItemUsers(id);
			}

			public string GetConfigDir() { return configDir; }
			public void LogEvent(string Message, int EventID) { }
			public void LogException(string PluginName, Exception Exception) { Errors += Exception.Message + "\n"; }
			public void LogException(IServicePlugin Plugin, Exception Exception) { Errors += Exception.Message + "\n"; }
		}
	}
}

namespace BackEnd.Tests.QasCoordinator
{
	/// <summary>The coordinator as the README starts the program: listed in ASettings.xml, stopped by Enter.</summary>
	[Collection("Cassini port")]
	public class CoordinatorInHostTests
	{
		[Fact]
		public void EnterStopsTheCoordinatorAndItsPlugins()
		{
			string output = AttendantService.AttendantServiceTests.RunHost(AttendantService.AttendantServiceTests.Root);
			int enter = output.IndexOf("Press Enter");
			Assert.Contains("Plugin QAS.Coordinator started.", output);
			Assert.True(output.IndexOf("NAPlugin: Initializing...ok") < enter);
			Assert.True(output.IndexOf("QAS Coordinator: Full stop") > enter);
			Assert.True(output.IndexOf("NAPlugin: Uninit: ok") > enter);
		}
	}
}
