using System;
using System.IO;
using System.Linq;
using System.Net;
using Ninja.Core.ConnectionFiltering;
using Ninja.Core.FriendlyIpHosts;
using NinjaImporter;
using NinjaImporter.NinjaSettings;
using NinjaImporter.Translators;
using Xunit;

namespace BackEnd.Tests.NinjaImport
{
	/// <summary>
	/// Loads the example's settings files (bin/NinjaImport/Settings) as the importer does before ImportRunner runs, and
	/// finds each section's translator. The translation itself writes the configuration's Jet databases, which Mono
	/// does not have (the example program shows that end).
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
	}
}
