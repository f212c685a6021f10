using System;
using System.IO;
using Xunit;
namespace BackEnd.Tests.FEViews
{
	public partial class SiteTests
	{
		[Fact]
		public void ZzScratchDump()
		{
			string pages = Environment.GetEnvironmentVariable("DUMP_PAGES");
			if (pages == null) return;
			int port = Start();
			LogIn(port, "root", "secret");
			foreach (string p in pages.Split(','))
			{
				string html;
				try { html = Page(port, p); } catch (System.Net.WebException ex) { html = "WEBEX " + ex.Message + (ex.Response != null ? new StreamReader(ex.Response.GetResponseStream()).ReadToEnd() : ""); }
				File.WriteAllText("/tmp/i19/" + p.Split('?')[0] + ".html", html);
			}
		}
	}
}
