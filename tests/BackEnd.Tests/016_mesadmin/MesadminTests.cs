using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BackEnd.Tests.Mesadmin
{
	/// <summary>The administration console (016) run as its command line gives it: a task with its switches bound, and one with a switch missing.</summary>
	public class MesadminTests
	{
		static string Run(string args)
		{
			string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "mesadmin.exe") + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void TaskGetsItsSwitchesAndAMissingOneIsReportedWithTheUsage()
		{
			Assert.Equal("StringVal: a\nIntVal: 3\nOptional: \nWithDefault: hello\n", Run("test -str a -int 3").Replace("\r", ""));
			string usage = Run("test -str a");
			Assert.Contains("Error: Missing parameter [Missing parameter: int]", usage);
			Assert.Contains("  Task: test", usage);
		}
	}
}
