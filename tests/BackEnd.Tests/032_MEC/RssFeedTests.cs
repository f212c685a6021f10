using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BackEnd.Tests.RemotingHost;
using MEC.ConfigurationServices;
using ML.Remoting;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.RssFeeds
{
	/// <summary>
	/// The RSS component (032) as the remoting host runs it: created and Init'ed in a process of its
	/// own whose remoting client settings name the configuration back end of the running remoting host
	/// (073 fixture, product folder fx.Dir), its rules database (the general rule as setup lays it, feeds off,
	/// with the OPML privacy id the test writes through ConfigurationService) and the quarantine store, a small
	/// in-process server of the test with the folders the feeds read; the spam quarantine is the store file of SelraNix.ML.Quar (108) in its
	/// default place beside the program (no QuarantinePath/ProductPath: under Mono, System.Web empties
	/// the app settings of a second AppDomain once the component has HTML-encoded a name).
	/// </summary>
	[Collection("Remoting host")]
	public class RssFeedTests : IDisposable
	{
		readonly RemotingHostFixture fx;
		readonly AppDomain domain;
		readonly RssProcess rss;
		readonly string config = Path.Combine(Path.GetTempPath(), "rss" + Guid.NewGuid().ToString("N") + ".config");
		readonly string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quarantine", "spamstore.xml");

		public RssFeedTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			QasCoordinator.CoordinatorTests.SetRuleValue(fx.Get<IRuleDb>("ConfigurationServices"), "Rule://general/<General>", "RSSOPMLGUID", "opml-guid");
			// feeds of an earlier test must not be taken for this one's
			if (Directory.Exists(Path.Combine(fx.Dir, "RSS")))
				Directory.Delete(Path.Combine(fx.Dir, "RSS"), true);
			Directory.CreateDirectory(Path.Combine(fx.Dir, "RSS"));
			Directory.CreateDirectory(Path.GetDirectoryName(store));
			// The component process's remoting settings: client settings (RemotingActivator) and a
			// channel of its own for the test's store server.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string local = "tcp://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			File.WriteAllText(config, "<configuration><system.runtime.remoting><application><client>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"tcp://127.0.0.1:" + fx.Port + "/RemotingHelper\"/>" +
				"<wellknown type=\"SelraNix.ML.QSS.IQuarantineStore, SelraNix.ML.QSS\" url=\"" + local + "QuarantineStore\"/>" +
				"<wellknown type=\"MEC.ConfigurationServices.IRuleDb, MEC.ConfigurationServices\" url=\"tcp://127.0.0.1:" + fx.Port + "/ConfigurationServices\"/>" +
				"</client><channels><channel ref=\"tcp\" port=\"" + local.Split(':')[2].TrimEnd('/') + "\" bindTo=\"127.0.0.1\"/></channels></application></system.runtime.remoting></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = config;
			domain = AppDomain.CreateDomain("RSS component", null, setup);
			rss = (RssProcess)domain.CreateInstanceAndUnwrap(typeof(RssProcess).Assembly.FullName, typeof(RssProcess).FullName);
		}

		[Fact]
		public void RefreshWritesOpmlAndTheFolderFeedMergesSpamAndMalwareNewestFirst()
		{
			DateTime now = DateTime.Now;
			File.WriteAllText(store,
				"<QuarStore><Folder Id=\"f1\"><FilterDefinitionXML><UseCustomDateRange>false</UseCustomDateRange></FilterDefinitionXML></Folder>" +
				"<Item ID=\"spam-old\" ShortID=\"3\" Received=\"" + now.AddHours(-3).ToString("s") + "\" Sender=\"a@spam.test\" Recipients=\"u@corp.test\" Subject=\"\" Module=\"4\" ThreatReport=\"bayes 99%\" />" +
				"<Item ID=\"spam-new\" ShortID=\"4\" Received=\"" + now.AddHours(-1).ToString("s") + "\" Sender=\"b@spam.test\" Recipients=\"u@corp.test\" Subject=\"Cheap &amp; fast\" Module=\"6\" ThreatReport=\"SPF fail\" /></QuarStore>");
			rss.Start(now.AddHours(-2));

			rss.RefreshOPML();
			string opml = rss.GetFeed("foldersOPML.xml", "opml-guid");
			Assert.Contains("<outline type=\"rss\" text=\"Inbox &amp; more\"", opml);
			Assert.Contains("feedName=f1.xml&amp;uniqueid=guid-1", opml);
			Assert.DoesNotContain("f2.xml", opml);     // its feed is off
			Assert.Equal("", rss.GetFeed("foldersOPML.xml", "guess"));

			string xml = WaitForFeed("f1.xml", "guid-1");
			Assert.Equal("", rss.GetFeed("f1.xml", "guid-2"));

			Assert.Contains("/Pages/Default.aspx?MalwareFilterID=f1&amp;SpamFilterID=f1</link>", xml);
			int spamNew = xml.IndexOf("<title>Cheap &amp; fast</title>");
			int malware = xml.IndexOf("<title>Invoice</title>");
			int spamOld = xml.IndexOf("<title>(no subject)</title>");
			Assert.True(spamNew > 0 && malware > spamNew && spamOld > malware, xml);
			Assert.Contains("Pages/Default.aspx?emailID=spam-new</link>", xml);
			Assert.Contains("Pages/Default.aspx?shortID=77&amp;longID=0a1b__</link>", xml);
			Assert.Contains("Sender Policy Framework - SPF fail", xml);
			Assert.Contains("BitDefender - Virus found", xml);
			// the malware recipient and sender come out of their address lists
			Assert.Contains("m@evil.test</TD>", xml);
			Assert.Contains("/o=corp/cn=u2</TD>", xml);    // the first address of the list
		}

		// The special folder "yesterday" asks the spam quarantine for the items of yesterday only.
		[Fact]
		public void YesterdayFolderTakesOnlyYesterdaysSpam()
		{
			File.WriteAllText(store,
				"<QuarStore><Item ID=\"y\" ShortID=\"1\" Received=\"" + DateTime.Today.AddHours(-12).ToString("s") + "\" Subject=\"From yesterday\" Module=\"9\" />" +
				"<Item ID=\"t\" ShortID=\"2\" Received=\"" + DateTime.Today.AddSeconds(1).ToString("s") + "\" Subject=\"From today\" Module=\"9\" /></QuarStore>");
			rss.Start(DateTime.Now);
			rss.RefreshOPML();

			string xml = WaitForFeed("yesterday.xml", "guid-y");
			Assert.Contains("<title>Quarantine - Yesterday</title>", xml);
			Assert.Contains("MalwareFilterID=yesterday&amp;SpamFilterID=yesterday</link>", xml);
			Assert.Contains("<title>From yesterday</title>", xml);
			Assert.Contains("New Senders - ", xml);
			Assert.DoesNotContain("From today", xml);
		}

		string WaitForFeed(string name, string id)
		{
			string feed = Path.Combine(fx.Dir, "RSS", name);
			for (int i = 0; i < 150 && !File.Exists(feed); i++)
				Thread.Sleep(100);
			Thread.Sleep(500);
			return rss.GetFeed(name, id);
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
			File.Delete(store);
			File.Delete(config);
			QasCoordinator.CoordinatorTests.SetRuleValue(fx.Get<IRuleDb>("ConfigurationServices"), "Rule://general/<General>", "RSSOPMLGUID", "");
		}
	}

	/// <summary>The remoting host's process for the RSS component: client settings, the store server, the component.</summary>
	public class RssProcess : MarshalByRefObject
	{
		MEC.RSSRemotePlugin.RSSRemotePlugin plugin;

		public void Start(DateTime malwareReceived)
		{
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			RemotingServices.Marshal(new Store(malwareReceived), "QuarantineStore");

			plugin = new MEC.RSSRemotePlugin.RSSRemotePlugin();
			Assert.True(((IRemotingComponent)plugin).Init(AppDomain.CurrentDomain.BaseDirectory));
		}

		public void RefreshOPML()
		{
			plugin.RefreshOPML();
		}

		public string GetFeed(string name, string id)
		{
			return plugin.getFeed(name, id);
		}
	}

	/// <summary>Quarantine store with folders f1 (feed on, one malware item), f2 (feed off) and the special folder yesterday.</summary>
	class Store : MarshalByRefObject, IQuarantineStore
	{
		readonly Folders folders;
		public Store(DateTime malwareReceived) { folders = new Folders(malwareReceived); }
		public IQuarFilterManager getQuarFilterManager() { return folders; }
		public IQuarInput getQuarInput() { throw new NotSupportedException(); }
		public IQuarManageItem getQuarManageItem() { throw new NotSupportedException(); }
		public IQuarMaintenance getQuarMaintenance() { throw new NotSupportedException(); }
		public MEC.TicketManager.Base.ITicketManager getQuarTicketManager() { throw new NotSupportedException(); }
		public IQuarAudit getQuarAudit() { throw new NotSupportedException(); }
		public event QssEventDeltaHandler QssEventDelta { add { } remove { } }
	}

	class Folders : MarshalByRefObject, IQuarFilterManager
	{
		readonly Hashtable defs = new Hashtable();
		readonly DateTime malwareReceived;

		public Folders(DateTime malwareReceived)
		{
			this.malwareReceived = malwareReceived;
			defs["f1"] = new QuarFilterDef("f1", "Inbox & more", false, false, 0, true, 5, 10, true, "guid-1", "", "");
			defs["f2"] = new QuarFilterDef("f2", "Other", false, false, 0, false, 5, 10, true, "guid-2", "", "");
			defs["yesterday"] = new QuarFilterDef("yesterday", "Yesterday", true, false, 0, true, 5, 10, true, "guid-y", "", "");
		}

		public QSSRESULT loadFilterDef(string id, out IQuarFilterDef def)
		{
			def = (IQuarFilterDef)defs[id];
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getFilterDefList(out Hashtable list)
		{
			list = (Hashtable)defs.Clone();
			return QSSRESULT.QSS_OK;
		}

		public IQuarSnapShotFromFilter getQuarSnapShotFromFilter(IQuarFilterDef def, QuarSortPropsCollection sort, int itemsPerPage)
		{
			Hashtable item = new Hashtable();
			item["ItemIdShort"] = "77";
			item["ItemId"] = "{0a1b}";
			item["ItemDeliveryTime"] = malwareReceived.ToString();
			item["ItemTopThreatError"] = "Virus found";
			item["ItemSubject"] = "Invoice";
			item["ItemDisplaySrcAddr"] = "Mallory [SMTP:m@evil.test]";
			item["ItemDisplayDstAddr"] = "[EX:/o=corp/cn=u2];[SMTP:u2@corp.test]";
			item["ItemTopThreatPlugInId"] = 16;
			return new Snapshot(def.FilterId == "f1" ? new ArrayList { item } : new ArrayList());
		}

		public QSSRESULT getFilterIdList(out ArrayList list) { throw new NotSupportedException(); }
		public QSSRESULT getFilterIdListByMask(ulong mask, out ArrayList list) { throw new NotSupportedException(); }
		public QSSRESULT createFilterDef(out IQuarFilterDef def) { throw new NotSupportedException(); }
		public System.Collections.Generic.IDictionary<string, Hashtable> getListDefinedFilterByContext(string context) { throw new NotSupportedException(); }
		public QSSRESULT createFilterDef(out IQuarFilterDef def, string id) { throw new NotSupportedException(); }
		public QSSRESULT createFilterDefForMEC(out IQuarFilterDef def, string id) { throw new NotSupportedException(); }
		public QSSRESULT purgeFilterDef(string id) { throw new NotSupportedException(); }
		public QSSRESULT saveFilterDef(IQuarFilterDef def) { throw new NotSupportedException(); }
		public QSSRESULT getFilterDefListByMask(ulong mask, out Hashtable list) { throw new NotSupportedException(); }
		public IQuarSnapShotFromFilter getQuarSnapShotFromFilter(string id, QuarSortPropsCollection sort, int itemsPerPage) { throw new NotSupportedException(); }
	}

	class Snapshot : MarshalByRefObject, IQuarSnapShotFromFilter
	{
		readonly ArrayList items;
		public Snapshot(ArrayList items) { this.items = items; }
		public QSSRESULT getNumPages(out int pages) { pages = items.Count > 0 ? 1 : 0; return QSSRESULT.QSS_OK; }
		public QSSRESULT getPage(int page, out ArrayList pageItems) { pageItems = items; return QSSRESULT.QSS_OK; }
		public QSSRESULT getNumOfItems(out int count) { count = items.Count; return QSSRESULT.QSS_OK; }
		public QSSRESULT refreshSnapShot(IQuarFilterDef def, QuarSortPropsCollection sort, int itemsPerPage) { throw new NotSupportedException(); }
		public void Dispose() { }
	}
}
