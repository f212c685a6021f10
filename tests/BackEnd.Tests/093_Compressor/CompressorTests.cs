using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace BackEnd.Tests.Compressor
{
	/// <summary>
	/// Runs Compressor.exe as its own process, the way the troubleshooter starts it
	/// (Compressor.exe "&lt;folder&gt;" "&lt;zip&gt;"), with the exe.config that ships beside it.
	/// </summary>
	public class CompressorTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "compressor" + Guid.NewGuid().ToString("N"));

		public CompressorTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "src", "logs"));
			File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "hello");
			File.WriteAllText(Path.Combine(dir, "src", "logs", "b.log"), new string('x', 5000));
		}

		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		static int Run(string exe, string args)
		{
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardError = true };
			using (var p = Process.Start(psi))
			{
				p.StandardError.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		// The product folder bin/ at the root, where the build puts Compressor.exe and its config.
		static string Exe => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(CompressorTests).Assembly.CodeBase).LocalPath),
			"..", "..", "..", "bin", "Compressor.exe"));

		[Fact]
		public void ZipsTheFolderWithItsSubfolders()
		{
			Assert.True(File.Exists(Exe + ".config"));
			string zip = Path.Combine(dir, "out.zip");

			Assert.Equal(0, Run(Exe, "\"" + Path.Combine(dir, "src") + "\" \"" + zip + "\""));

			using (var archive = ZipFile.OpenRead(zip))
			{
				var names = archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n).ToArray();
				Assert.Equal(new[] { "a.txt", "logs/b.log" }, names);
				var log = archive.GetEntry(archive.Entries.First(e => e.Name == "b.log").FullName);
				Assert.True(log.CompressedLength < log.Length);
				using (var r = new StreamReader(archive.Entries.First(e => e.Name == "a.txt").Open()))
					Assert.Equal("hello", r.ReadToEnd());
			}
		}

		[Fact]
		public void UnknownCompressionLevelMakesNoZip()
		{
			string copy = Path.Combine(dir, "Compressor.exe");
			File.Copy(Exe, copy);
			File.WriteAllText(copy + ".config",
				"<configuration><appSettings><add key=\"CompressionLevel\" value=\"Best\" /></appSettings></configuration>");
			string zip = Path.Combine(dir, "bad.zip");

			Assert.NotEqual(0, Run(copy, "\"" + Path.Combine(dir, "src") + "\" \"" + zip + "\""));
			Assert.False(File.Exists(zip));
		}
	}
}
