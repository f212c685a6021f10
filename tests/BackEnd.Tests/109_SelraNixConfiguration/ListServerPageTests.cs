using System.IO;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>The list server editor (109 ListServer, page methods) over a list database that exists, logged in as a full administrator.</summary>
	public partial class SiteTests
	{
		static string SaveList(string name, string footer, string path, string inserts)
		{
			return "{\"type\":0,\"name\":\"" + name + "\",\"listName\":\"news\",\"domain\":\"example.test\",\"isUnsubscribeNDRAndMove\":false,\"NDRFolder\":\"\"," +
				"\"dbType\":0,\"dbPath\":\"" + path + "\",\"dbServer\":\"\",\"dbDatabase\":\"\",\"table\":\"news_subscribers\",\"dbUsername\":\"\",\"dbPassword\":\"\"," +
				"\"htmlFooter\":\"\",\"textFooter\":\"" + footer + "\",\"permissions\":\"\",\"isPermissionPasswordRequired\":false,\"permissionPassword\":\"\"," +
				"\"isDeleteUsersOnUnsubscribe\":false,\"insertArray\":\"" + inserts + "\",\"deleteArray\":\"\"}";
		}

		[Fact]
		public void ListServerEditorSavesAListWhoseDatabaseExistsAndReadsItBack()
		{
			// The Access file that ADOX would create is an empty database file here; the page's CreateDB makes its subscribers table.
			string path = Path.Combine(backEnd.Dir, "news.mdb");
			File.WriteAllBytes(path, new byte[0]);
			int port = Start();
			LogIn(port, "root", "secret");

			Page(port, "ListServer.aspx?Id=new");
			Assert.Equal("{\"d\":true}", PageMethod(port, "ListServer.aspx", "IsDBExist", "{\"type\":0,\"path\":\"" + path + "\",\"server\":\"\",\"database\":\"\",\"username\":\"\",\"password\":\"\"}"));
			Assert.Equal("{\"d\":true}", PageMethod(port, "ListServer.aspx", "CreateDB", "{\"type\":0,\"path\":\"" + path + "\",\"jetTable\":\"news_subscribers\",\"sqlTable\":\"\"," +
				"\"server\":\"\",\"database\":\"\",\"username\":\"\",\"password\":\"\"}"));
			// "List tables": the file's tables, read through the Jet stand-in's schema
			Assert.Contains("\"AvailableTables\":[\"news_subscribers\"]", PageMethod(port, "ListServer.aspx", "LoadExistingDB", "{\"type\":0,\"path\":\"" + path + "\",\"server\":\"\",\"database\":\"\",\"username\":\"\",\"password\":\"\"}"));
			PageMethod(port, "ListServer.aspx", "Save", SaveList("News", "", path, "ann@example.test|Ann|Lee|Contoso|false"));
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			string id = helper.GetListServerList().Find(l => l.Name == "News").Id;

			// the list opened in the editor: two changes (its name and its text footer) and a second subscriber
			Page(port, "ListServer.aspx?Id=" + id);
			Assert.Contains("\"Name\":\"News\"", PageMethod(port, "ListServer.aspx", "Load", "{}"));
			PageMethod(port, "ListServer.aspx", "Save", SaveList("Newsletter", "Unsubscribe: reply STOP", path, "bob@example.test|Bob|Ray||false"));
			Page(port, "ListServer.aspx?Id=" + id);
			string list = PageMethod(port, "ListServer.aspx", "Load", "{}");
			Assert.Contains("\"Name\":\"Newsletter\"", list);
			Assert.Contains("\"PlainTextFooter\":\"Unsubscribe: reply STOP\"", list);
			Assert.Equal(new[] { "ann@example.test", "bob@example.test" }, helper.GetListServerInfo(id).Subscribers.ConvertAll(s => s.Email).ToArray());
		}
	}
}
