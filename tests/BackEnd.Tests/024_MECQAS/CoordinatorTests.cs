using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using LANDETRO.ML.MiddleMan;
using MEC;
using MEC.ConfigurationServices;
using MEC.QAS;
using MailEssentials.Utilities.NativeWrappers;
using ML.Svc;
using Xunit;

namespace BackEnd.Tests.QasCoordinator
{
	/// <summary>
	/// The QAS coordinator (024) in an AppDomain of its own, initialized and started as the service
	/// host does, over items that producers put into its MiddleMan queue. It loads the plug-ins of the
	/// shipped bin/qasc.xml (or a list of the test's). The rule database that the coordinator and the
	/// plug-ins reach through remoting is Jet in the product, which cannot run here: the runner
	/// publishes a small one at the coordinator's client row, next to the quarantine store (108) and
	/// the configuration back end.
	/// </summary>
	public class CoordinatorTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "qas" + Guid.NewGuid().ToString("N")) + "/";
		readonly AppDomain domain;
		readonly Runner runner;

		public CoordinatorTests()
		{
			int port = FreePort();
			string url = "tcp://127.0.0.1:" + port + "/";
			foreach (string d in new[] { "MiddleQueue", "Raw", "pickup", "temp", "Templates/notifymanager", "Templates/notifyuser" })
				Directory.CreateDirectory(dir + d);
			foreach (string t in new[] { "notifymanager", "notifyuser" })
			{
				File.WriteAllText(dir + "Templates/" + t + "/subject.txt", Xsl(t + ": <xsl:value-of select=\"/properties/infringedrules/rule\"/> / <xsl:value-of select=\"/properties/itemsubject\"/> after <xsl:value-of select=\"/properties/qaspluginlist\"/>"));
				File.WriteAllText(dir + "Templates/" + t + "/text.txt", Xsl("<xsl:value-of select=\"/properties\"/>"));
			}
			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				"<add key=\"ProductPath\" value=\"" + AttendantService.AttendantServiceTests.Root + "\"/>" +
				"<add key=\"MalwareMiddleQueuePath\" value=\"" + dir + "MiddleQueue\"/>" +
				"<add key=\"AntispamMiddleQueuePath\" value=\"" + dir + "Raw\"/>" +
				"<add key=\"QASubmissionMinutes\" value=\"600\"/>" +
				"<add key=\"QuarantinePath\" value=\"" + dir + "Quarantine\"/>" +
				"<add key=\"TemplatePath\" value=\"" + dir + "Templates\"/>" +
				"<add key=\"TempPath\" value=\"" + dir + "temp\"/>" +
				"<add key=\"PickupDirectoryPath\" value=\"" + dir + "pickup\"/>" +
				"<add key=\"ModExch\" value=\"3\"/>" +
				"<add key=\"SettingsDir\" value=\"" + dir + "\"/>" +
				"</appSettings><system.runtime.remoting><application><channels>" +
				"<channel ref=\"tcp\" name=\"qas\" port=\"" + port + "\" bindTo=\"127.0.0.1\"/>" +
				"</channels><client>" +
				"<wellknown type=\"MEC.ConfigurationServices.IRuleDb, MEC.ConfigurationServices\" url=\"" + url + "Rules\"/>" +
				"<wellknown type=\"SelraNix.ML.Quar.IQuar, SelraNix.ML.Quar\" url=\"" + url + "Quar\"/>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"" + url + "RemotingHelper\"/>" +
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

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Xsl(string body)
		{
			return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>" +
				"<xsl:template match=\"/\">" + body + "</xsl:template></xsl:stylesheet>";
		}

		static string Report(string rule)
		{
			return "<ThreatReport><threat><threatpluginid>7</threatpluginid><threatinfringedruleid>" + rule +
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
				{ ns + "quarantine/pluginid", 7 },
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

		[Fact]
		public void ItemsGoThroughThePluginsAndAMalformedReportIsAbortedToFailed()
		{
			runner.Start(AttendantService.AttendantServiceTests.Root + "/bin/", dir);
			string first = Enqueue("win a prize", "someone@corp.com", Report("Rule://contentchecking/1"));
			string second = Enqueue("cheap pills", "other@corp.com", Report("Rule://contentchecking/2"));
			Enqueue("broken", "third@corp.com", "<ThreatReport><threat>");
			WaitUntilQueueIsDone();

			// the quarantine action stored both messages, each for its recipient
			Assert.Equal(new[] { "someone@corp.com" }, runner.StoredUsers(first));
			Assert.Equal(new[] { "other@corp.com" }, runner.StoredUsers(second));
			Assert.Equal(File.ReadAllText(dir + "Raw/" + first + ".eml"), File.ReadAllText(dir + "Quarantine/" + first + ".eml"));
			// the notification plug-in told the manager about the rule that asks for it (rule 1), after
			// the routing (3) and quarantine (1) plug-ins, in the priority order of qasc.xml
			string[] mails = Directory.GetFiles(dir + "pickup");
			string mail = File.ReadAllText(Assert.Single(mails));
			Assert.Contains("Subject: notifymanager: Keyword rule / win a prize after 3;1;", mail);
			Assert.Contains("X-Receiver: admin@corp.com", mail);
			// the malformed report was aborted to the failed queue
			Assert.Single(Directory.GetFiles(Queue(".failed")));
			Assert.Contains("PropertyDataCorrupt", runner.Errors);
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
			string leftOver = Enqueue("from the last run", "someone@corp.com", Report("Rule://contentchecking/2"));
			foreach (string file in Directory.GetFiles(Queue(""), "*.item"))
				File.Move(file, Queue(".inflight/") + Path.GetFileName(file));

			runner.Start(dir, dir);
			string stopped = Enqueue("stop", "other@corp.com", Report("Rule://contentchecking/2"));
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

			public void Start(string configDir, string storeDir)
			{
				this.configDir = configDir;
				coordinator = new Coordinator();
				Assert.True(coordinator.Init(this));
				Rules rules = new Rules();
				rules.Add("Rule://contentchecking/1", "Keyword rule", "contentchecking", true, false, true);
				rules.Add("Rule://contentchecking/2", "Attachment rule", "contentchecking", true, false, false);
				Rule general = new Rule("Rule://general/<General>");
				general.Values["MANAGEREMAIL"] = "admin@corp.com";
				general.Lists["LOCALDOMAIN"] = new ArrayList { "corp.com" };
				rules.All[general.Id] = general;
				RemotingServices.Marshal(rules, "Rules");
				var store = new SelraNix.ML.Quar.QuarStore();
				RemotingServices.Marshal(store, "Quar");
				store.Init(storeDir);
				RemotingServices.Marshal(new MEC.Configuration.RemotingHelper(), "RemotingHelper");
				// client and server share this domain: two coordinator threads that get one rule marshalled for the
				// first time at once met a SerializationException in Mono's remoting, so the rules are marshalled now
				foreach (Rule r in rules.All.Values)
					RemotingServices.Marshal(r);
				Assert.True(coordinator.Start());
			}

			public void Stop()
			{
				if (coordinator != null)
					coordinator.Stop();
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

		/// <summary>The rule database the coordinator and the plug-ins read (Jet in the product).</summary>
		public class Rules : MarshalByRefObject, IRuleDb
		{
			public readonly Dictionary<string, Rule> All = new Dictionary<string, Rule>();

			public void Add(string id, string name, string type, bool block, bool notifyUser, bool notifyManager)
			{
				Rule r = new Rule(id);
				r.Values["DISPLAYNAME"] = name;
				r.Values["RULETYPE"] = type;
				r.Values["BLOCK"] = block;
				r.Values["NOTIFYUSER"] = notifyUser;
				r.Values["NOTIFYMANAGER"] = notifyManager;
				r.Values["RECORDID"] = id;
				r.Values["EXCLUDE"] = true;
				All[id] = r;
			}

			public IRule Read(string strRuleID) { return All[strRuleID]; }
			public object GetDBValue(int iValueID) { return 1; }
			public IRule GetNewRule(string strRuleID) { throw new NotSupportedException(); }
			public IEnumRules EnumRules(string strUserID, string strRuleType) { throw new NotSupportedException(); }
			public void Write(IRule rule, bool bFailIfExists) { throw new NotSupportedException(); }
			public void Delete(string strRuleID) { throw new NotSupportedException(); }
			public void TriggerUSNUpdate() { }
			public override object InitializeLifetimeService() { return null; }
		}

		public class Rule : MarshalByRefObject, IRule
		{
			public readonly string Id;
			public readonly Hashtable Values = new Hashtable();
			public readonly Dictionary<string, ArrayList> Lists = new Dictionary<string, ArrayList>();
			public Rule(string id) { Id = id; }

			public object GetValue(string strValueID) { return Values[strValueID]; }
			public IRuleValueList GetValueEx(string strValueID) { return new ValueList(Lists[strValueID]); }
			public IEnumUsers EnumUsers() { return new Users(); }
			public void Close() { }
			public void AddUser(string strUserID) { throw new NotSupportedException(); }
			public void DeleteUser(string strUserID) { throw new NotSupportedException(); }
			public void SetValue(string strValueID, object Value) { throw new NotSupportedException(); }
			public void SetValueEx(string strValueID, IRuleValueList Value) { throw new NotSupportedException(); }
			public override object InitializeLifetimeService() { return null; }
		}

		public class ValueList : MarshalByRefObject, IRuleValueList
		{
			readonly ArrayList values;
			public ValueList(ArrayList values) { this.values = values; }
			public int Count { get { return values.Count; } }
			public object GetValue(string strValueID, int Index) { return values[Index] is IDictionary ? ((IDictionary)values[Index])[strValueID] : values[Index]; }
			public void Close() { }
			public void AddValue(string strValueID, object Value) { throw new NotSupportedException(); }
			public void DeleteValue(int Index) { throw new NotSupportedException(); }
			public int FindValue(string strValueID, int Index, object Value) { throw new NotSupportedException(); }
			public void SetValue(string strValueID, int Index, object Value) { throw new NotSupportedException(); }
		}

		public class Users : MarshalByRefObject, IEnumUsers
		{
			public string CurrentUser { get { return null; } }
			public object Current { get { return null; } }
			public bool MoveNext() { return false; }
			public void Reset() { }
			public void Close() { }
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
