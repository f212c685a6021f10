using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using BackEnd.Tests.RemotingHost;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.E2007Install
{
	/// <summary>
	/// Runs the post-install wizard as the installer does after a clean install, unattended: the product key
	/// that registrykey.ini beside the program names holds modexch, the Exchange role keys say what this
	/// server is, and the wizard ends by installing the transport agents through the Exchange helper, which
	/// the PowerShell stand-in records beside the program. Its configuration is the remoting host's (the
	/// client rows of its config pointed at the host, SuitePath at the host's product folder), where the
	/// settings it stores are read back through the host's MECS configuration.
	/// </summary>
	[Collection("Remoting host")]
	public class E2007InstallTests : IDisposable
	{
		static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
		const string Roles = @"SOFTWARE\Microsoft\ExchangeServer\v15\";
		readonly RemotingHostFixture fx;
		readonly string dir = Path.Combine(Path.GetTempPath(), "e2k7wiz" + Guid.NewGuid().ToString("N"));
		readonly string key = @"SOFTWARE\BackEndTests\E2k7Wiz" + Guid.NewGuid().ToString("N");

		public E2007InstallTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			// The product folder as the wizard sees it, with a product key of the test's own.
			Directory.CreateDirectory(dir);
			using (Process ln = Process.Start("sh", "-c \"ln -s '" + Bin + "'/* '" + dir + "'/\""))
				ln.WaitForExit();
			foreach (string file in Directory.GetFiles(dir, "powershell-*"))
				File.Delete(file);
			File.Delete(Path.Combine(dir, "registrykey.ini"));
			// Mono resolves a linked program to the linked-to folder, where the wizard would read the product's registrykey.ini.
			File.Delete(Path.Combine(dir, "e2k7wiz.exe"));
			File.Copy(Path.Combine(Bin, "e2k7wiz.exe"), Path.Combine(dir, "e2k7wiz.exe"));
			File.WriteAllText(Path.Combine(dir, "registrykey.ini"), "[registrykey]\nusekey=" + key + "\n");
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Bin, "e2k7wiz.exe.config"));
			((XmlElement)config.SelectSingleNode("//appSettings/add[@key='SuitePath']")).SetAttribute("value", fx.Dir);
			foreach (XmlElement client in config.SelectNodes("//system.runtime.remoting//client/wellknown"))
				client.SetAttribute("url", client.GetAttribute("url").Replace(":8013/", ":" + fx.Port + "/"));
			File.Delete(Path.Combine(dir, "e2k7wiz.exe.config"));
			config.Save(Path.Combine(dir, "e2k7wiz.exe.config"));
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key + @"\Config"))
				k.SetValue("modexch", 6);
			Registry.LocalMachine.CreateSubKey(Roles + "MailboxRole").Close();
			Registry.LocalMachine.CreateSubKey(Roles + "HubTransportRole").Close();
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(key, false);
			Registry.LocalMachine.DeleteSubKeyTree(Roles + "MailboxRole", false);
			Registry.LocalMachine.DeleteSubKeyTree(Roles + "HubTransportRole", false);
			Directory.Delete(dir, true);
			using (MailEssentials.Configuration.IConfiguration suite = MailEssentials.Configuration.ConfigurationFactory.Open(fx.Dir))
				suite.LocalDomains.Clear(); // the accepted domain the run stored
		}

		[Fact]
		public void CleanSilentRunInstallsTheTransportAgentsAndStoresTheServersSettings()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "e2k7wiz.exe") + "\" clean silent");
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process p = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> errors = p.StandardError.ReadToEndAsync();
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(120000));
				// The sheet outlives Finish until the pages' handlers return: the run ends without an exception.
				Assert.DoesNotContain("Exception", output + errors.Result);
			}
			string record = File.ReadAllText(Path.Combine(dir, "powershell-record.txt"));
			// Modes 5 to 7 on a hub server take the 2013 build of FenroTia.
			Assert.Contains("Install-TransportAgent -TransportService 'Hub' -Name 'FenroTia' -AssemblyPath 'AntiSpam\\SelraNix.ExchangeAgents.fenrotia.e2k13.dll'", record);
			foreach (string agent in new[] { "LandetroAvRoutingAgent", "VelbeTia", "ZalmeZa" })
				Assert.Contains("Enable-TransportAgent -TransportService 'Hub' -Identity '" + agent + "'", record);
			Assert.EndsWith("Restart-Service 'MSExchangeTransport' -force:$true", record.TrimEnd());

			// What the run stored, read back from the host: the Exchange mode and roles, and the accepted domain and
			// pickup folder that the Exchange stand-in gives.
			SelraNix.ML.MECS.IConfiguration cfg = fx.Get<SelraNix.ML.MECS.IConfiguration>("MECSConfiguration");
			XmlDocument exchange = new XmlDocument();
			exchange.Load(Path.Combine(dir, "powershell-state.xml"));
			Assert.Equal(6, cfg.GetModExch());
			Assert.True(cfg.GetIsMailboxServer());
			Assert.True(cfg.GetIsHubTransportServer());
			Assert.Equal(new object[] { ((XmlElement)exchange.SelectSingleNode("//AcceptedDomain")).GetAttribute("DomainName") }, cfg.GetLocalDomains().ToArray());
			Assert.Equal(Path.Combine(dir, "Pickup"), cfg.GetSMTPPickupFolder());
			// The default action (move to the Exchange subfolder) and the accepted domain are in the anti-spam configuration under the wizard's SuitePath.
			using (MailEssentials.Configuration.IConfiguration suite = MailEssentials.Configuration.ConfigurationFactory.Open(fx.Dir))
			{
				Assert.Equal(1028, (int)suite.AntispamAction["antispam1"].Actions);
				Assert.Equal(cfg.GetLocalDomains().ToArray(), suite.LocalDomains.Select(d => (object)d.Domain).ToArray());
			}
		}

		// The scan account page (e2k7wiz movetoexch): the user and password boxes lie inside the page, each under its title.
		[Fact]
		public void ScanAccountPageShowsTheUserAndPasswordBoxesUnderTheirTitles()
		{
			Assembly wizard = Assembly.LoadFrom(Path.Combine(Bin, "e2k7wiz.exe"));
			object data = Activator.CreateInstance(wizard.GetType("E2007Install.GlobalData"));
			data.GetType().GetField("MyManager").SetValue(data, new System.Resources.ResourceManager("E2007Install.resources", wizard));
			Control page = (Control)Activator.CreateInstance(wizard.GetType("E2007Install.MoveToExchangePage"), data);
			page.PerformLayout();
			foreach (string[] box in new[] { new[] { "textBoxUser", "label2", "User" }, new[] { "textBoxPassword", "label3", "Password" } })
			{
				Control text = Field(page, box[0]), title = Field(page, box[1]);
				Assert.True(text.Parent.ClientRectangle.Contains(text.Bounds), box[0]);
				Assert.True(text.Parent.Parent.ClientRectangle.Contains(text.Parent.Bounds), box[0]);
				Assert.Equal(box[2], title.Text);
				Assert.True(title.Bottom <= text.Top && text.Top - title.Bottom < 8, box[0]);
			}
		}

		// The default actions page's forward address: text around an address is refused, not stored for every filter.
		[Fact]
		public void DefaultActionsPageRefusesAForwardAddressWithTextAroundIt()
		{
			Assembly wizard = Assembly.LoadFrom(Path.Combine(Bin, "e2k7wiz.exe"));
			object data = Activator.CreateInstance(wizard.GetType("E2007Install.GlobalData"));
			Control page = (Control)Activator.CreateInstance(wizard.GetType("E2007Install.DefaultASActionPage"), data);
			MethodInfo check = page.GetType().GetMethod("validate_email", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.True((bool)check.Invoke(page, new object[] { "spam@example.com" }));
			Assert.False((bool)check.Invoke(page, new object[] { "spam@example.com and ham@example.com" }));
		}

		static Control Field(Control page, string name)
		{
			return (Control)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
		}
	}
}
