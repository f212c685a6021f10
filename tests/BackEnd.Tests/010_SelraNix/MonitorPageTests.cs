using System.IO;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>The realtime monitor page (010, msecMonitor/monitor.aspx) served by the site as in SiteTests, over the remote monitor (071) of the back end.</summary>
	public partial class SiteTests
	{
		[Fact]
		public void MonitorPageShowsTheCountersAndTheLogTail()
		{
			File.WriteAllText(backEnd.Dir + "logs/counters.txt", "Quarantined=7\nProcessed=42\nRules=3\nCritical=1\n");
			File.WriteAllText(backEnd.Dir + "logs/monitor.log", "first line\nlast line\n");
			foreach (string settings in Directory.GetFiles(Path.Combine(suite, "wwwconf", "settings"), "*.xml"))
				File.WriteAllText(settings, File.ReadAllText(settings).Replace(":8013/", ":" + backEnd.Port + "/").Replace("\"logs\"", "\"" + backEnd.Dir + "logs\""));
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/msecMonitor/monitor.aspx";
			string page = Get(ref url);
			Assert.Matches("<span id=\"numPItems\"[^>]*>42</span>", page);
			Assert.Matches("<span id=\"numQItems\"[^>]*>7</span>", page);
			Assert.Contains("last line", page);
			Assert.Contains(" of MailGuard ", page); // the licence message with the product's name (MEStringsProvider)
		}
	}
}
