using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.StringsProviderPart
{
	/// <summary>
	/// MEStringsProvider as a page creates it (new, BeginInit, EndInit), in a request of a web site (an
	/// ASP.NET application domain over a folder) whose ~/strings holds the shipped strings.xml and whose
	/// ~/settings/registrykey_web.ini names the suite's registry key with the product and company names.
	/// </summary>
	public class MEStringsProviderTests : IDisposable
	{
		readonly string site = Path.Combine(Path.GetTempPath(), "stringssite" + Guid.NewGuid().ToString("N"));
		readonly string suiteKey = @"SOFTWARE\BackEndTests\Suite" + Guid.NewGuid().ToString("N");
		readonly StringsProbe probe;

		public MEStringsProviderTests()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string sub in new[] { "bin", "strings", "settings" })
				Directory.CreateDirectory(Path.Combine(site, sub));
			foreach (string dll in new[] { "BackEnd.Tests.dll", "MailEssentials.StringsProvider.dll", "LANDETRO.Common.dll" })
				File.Copy(Path.Combine(bin, dll), Path.Combine(site, "bin", dll));
			File.Copy(Path.Combine(bin, "strings", "strings.xml"), Path.Combine(site, "strings", "strings.xml"));
			File.WriteAllText(Path.Combine(site, "settings", "registrykey_web.ini"), "[registrykey]\r\nsuitekey=" + suiteKey + "\r\n");
			using (RegistryKey product = Registry.LocalMachine.CreateSubKey(suiteKey + @"\StandardSchema\CSEC\ProductName"))
			{
				product.SetValue("Short", "MailGuard");
				product.SetValue("Long", "MailGuard Server");
			}
			using (RegistryKey company = Registry.LocalMachine.CreateSubKey(suiteKey + @"\StandardSchema\CSEC\CompanyName"))
			{
				company.SetValue("Short", "Contoso");
				company.SetValue("Long", "Contoso Ltd");
			}
			probe = (StringsProbe)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(StringsProbe), "/", site);
		}

		[Fact]
		public void ProviderReturnsTheStringOfItsFileAndEmptyForAMissingId()
		{
			bool english;
			Assert.Equal("Settings saved.", probe.GetString("en-US", "settingsSaved", out english));
			Assert.Equal("MailGuard is not licensed for virus scanning. Contact Contoso Ltd.", probe.GetString("en-US", "/virusscan_ascx.NotLicensed", out english));
			Assert.Equal(string.Empty, probe.GetString("en-US", "noSuchString", out english));
		}

		[Fact]
		public void StringMissingFromTheTranslationComesInEnglish()
		{
			Directory.CreateDirectory(Path.Combine(site, "strings", "de"));
			File.WriteAllText(Path.Combine(site, "strings", "de", "strings.xml"),
				"<strings><string id=\"settingsSaved\">Einstellungen gespeichert.</string></strings>");

			bool english;
			Assert.Equal("Einstellungen gespeichert.", probe.GetString("de-DE", "settingsSaved", out english));
			Assert.False(english);
			Assert.Equal("Licensed", probe.GetString("de-DE", "licensed", out english));
			Assert.True(english);
		}

		[Fact]
		public void PageControlWithoutAStringForItsIdGetsTheStringOfItsSecondId()
		{
			File.WriteAllText(Path.Combine(site, "strings", "strings.xml"),
				"<strings><string id=\"/Localized_aspx.lblHeading\">Welcome to [LongProductName]</string></strings>");

			Assert.Equal("Welcome to MailGuard Server", probe.RenderLocalizedLabel("lblTitle", "lblHeading"));
		}

		[Fact]
		public void PageStringComesFromThePageIdThenTheSharedIdElseNull()
		{
			File.WriteAllText(Path.Combine(site, "strings", "strings.xml"),
				"<strings><string id=\"/Localized_aspx.Tab1\">Options</string><string id=\"Tab1\">Tab one</string><string id=\"Tab2\">Actions</string></strings>");

			Assert.Equal("Options|Actions|(null)", probe.PageStrings("Tab1", "Tab2", "Tab3"));
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(suiteKey, false);
			Directory.Delete(site, true);
		}
	}

	/// <summary>Runs in the web site's application domain: one request, one provider.</summary>
	public class StringsProbe : MarshalByRefObject
	{
		public string GetString(string uiCulture, string id, out bool english)
		{
			CultureInfo before = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
			HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("default.aspx", "", new StringWriter()));
			try
			{
				MEStringsProvider provider = new MEStringsProvider();
				provider.BeginInit();
				provider.EndInit();
				return provider.GetString(id, out english);
			}
			finally
			{
				HttpContext.Current = null;
				Thread.CurrentThread.CurrentUICulture = before;
			}
		}

		/// <summary>Runs a page through its request: a label localized by the provider's settings.</summary>
		public string RenderLocalizedLabel(string controlId, string controlId2)
		{
			HttpContext context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("localized.aspx", "", new StringWriter()));
			HttpContext.Current = context;
			try
			{
				LocalizedPage page = new LocalizedPage();
				StringsProviderSetting setting = new StringsProviderSetting();
				setting.ControlID = controlId;
				setting.ControlID2 = controlId2;
				page.Provider.Settings.Add(setting);
				page.ProcessRequest(context);
				return page.Title.Text;
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		/// <summary>Strings of a page's own strings provider control, asked for without a control.</summary>
		public string PageStrings(params string[] ids)
		{
			HttpContext context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("localized.aspx", "", new StringWriter()));
			HttpContext.Current = context;
			try
			{
				LocalizedPage page = new LocalizedPage();
				page.ProcessRequest(context);
				string[] strings = new string[ids.Length];
				for (int i = 0; i < ids.Length; i++)
					strings[i] = page.Strings.GetString(null, ids[i]) ?? "(null)";
				return string.Join("|", strings);
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		class LocalizedPage : Page
		{
			public readonly Label Title = new Label();
			public readonly MEStringsProvider Provider = new MEStringsProvider();
			public readonly LANDETRO.Common.Web.Localization.StringsProvider Strings = new LANDETRO.Common.Web.Localization.StringsProvider();

			protected override void OnInit(EventArgs e)
			{
				base.OnInit(e);
				Title.ID = "lblTitle";
				Controls.Add(Title);
				Controls.Add(Provider);
				Controls.Add(Strings);
			}

			// As the class ASP.NET compiles from localized.aspx.
			public override string ToString()
			{
				return "ASP.localized_aspx";
			}
		}
	}
}
