using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BackEnd.Tests.MQR
{
	/// <summary>
	/// Runs MQR.exe as its own process from a product folder (ProductPath "." in its config) with two
	/// files in its MiddleQueue. The recovery queue is MSMQ, which Mono does not have: that dump takes
	/// its error path and the tool goes on to the middle queue.
	/// </summary>
	public class MqrExportTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "mqr" + Guid.NewGuid().ToString("N"));

		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		static string Exe => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(MqrExportTests).Assembly.CodeBase).LocalPath),
			"..", "..", "..", "bin", "MQR.exe"));

		[Fact]
		public void DumpsTheMiddleQueueAfterTheRecoveryQueueFails()
		{
			string product = Path.Combine(dir, "product"), target = Path.Combine(dir, "target");
			Directory.CreateDirectory(Path.Combine(product, "MiddleQueue"));
			Directory.CreateDirectory(target);
			File.WriteAllText(Path.Combine(product, "MiddleQueue", "a.eml"), "one");
			File.WriteAllText(Path.Combine(product, "MiddleQueue", "b.eml"), "two");

			var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" \"" + target + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = product };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			string output;
			using (var p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}

			Assert.Contains("Dumping recovery queue to disk...ERROR[", output);
			Assert.Contains("Dumping middle queue to disk...done.", output);
			string content = Path.Combine(target, "MqRecovery", "MqrContent");
			Assert.Equal(new[] { "a.eml", "b.eml" }, Directory.GetFiles(content).Select(Path.GetFileName).OrderBy(n => n).ToArray());
			Assert.Equal("two", File.ReadAllText(Path.Combine(content, "b.eml")));
			Assert.Empty(Directory.GetFiles(Path.Combine(target, "MqRecovery", "MqrProps")));
		}
	}
}
