// Example of the settings importer (020): reads the other product's settings files from <install dir>/Settings
// (bin/NinjaImport/Settings holds a small set) and imports them into the configuration of the MailEssentials install
// folder given, the way ImportRunner does. The configuration (119) opens its Jet databases there.
using System;
using System.Diagnostics;
using MailEssentials.Configuration;
using NinjaImporter;
using NinjaImporter.NinjaSettings;

namespace NinjaImportExample
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("NinjaImportExample <install dir of the other product> <MailEssentials install dir>");
				return 2;
			}
			Trace.Listeners.Add(new ConsoleTraceListener());

			NinjaConfiguration source = new NinjaConfiguration();
			source.LoadFromDisk(args[0]);
			foreach (INinjaSettings section in source.ConfigurationSections)
				Console.WriteLine("Read: {0}", section.GetType());

			Console.WriteLine("Opening the configuration in {0}", args[1]);
			using (IConfiguration target = ConfigurationFactory.Open(args[1]))
			{
				new ImportRunner { ZenvivioConfiguration = source, MailEssentialsConfiguration = target }.Run();
			}
			Console.WriteLine("Imported.");
			return 0;
		}
	}
}
