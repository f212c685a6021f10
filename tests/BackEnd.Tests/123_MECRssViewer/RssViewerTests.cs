using System;
using System.IO;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The RSS viewer pages (123, folder RssViewer/ of the site served as in SiteTests): a quarantine folder's feed
	/// through the RSS remote plug-in (032) for an administrator, the access denied page for a user without RSS access.
	/// The feed file is the one the plug-in writes for a folder with a feed (laid here, as the plug-in's writer makes it
	/// when the RSS setting of the rules database is on).
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void RssViewerGivesAFoldersFeedToAnAdministratorOnly()
		{
			IQuarFilterManager filters = backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager();
			IQuarFilterDef def;
			filters.createFilterDef(out def);
			def.FilterDisplayName = "Feed folder";
			def.RssFeedEnabled = true;
			def.RssPrivacyGuid = Guid.NewGuid().ToString();
			filters.saveFilterDef(def);
			Directory.CreateDirectory(backEnd.Dir + "RSS");
			File.WriteAllText(backEnd.Dir + "RSS/" + def.FilterId + ".xml", "<rss version=\"2.0\"><channel><title>Feed folder</title></channel></rss>");
			int port = Start();
			string feed = "http://127.0.0.1:" + port + "/Configuration/RssViewer/Default.aspx?feedName=" + def.FilterId + ".xml&uniqueid=" + def.RssPrivacyGuid;

			LogIn(port, "daemon", "secret");
			string url = feed;
			Get(ref url);
			Assert.EndsWith("/Configuration/RssViewer/AccessDenied.aspx", new Uri(url).AbsolutePath, StringComparison.OrdinalIgnoreCase);

			LogIn(port, "root", "secret");
			url = feed;
			Assert.Equal("<rss version=\"2.0\"><channel><title>Feed folder</title></channel></rss>", Get(ref url)); // flushed: framed once
		}
	}
}
