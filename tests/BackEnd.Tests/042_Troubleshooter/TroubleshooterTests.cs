using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Wizard.UI;
using BackEnd.Tests.Xml2Gui;
using Xunit;

namespace BackEnd.Tests.Troubleshooter
{
	// The wizard reads troublecfg.xml and makes support\ in the current directory, which is the process's: no other test runs meanwhile.
	[CollectionDefinition("Current directory", DisableParallelization = true)]
	public class CurrentDirectoryCollection { }

	/// <summary>
	/// Starts the troubleshooter wizard (042) through its Main on a UI thread of its own, from a folder that holds its
	/// troublecfg.xml, with the product's registry keys pointing at a product folder, and goes through its pages.
	/// </summary>
	[Collection("Current directory")]
	public class TroubleshooterTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "ts" + Guid.NewGuid().ToString("N"));
		readonly string key = @"SOFTWARE\LANDETRO\TsTest" + Guid.NewGuid().ToString("N");

		// The program reads its keys under Wow6432Node on a 64-bit system.
		string RegistryKey(string name) => (IntPtr.Size == 8 ? key.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node") : key) + @"\" + name;

		public void Dispose()
		{
			try { Registry.LocalMachine.DeleteSubKeyTree(RegistryKey("").TrimEnd('\\'), false); } catch { }
			try { Directory.Delete(root, true); } catch { }
		}

		static void Do(Control control, Action action) => control.Invoke((MethodInvoker)(() => action()));

		static T WaitFor<T>(Func<T> get) where T : class
		{
			for (int i = 0; i < 600; i++)
			{
				T value = get();
				if (value != null)
					return value;
				Thread.Sleep(100);
			}
			throw new TimeoutException();
		}

		[Fact]
		public void GoesThroughItsPagesAndZipsTheSupportFolder()
		{
			TestDisplay.Ensure();
			string product = Path.Combine(root, "product");
			Directory.CreateDirectory(product);
			File.WriteAllText(Path.Combine(product, "settings.xml"), "<settings/>");
			File.WriteAllText(Path.Combine(root, "troublecfg.xml"),
				"<Classes><usekey>" + key + @"\Product</usekey><suitekey>" + key + @"\Suite</suitekey>" +
				"<Class><Heading>EI</Heading><item><key checked=\"1\">PATH</key></item></Class>" +
				"<Class><Heading>NI</Heading><item><app>echo</app><params>collected-by-ni</params></item></Class>" +
				"<Class><Heading>CF</Heading><item><path checked=\"1\" filename=\"\" wildcard=\"*.xml\" destination=\"config\">[$prodRoot$]</path></item></Class>" +
				"</Classes>");
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(RegistryKey("Product")))
				k.SetValue("path", product);
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(RegistryKey("Suite")))
				k.SetValue("path", product);

			MethodInfo main = typeof(global::Troubleshooter.program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = root;
			var ui = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			try
			{
				WizardSheet sheet = WaitFor(() => Application.OpenForms.OfType<WizardSheet>().FirstOrDefault());
				WaitFor(() => { WizardPage page = null; Do(sheet, () => page = sheet.CurrentPage); return page; });
				Do(sheet, () => sheet.NextButton.PerformClick());
				Do(sheet, () =>
				{
					sheet.CurrentPage.Controls.Find("txtCompany", true).Single().Text = "acme";
					sheet.CurrentPage.Controls.Find("txtCaseNumber", true).Single().Text = "4711";
					sheet.NextButton.PerformClick();
				});
				Assert.True(File.Exists(Path.Combine(root, "support", "troubleshooter.txt")));
				Do(sheet, () => sheet.NextButton.PerformClick());
				WaitFor(() => { WizardPage page = null; Do(sheet, () => page = sheet.CurrentPage); return page as global::Troubleshooter.CompletePage; });
				Do(sheet, () => sheet.FinishButton.PerformClick());
				Assert.True(ui.Join(10000));
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}

			string report = File.ReadAllText(Path.Combine(root, "support", "troubleshooter.txt"));
			Assert.Contains("Company : acme", report);
			Assert.Contains("Case number : 4711", report);
			Assert.Contains("collected-by-ni", report);
			Assert.True(File.Exists(Path.Combine(root, "support", "config", "settings.xml")));
			string zip = Directory.GetFiles(root, "4711-acme-*.zip").Single();
			using (var archive = new ZipFile(zip))
				Assert.NotNull(archive.GetEntry("troubleshooter.txt"));
		}
	}
}
