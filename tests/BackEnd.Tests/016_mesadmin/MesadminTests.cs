using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BackEnd.Tests.Mesadmin
{
	/// <summary>The administration console (016) run as its command line gives it: a task with its switches bound, one with a switch missing, and the
	/// quarantine administrator tasks over a configuration database laid from the script that ships with it.</summary>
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

		[Fact]
		public void AMisspelledSwitchShowsTheUsageAndRunsNoTask()
		{
			string output = Run("test -str a -int 3 -nosuch x");
			Assert.Contains("  Task: test", output);
			Assert.DoesNotContain("StringVal", output);
		}

		[Fact]
		public void QuarantineAdministratorsAreAddedOnceIntoTheConfigurationDatabase()
		{
			// a value that starts with '/' is read as a switch, and a relative path is taken from the program's folder (bin/)
			string name = "mesadmin" + Guid.NewGuid().ToString("N");
			string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", name));
			string db = Path.Combine(dir, "config.mdb");
			string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "016_mesadmin", "db", "config.sql"));
			Directory.CreateDirectory(dir);
			try
			{
				Sqlite(db, ".read " + script);
				Run("addquaradminuser -user alice@contoso.example -db " + name + "/config.mdb");
				Run("addquaradmingroup -group admins@contoso.example -db " + name + "/config.mdb");
				Run("addquaradminuser -user alice@contoso.example -db " + name + "/config.mdb"); // already there: skipped
				Assert.Equal("alice@contoso.example|0\nadmins@contoso.example|1\n", Sqlite(db, "SELECT Email, Type FROM QuarantineAdmins ORDER BY id"));
				Assert.Contains("Error: Missing parameter [Missing parameter: group]", Run("addquaradmingroup -db " + name + "/config.mdb"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		static string Sqlite(string db, string command)
		{
			ProcessStartInfo info = new ProcessStartInfo("sqlite3", "\"" + db + "\" \"" + command + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}
	}
}
