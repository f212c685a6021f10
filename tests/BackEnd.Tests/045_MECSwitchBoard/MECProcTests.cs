using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.SwitchBoard
{
	/// <summary>
	/// Runs MECProc.exe as the product runs it: registrykey.ini beside the program names the product
	/// key, whose Config\modexch picks the Exchange helper; the helper drives Exchange through the
	/// PowerShell stand-in, whose record and state files lie beside the program.
	/// </summary>
	public class MECProcTests : IDisposable
	{
		static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
		readonly string dir = Path.Combine(Path.GetTempPath(), "mecproc" + Guid.NewGuid().ToString("N"));
		readonly string key = @"SOFTWARE\BackEndTests\MECProc" + Guid.NewGuid().ToString("N");

		public MECProcTests()
		{
			Directory.CreateDirectory(dir);
			foreach (string file in new[] { "MECProc.exe", "e2k7hlp.dll", "e2kxhlp.dll", "System.Management.Automation.dll", "LANDETRO.Common.dll" })
				File.Copy(Path.Combine(Bin, file), Path.Combine(dir, file));
			File.WriteAllText(Path.Combine(dir, "registrykey.ini"), "[registrykey]\nusekey=" + key + "\n");
			// The four anti-spam agents as the post-install wizard leaves them: installed, not enabled.
			File.WriteAllText(Path.Combine(dir, "powershell-state.xml"), "<ExchangeState>" +
				"<TransportAgent Name='ZalmeZa' Enabled='False' Priority='1' /><TransportAgent Name='FenroTia' Enabled='False' Priority='2' />" +
				"<TransportAgent Name='LandetroAsSmtp2Agent' Enabled='False' Priority='3' /><TransportAgent Name='LandetroAsSmtpAgent' Enabled='False' Priority='4' />" +
				"</ExchangeState>");
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(key, false);
			Directory.Delete(dir, true);
		}

		int Run(int modexch, string args, out string output)
		{
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key + @"\Config"))
				k.SetValue("modexch", modexch);
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "MECProc.exe") + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process p = Process.Start(info))
			{
				string error = p.StandardError.ReadToEndAsync().Result;
				output = p.StandardOutput.ReadToEnd() + error;
				Assert.True(p.WaitForExit(60000));
				return p.ExitCode;
			}
		}

		string Record()
		{
			string path = Path.Combine(dir, "powershell-record.txt");
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		[Fact]
		public void EnabledAgentsAreSeenEnabledByTheNextRunAndDisabledOnesAreNot()
		{
			string output;
			Assert.Equal(1, Run(3, "-me -check", out output));
			Assert.Contains("ZalmeZa...False", output);
			Assert.Equal(0, Run(3, "-me -enable", out output));
			Assert.Contains("Enable-TransportAgent -Identity 'LandetroAsSmtpAgent'", Record());
			Assert.Equal(0, Run(3, "-ME -CHECK", out output));
			Assert.Contains("LandetroAsSmtpAgent...True", output);
			Assert.Equal(0, Run(3, "-me -disable", out output));
			Assert.Contains("Disable-TransportAgent -Identity 'ZalmeZa' -Confirm:$false", Record());
			Assert.Equal(1, Run(3, "-me -check", out output));
			// The anti-virus agents were never installed: enabling them fails in Exchange, so they stay off.
			Assert.Equal(0, Run(3, "-msec -enable", out output));
			Assert.Equal(1, Run(3, "-msec -check", out output));
			Assert.Contains("LandetroAvRoutingAgent...False", output);
		}

		[Fact]
		public void UnknownOrMissingSwitchesPrintTheUsage()
		{
			string output;
			Assert.Equal(255, Run(3, "-me -start", out output));
			Assert.Contains("Usage: MECProc.exe", output);
			Assert.Equal(255, Run(3, "-me", out output));
			Assert.Contains("Only two argument", output);
		}

		[Fact]
		public void CheckWithoutAnExchangeHelperEndsWithTheErrorCode()
		{
			// modexch 1 names no helper, so no agent can be asked
			string output;
			Assert.Equal(255, Run(1, "-msec -check", out output));
		}

		[Fact]
		public void MissingHelperAssemblyEndsTheRunBeforeAnyCommand()
		{
			// modexch 4 names e2k10hlp, which the product does not ship: its load fails and is rethrown.
			string output;
			Assert.NotEqual(0, Run(4, "-me -enable", out output));
			Assert.Contains("e2k10hlp", output);
			Assert.Equal("", Record());
		}
	}
}
