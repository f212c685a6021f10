using System.Diagnostics;
using System.IO;
using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.InstallerActions
{
	/// <summary>
	/// Runs custom actions of LANDETRO.Installer.Actions through the example host
	/// (bin/CustomActionHost.exe), which does the installer's part over the msi.dll stand-in.
	/// </summary>
	public class CustomActionTests
	{
		static int Run(string args, out string output)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AttendantServiceTests.Root, "bin", "CustomActionHost.exe") + "\" " + args)
				{ UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		[Fact]
		public void ActionsReadPropertiesWriteThemBackAndLogAndAMissingPropertyFails()
		{
			string output;
			Assert.Equal(0, Run("ComputeExchange2025Managed EXCHANGE_MAJOR_VER=15 EXCHANGE_MINOR_VER=2 EXCHANGE_MAILBOX_VER=15.2.2562.17 EXCHANGE2025", out output));
			Assert.Contains("EXCHANGE2025 = 1", output);
			Assert.Contains("Detected SE via property EXCHANGE_MAILBOX_VER=15.2.2562.17", output);

			// an older build is no Exchange SE: the property stays unset
			Assert.Equal(0, Run("ComputeExchange2025Managed EXCHANGE_MAJOR_VER=15 EXCHANGE_MINOR_VER=2 EXCHANGE_MAILBOX_VER=15.2.1544.4 EXCHANGE2025", out output));
			Assert.Contains("EXCHANGE2025 = \n", output.Replace("\r", ""));

			// the shortcut action needs targetpath in its CustomActionData
			Assert.Equal(1, Run("Shortcut.Create CustomActionData=savepath=/tmp/none.lnk", out output));
			Assert.Contains("Shortcut.Create: Failure", output);
		}
	}
}
