// Example: creates the product's performance counter categories as the installer's custom action
// does (PerfCountersInstaller), then sets values through the counter classes the way the scan engine
// calls them over COM (Initialize with its instance name, then message and module metrics), reads a
// few counters back and removes the categories again.
using System;
using System.Diagnostics;
using MailEssentials.PerformanceCounters;
using MailEssentials.PerformanceCounters.Impl;
using MEC.Configuration.Base;

namespace PerfCountersExample
{
	public static class Program
	{
		const string Antispam = "LANDETRO MailEssentials Antispam";
		const string Instance = "example";

		public static int Main()
		{
			try
			{
				Console.WriteLine("InstallPerformanceCounters: {0}", PerfCountersInstaller.InstallPerformanceCounters());
			}
			catch (Exception ex)
			{
				Console.WriteLine("InstallPerformanceCounters failed: {0}: {1}", ex.GetType().Name, ex.Message);
				return 1;
			}

			IScanEnginePerformanceCounters counters = new AntispamPerformanceCounters();
			counters.Initialize(Instance);
			counters.SubmitMessageMetrics(20000, true);
			counters.SubmitMessageMetrics(10000, false);
			counters.SubmitPluginMetrics((int)SCANMODULE.SPF_AGENT, 5000, true);

			foreach (string name in new[] { "Total Number of Items Processed", "Total Number of Spam Items", "Module 'Spf' - Spam Detected" })
			{
				using (var counter = new PerformanceCounter(Antispam, name, Instance, true))
					Console.WriteLine("  {0} = {1}", name, counter.RawValue);
			}
			PerfCountersInstaller.UninstallCounters();
			return 0;
		}
	}
}
