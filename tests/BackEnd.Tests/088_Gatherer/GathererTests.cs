using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BackEnd.Tests.Xml2Gui;
using Gatherer;
using System.IO.Compression;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.Gatherer
{
	/// <summary>
	/// Runs the Gatherer's controller as Program.Main starts it (progress view first, then the legal view), with the
	/// product's install path in the registry pointing at a product folder, and submits the form with a local-only
	/// view (the form the program shows always uploads). The logs are gathered and zipped into the support folder.
	/// </summary>
	[Collection("Current directory")]
	public class GathererTests : IDisposable
	{
		readonly string product = Path.Combine(Path.GetTempPath(), "gatherer" + Guid.NewGuid().ToString("N"));
		static readonly string Support = Path.Combine(Path.GetTempPath(), "LANDETRO Software", "Support");

		class LocalOnlyView : IGathererView
		{
			public IGathererController Controller { get; set; }
			public bool IsNewCase => true;
			public bool LocalOnlyRequest() => true;
			public bool ExistingCaseRequest() => false;
			public void ShowMessageBox(string message) => throw new InvalidOperationException(message);
			public void FocusEmail() { }
			public void EnableProblem(bool isEnabled) { }
			public void FocusLastName() { }
			public void Hide() { }
			public void Show() { }
			public void UpdateFormLanguageText() { }
			public void Dispose() { }
		}

		object savedPath;

		public void Dispose()
		{
			// the product Path that setup.sh wrote stays for the tests after this one
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\MailEssentials", true))
				if (savedPath != null) key?.SetValue("Path", savedPath); else key?.DeleteValue("Path", false);
			try { Directory.Delete(product, true); } catch { }
			try { Directory.Delete(Support, true); } catch { }
		}

		[Fact]
		public void GathersTheProductLogsIntoTheArchive()
		{
			TestDisplay.Ensure();
			Directory.CreateDirectory(Path.Combine(product, "DebugLogs"));
			Directory.CreateDirectory(Path.Combine(product, "Data"));
			File.WriteAllText(Path.Combine(product, "DebugLogs", "a.log"), "first");
			File.WriteAllText(Path.Combine(product, "DebugLogs", "b.log"), "second");
			File.WriteAllText(Path.Combine(product, "Data", "logs.fdb"), "database");
			File.WriteAllText(Path.Combine(product, "Data", "settings.xml"), "<s/>");
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\MailEssentials"))
			{
				savedPath = key.GetValue("Path");
				key.SetValue("Path", product);
			}

			CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
			var controller = new GathererController(true);
			Form progress = controller.StartForm();
			try
			{
				controller.SetTestingMode(new LocalOnlyView());
				progress.Show();
				Application.DoEvents();
				controller.AcceptLegalAgreement();
				controller.Submit(new CustomerInfo("Ada", "Lovelace", "ada@example.com", "", "Acme", "mail stuck", "", "United States", "English"));
				Application.DoEvents();

				string archive = Directory.GetFiles(Support, "SupportLog_*.zip").Single();
				Assert.Contains(Path.GetFileName(archive), progress.Controls.Find("lblStatus", false).Single().Text);
				using (var zip = ZipFile.OpenRead(archive))
				{
					var names = zip.Entries.Where(e => e.Name != "").Select(e => e.FullName.Replace('\\', '/')).ToArray();
					Assert.Contains("DebugLogs/a.log", names);
					Assert.Contains("DebugLogs/b.log", names);
					Assert.Contains("Data/settings.xml", names);
					Assert.DoesNotContain("Data/logs.fdb", names);
					Assert.Contains("info.xml", names);
				}
				// Only the archive stays in the support folder.
				Assert.Empty(Directory.GetDirectories(Support));
			}
			finally
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
					form.Dispose();
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
			}
		}
	}
}
