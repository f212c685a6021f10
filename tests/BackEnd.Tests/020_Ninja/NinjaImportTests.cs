using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Ninja.Core.ConnectionFiltering;
using Ninja.Core.FriendlyIpHosts;
using MailEssentials.Configuration;
using NinjaImporter;
using NinjaImporter.NinjaSettings;
using NinjaImporter.Translators;
using Xunit;

namespace BackEnd.Tests.NinjaImport
{
	/// <summary>
	/// Loads the example's settings files (bin/NinjaImport/Settings) as the importer does before ImportRunner runs, and
	/// finds each section's translator; the example program imports them into the configuration's databases of an
	/// install folder (laid from the scripts that ship with 119).
	/// </summary>
	public class NinjaImportTests
	{
		static string Bin => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(NinjaImportTests).Assembly.CodeBase).LocalPath), "..", "..", "..", "bin"));

		[Fact]
		public void ReadsTheSettingsFilesAndFindsTheirTranslators()
		{
			var source = new NinjaConfiguration();
			source.LoadFromDisk(Path.Combine(Bin, "NinjaImport"));

			var greylisting = source.ConfigurationSections.OfType<GreyListingSettings>().Single();
			Assert.True(greylisting.GreyListingEnabled);
			Assert.Equal(3, greylisting.WhiteListThresholdCount);
			Assert.Equal(new[] { "localhost" }, source.LocalDomains.Select(d => d.Name).ToArray());
			var ranges = source.ConfigurationSections.OfType<FriendlyIpHostsSettings>().Single().IpRanges;
			Assert.Equal(IPAddress.Parse("192.0.2.10"), ranges[0].StartIp);
			Assert.Equal(IpRangeType.Subnet, ranges[1].Type);
			Assert.Equal(IPAddress.Parse("255.255.255.0"), ranges[1].EndIp);

			var translators = source.ConfigurationSections.ToDictionary(s => s.GetType().Name, s => SettingsTranslatorFactory.GetTranslatorFor(s)?.GetType());
			Assert.Equal(typeof(GreylistSettingsTranslator), translators["GreyListingSettings"]);
			Assert.Equal(typeof(LocalDomainsTranslator), translators["NinjaLocalDomains"]);
			Assert.Equal(typeof(FriendlyIpHostsTranslator), translators["FriendlyIpHostsSettings"]);
			Assert.Equal(typeof(AntiSpamSettingsTranslator), translators["AntiSpamPluginSettings"]);
			Assert.Equal(typeof(AttachmentFilterSettingsTranslator), translators["AttachmentFilteringPluginSettings"]);
			Assert.Equal("DisclaimerSettingsTranslator", translators["DisclaimersPluginSettings"].Name);
		}

		[Fact]
		public void ExampleImportsTheLocalDomainsAndGreyListingIntoTheConfiguration()
		{
			string dir = Path.Combine(Path.GetTempPath(), "me" + Guid.NewGuid().ToString("N"));
			try
			{
				foreach (string[] db in new[] { new[] { "antispam_config.sql", "Antispam/config.mdb" }, new[] { "../../014_MECConfigurationServices/config.sql", "EmailSecurity/Data/avapicfg.mdb" }, new[] { "config.sql", "config.mdb" } })
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, db[1])));
					Run("sqlite3", "\"" + Path.Combine(dir, db[1]) + "\" \".read " + Path.Combine(Bin, "..", "119_MailEssentialsConfiguration", "db", db[0]) + "\"");
				}
				Assert.EndsWith("Imported.\n", Run("mono", "NinjaImportExample.exe NinjaImport " + dir).Replace("\r", ""));
				using (IConfiguration target = ConfigurationFactory.Open(dir))
				{
					Assert.Contains(target.LocalDomains, d => d.Domain == "localhost");
					Assert.True(target.Greylisting.Enabled);
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		static string Run(string program, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Bin };
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}
	}
}
