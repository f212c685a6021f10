using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The site's strings: every id that the built page code (109, 011, 097 with 128, 054) looks up literally,
	/// the Microsoft 365 tab's T("...") ("/Ms365_ascx." + id) and the served markup's strings provider settings
	/// ("/page_aspx.ControlID" or CustomStringID) is in Configuration/strings/strings.xml (ids match without case).
	/// </summary>
	public class SiteStringsTests
	{
		static readonly string Root = BackEnd.Tests.RemotingHost.RemotingHostFixture.Root;

		[Fact]
		public void EveryIdTheSiteLooksUpIsInTheStringsFile()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(Root, "Configuration", "strings", "strings.xml"));
			HashSet<string> ids = new HashSet<string>(doc.SelectNodes("/strings/string").Cast<XmlElement>().Select(s => s.GetAttribute("id")), StringComparer.OrdinalIgnoreCase);

			List<string> missing = new List<string>();
			foreach (string part in new[] { "109_SelraNixConfiguration", "011_SelraNix", "097_LANDETROCommonWebFEViews", "128_LANDETROCommonWebFEViews", "054_MECReportingUI" })
				foreach (string file in Directory.GetFiles(Path.Combine(Root, part, "src"), "*.cs", SearchOption.AllDirectories))
				{
					if (file.Contains("/src/Configuration/")) // the older page copies that the build leaves out
						continue;
					string code = File.ReadAllText(file);
					foreach (Match m in Regex.Matches(code, "\\.GetString\\(\\s*\"([^\"]*)\"\\s*\\)"))
						if (!ids.Contains(m.Groups[1].Value))
							missing.Add(m.Groups[1].Value);
					// GetString(control, "id"): the page's "/class.id", else the id itself
					foreach (Match m in Regex.Matches(code, "\\.GetString\\(\\s*[\\w.]+\\s*,\\s*\"([^\"]*)\"\\s*\\)"))
						if (!ids.Contains(m.Groups[1].Value) && !ids.Any(i => i.EndsWith("." + m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
							missing.Add(m.Groups[1].Value);
					if (file.EndsWith("Ms365Tab.aspx.cs"))
						foreach (Match m in Regex.Matches(code, "\\bT\\(([^;]*?)\\)"))
							foreach (Match id in Regex.Matches(m.Groups[1].Value, "\"([^\"]*)\""))
								if (!ids.Contains("/Ms365_ascx." + id.Groups[1].Value))
									missing.Add("/Ms365_ascx." + id.Groups[1].Value);
				}
			foreach (string file in Directory.GetFiles(Path.Combine(Root, "Configuration"), "*.as?x", SearchOption.AllDirectories))
			{
				string page = "/" + Path.GetFileName(file).Replace('.', '_') + ".";
				foreach (Match m in Regex.Matches(File.ReadAllText(file), "<me:StringsProviderSetting ControlID=\"([^\"]*)\"(?: CustomStringID=\"([^\"]*)\")?"))
				{
					string id = m.Groups[2].Success ? m.Groups[2].Value : page + m.Groups[1].Value;
					if (!ids.Contains(id))
						missing.Add(id);
				}
			}
			Assert.Equal(new string[0], missing.Distinct().ToArray());
		}
	}
}
