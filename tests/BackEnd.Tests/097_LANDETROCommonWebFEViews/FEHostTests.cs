using System;
using System.IO;
using System.Web;
using System.Xml;
using LANDETRO.Common.Web.FECore;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>FEHost: the node of the requested page in the navigation tree and its parameters.</summary>
	public class FEHostTests : IDisposable
	{
		const string Tree = @"<Tree>
  <Param Name='stylesheet' Value='~/Styles/site.css' />
  <Param Name='RemotingURI' Value='tcp://127.0.0.1:8013/ConfigurationServices' />
  <Node Name='Quarantine' Path='Quarantine' Page='qsubroot.aspx'>
    <Param Name='RemotingURI' Value='tcp://127.0.0.1:8013/QuarantineStore' />
    <Node Name='Spam' Page='quarantine.aspx?folderID=3' />
    <Node Name='Virus' Page='quarantine.aspx?folderID=4' />
    <Node Name='Mine' Page='quarantine.aspx?folderID=7' User='HOST\bob' />
    <Node Name='Theirs' Page='quarantine.aspx?folderID=8' User='HOST\eve' />
  </Node>
  <Node Name='Help' Page='redirect.aspx?to=help'><Param Name='URL' Value='http://127.0.0.1/help' /></Node>
</Tree>";

		readonly string file = Path.Combine(Path.GetTempPath(), "feconfig" + Guid.NewGuid().ToString("N") + ".xml");

		public FEHostTests()
		{
			File.WriteAllText(file, Tree);
			// trace settings are read before a request context exists (outside a web site they cannot be read in one)
			System.Diagnostics.Trace.Listeners.Count.ToString();
		}

		public void Dispose()
		{
			HttpContext.Current = null;
			File.Delete(file);
		}

		FEHost Parse(string url, string query)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", url, query), new HttpResponse(TextWriter.Null));
			FEHost host = new FEHost("/Configuration", "/Configuration/master.aspx", file);
			Assert.True(host.ParseRequest());
			Assert.Same(host, HttpContext.Current.Items["FEHost"]);
			return host;
		}

		[Fact]
		public void ParametersComeFromTheNearestNodeOfTheRequestedPage()
		{
			FEHost host = Parse("http://127.0.0.1/Configuration/Quarantine/quarantine.aspx", "folderID=4&page=2");

			Assert.Equal("Virus", ((XmlElement)host.GetNode()).GetAttribute("Name"));
			Assert.Equal("/Configuration/Quarantine/quarantine.aspx", host.GetOriginalPath());
			Assert.Equal("/Configuration/master.aspx", host.GetNewPath());
			Assert.Equal("tcp://127.0.0.1:8013/QuarantineStore", host.GetParameter("RemotingURI"));
			Assert.Equal("~/Styles/site.css", host.GetParameter("stylesheet"));
			Assert.Null(host.GetParameter("URL"));
		}

		[Fact]
		public void PageOutsideTheTreeGetsTheTreeParameters()
		{
			FEHost host = Parse("http://127.0.0.1/Configuration/Quarantine/other.aspx", "");

			Assert.Null(host.GetNode());
			Assert.Equal("tcp://127.0.0.1:8013/ConfigurationServices", host.GetParameter("RemotingURI"));
		}

		[Fact]
		public void RequestOutsideTheApplicationOrWithoutTreeIsNotParsed()
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/Other/page.aspx", ""), new HttpResponse(TextWriter.Null));
			Assert.False(new FEHost("/Configuration", "/Configuration/master.aspx", file).ParseRequest());

			HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/Configuration/page.aspx", ""), new HttpResponse(TextWriter.Null));
			Assert.False(new FEHost("/Configuration", "/Configuration/master.aspx", file + ".missing").ParseRequest());
			Assert.Null(HttpContext.Current.Items["FEHost"]);
		}

		[Fact]
		public void RemoveUserNodeRemovesOnlyThatUsersNodeAndSavesTheTree()
		{
			FEHost host = Parse("http://127.0.0.1/Configuration/Quarantine/qsubroot.aspx", "");

			host.RemoveUserNode("quarantine.aspx?folderID=3", "");          // not a user node
			host.RemoveUserNode("quarantine.aspx?folderID=8", @"HOST\bob"); // another user's node
			host.RemoveUserNode("quarantine.aspx?folderID=7");

			XmlDocument saved = new XmlDocument();
			saved.Load(file);
			Assert.NotNull(saved.SelectSingleNode("//Node[@Name='Spam']"));
			Assert.NotNull(saved.SelectSingleNode("//Node[@Name='Theirs']"));
			Assert.Null(saved.SelectSingleNode("//Node[@Name='Mine']"));
			Assert.Null(((XmlDocument)host.GetTree()).SelectSingleNode("//Node[@Name='Mine']"));
		}
	}
}
