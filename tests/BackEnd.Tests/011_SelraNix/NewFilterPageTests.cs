using System;
using System.Collections;
using System.IO;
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
	}
}
