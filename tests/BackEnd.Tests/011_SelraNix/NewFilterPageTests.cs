using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The quarantine's search folder page (011 NewFilter, Quarantine/newfilter.aspx, the name its code gives it) served by the site as in
	/// SiteTests: a search by sender is saved as a filter of the quarantine store; one with the sender left
	/// empty is refused.
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void NewFilterPageSavesASenderSearchFolderAndRefusesAnEmptySearch()
		{
			foreach (string settings in Directory.GetFiles(Path.Combine(suite, "wwwconf", "settings"), "*.xml"))
				File.WriteAllText(settings, File.ReadAllText(settings).Replace(":8013/", ":" + backEnd.Port + "/"));
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Quarantine/newfilter.aspx";
			string page = Get(ref url);

			string refused = PostBack(ref url, page, "txtName", "empty", "Checkbox6", "on", "txtbxSender", " ", "butCreate", "Save");
			Assert.Contains("<span id=\"keywordWarning\"", refused); // the warning of a field left empty is shown

			string name = "From alice " + Guid.NewGuid().ToString("N");
			url = "http://127.0.0.1:" + port + "/Configuration/Quarantine/newfilter.aspx";
			PostBack(ref url, page, "txtName", name, "Checkbox6", "on", "txtbxSender", "alice@", "butCreate", "Save");
			Hashtable defs;
			backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager().getFilterDefList(out defs);
			IQuarFilterDef saved = null;
			foreach (IQuarFilterDef def in defs.Values)
				if (def.FilterDisplayName == name)
					saved = def;
			Assert.NotNull(saved);
			Assert.Contains("name=\"ItemDisplaySrcAddr\"", saved.FilterDefString);
			foreach (IQuarFilterDef def in defs.Values)
				Assert.NotEqual("empty", def.FilterDisplayName);
		}

		// a date range of one day from one time to a later one is saved
		[Fact]
		public void NewFilterPageSavesADateRangeOfOneDayBetweenTwoTimes()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string name = "One day " + Guid.NewGuid().ToString("N"), url = "http://127.0.0.1:" + port + "/Configuration/Quarantine/newfilter.aspx";
			string range = PostBack(ref url, Get(ref url), "Button1", "Range"); // from day ... to day
			PostBack(ref url, range, "txtName", name, "CheckBox2", "on", "HiddenDayView", "on", "dateBox1", "01/15/2026", "dateBox2", "01/15/2026",
				"CheckBox4", "on", "TextBox1", "9:00:00:AM", "CheckBox5", "on", "Textbox3", "5:00:00:PM", "butCreate", "Save");
			Hashtable defs;
			backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager().getFilterDefList(out defs);
			IQuarFilterDef saved = defs.Values.Cast<IQuarFilterDef>().SingleOrDefault(d => d.FilterDisplayName == name);
			Assert.NotNull(saved);
			Assert.Contains("name=\"ItemDeliveryTime\"", saved.FilterDefString);
		}

		// the list of a saved folder: Edit opens it on the search folder page, whose Save tells the feeds (RemotingURIRSS)
		// and goes on to the search page; Delete tells the feeds and goes on to the search page
		[Fact]
		public void ASavedSearchFolderIsEditedAndDeletedFromItsList()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string name = "From bob " + Guid.NewGuid().ToString("N"), url = "http://127.0.0.1:" + port + "/Configuration/Quarantine/newfilter.aspx";
			PostBack(ref url, Get(ref url), "txtName", name, "Checkbox6", "on", "txtbxSender", "bob@", "butCreate", "Save");
			IQuarFilterManager filters = backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager();
			Hashtable defs;
			filters.getFilterDefList(out defs);
			IQuarFilterDef def = defs.Values.Cast<IQuarFilterDef>().Single(d => d.FilterDisplayName == name);
			string list = "http://127.0.0.1:" + port + "/Configuration/Quarantine/quarantine.aspx?folderID=" + def.FilterId;
			url = list;
			string page = PostBack(ref url, Get(ref url), "editFilter", "Edit search folder");
			Assert.Contains("/Quarantine/newfilter.aspx?editornew=edit&folderID=", url);
			page = PostBack(ref url, page, "txtName", name + " edited", "Checkbox6", "on", "txtbxSender", "bob@", "butCreate", "Save");
			Assert.Contains("/Quarantine/qsubroot.aspx')", page); // on to the search page (RefreshAndOpen), no error page
			filters.loadFilterDef(def.FilterId, out def);
			Assert.Equal(name + " edited", def.FilterDisplayName);

			url = list;
			page = PostBack(ref url, Get(ref url), "deleteFilter", "Delete search folder");
			Assert.Contains("/Quarantine/qsubroot.aspx')", page);
			Assert.NotEqual(QSSRESULT.QSS_OK, filters.loadFilterDef(def.FilterId, out def));
		}
	}
}
