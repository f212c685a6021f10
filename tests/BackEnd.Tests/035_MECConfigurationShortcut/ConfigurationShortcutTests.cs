using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.ConfigurationShortcut
{
	/// <summary>
	/// Runs MEC.ConfigurationShortcut.exe as a person would: registrykey.ini beside the program names
	/// the product key, whose Path holds MEC.ConfigurationShortcut.xml and Attendant/Data/csettings.xml.
	/// </summary>
	public class ConfigurationShortcutTests : IDisposable
	{
		static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
		readonly string dir = Path.Combine(Path.GetTempPath(), "shortcut" + Guid.NewGuid().ToString("N"));
		readonly string key = @"SOFTWARE\BackEndTests\Shortcut" + Guid.NewGuid().ToString("N");

		public ConfigurationShortcutTests()
		{
			string product = Path.Combine(dir, "product");
			Directory.CreateDirectory(Path.Combine(product, "Attendant", "Data"));
			foreach (string file in new[] { "MEC.ConfigurationShortcut.exe", "MEC.Cassini.Host.dll", "LANDETRO.Common.dll" })
				File.Copy(Path.Combine(Bin, file), Path.Combine(dir, file));
			File.WriteAllText(Path.Combine(dir, "registrykey.ini"), "[registrykey]\nusekey=" + key + "\n");
			File.Copy(Path.Combine(Bin, "MEC.ConfigurationShortcut.xml"), Path.Combine(product, "MEC.ConfigurationShortcut.xml"));
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
				k.SetValue("Path", product);
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(key, false);
			Directory.Delete(dir, true);
		}

		string Run(int port, string args)
		{
			File.WriteAllText(Path.Combine(dir, "product", "Attendant", "Data", "CSettings.xml"),
				"<CassiniSettings><Cassini><port>" + port + "</port><vdir>/Configuration</vdir><root>Configuration</root>" +
				"<home>Configuration/default.aspx</home><optimize>false</optimize></Cassini></CassiniSettings>");
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "MEC.ConfigurationShortcut.exe") + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(info))
			{
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				return output;
			}
		}

		[Fact]
		public void PrintsTheUrlOfTheRunningServer()
		{
			Assert.Contains("Launching: http://127.0.0.1:49017/Configuration/Dashboard.aspx", Run(49017, "Dashboard.aspx"));
		}

		[Fact]
		public void StoppedServerGivesTheDefaultPortAndPage()
		{
			Assert.Contains("Launching: http://127.0.0.1:49000/Configuration/default.htm", Run(-1, ""));
		}
	}
}
