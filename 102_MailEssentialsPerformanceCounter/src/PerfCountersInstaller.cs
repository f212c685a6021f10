/*
 * Creates and removes the performance counter categories described in
 * MailEssentialsPerformanceCounters.Mapping. InstallPerformanceCounters creates each missing
 * category. When an existing category lacks any expected fixed or per-module counter, it deletes
 * and recreates it, because a category's counter set is fixed when it is created. It returns true
 * if any category was created. SetupCounters builds the full counter list and registers it as a
 * multi-instance category.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using MailEssentials.PerformanceCounters.Metadata;
using MailEssentials.Utilities.Collections;
using MEC.Configuration.Base;

// ReSharper disable once CheckNamespace
namespace MailEssentials.PerformanceCounters
{
    public static class PerfCountersInstaller
    {
        public static bool InstallPerformanceCounters()
        {
            bool installed = false;

            foreach (var perfCounterInfo in MailEssentialsPerformanceCounters.Mapping)
            {
                var category = perfCounterInfo.Key;
                var perfCounter = perfCounterInfo.Value;

                if (!PerformanceCounterCategory.Exists(category))
                {
                    SetupCounters(category, perfCounter);
                    installed = true;
                }
                else if (!AllCountersPresent(category, perfCounter))
                {
                    // Deleting drops every counter of the category, including the ones already
                    // present, before the complete set is created again.
                    PerformanceCounterCategory.Delete(category);
                    SetupCounters(category, perfCounter);
                    installed = true;
                }
            }

            return installed;
        }

        public static void UninstallCounters()
        {
            foreach (var perfCounterInfo in MailEssentialsPerformanceCounters.Mapping)
            {
                PerformanceCounterCategory.Delete(perfCounterInfo.Key);
            }
        }

        private static bool AllCountersPresent(string category, MailEssentialsPerfCounterInfo info)
        {
            // Fixed counters are checked first; per-module counters are checked only when all the
            // fixed ones exist.
            bool allCountersPresent = info.Counters.All(c => PerformanceCounterCategory.CounterExists(c.Name, category));

            if (!allCountersPresent)
                return false;

            // A category with no modules, such as the inbound one, passes as soon as its fixed
            // counters exist.
            if (info.ScanningModules == null || info.ScanningModules.Count == 0) 
                return true;

            return info.ScanningModules.All(scanmodule =>
            {
                var displayName = ScanningModuleCounters.Map[scanmodule];

                // Expands every template for the module; for example, SPF_AGENT gives five names
                // such as "Module 'Spf' - Scanning Time (Base)".
                string[] moduleCounters = PerformanceCounterNames.ModuleCounters.Select((counterTemplate) =>
                    string.Format(counterTemplate, displayName)).ToArray();
                return moduleCounters.All(c => PerformanceCounterCategory.CounterExists(c, category));
            });
        }

        private static void SetupCounters(string category, MailEssentialsPerfCounterInfo info)
        {
            ReadOnlyCollection<MailEssentialsPerfCounter> perfCounters = info.Counters;

            var counterCollection = new CounterCreationDataCollection();

            // Help text is empty for every counter. The order follows Mapping, which keeps each
            // AverageBase counter right after its AverageTimer32 counter.
            counterCollection.AddRange(perfCounters
                .Select(x => new CounterCreationData(x.Name, "", x.Type))
                .ToArray());

            if (info.ScanningModules != null && info.ScanningModules.Count > 0)
            {
                info.ScanningModules.ForEach((scanmodule) =>
                {
                    var displayName = ScanningModuleCounters.Map[scanmodule];
                    var moduleCounters = PerformanceCounterNames.ModuleCounters.Select((counterTemplate) =>
                        new CounterCreationData(string.Format(counterTemplate, displayName), "",
                            MailEssentialsPerformanceCounters.ScanningModuleTemplateMap[counterTemplate])).ToArray();

                    counterCollection.AddRange(moduleCounters);
                });
            }

            // MultiInstance lets each Initialize(instanceName) write to its own instance of every
            // counter.
            PerformanceCounterCategory.Create(
                category,
                string.Empty,
                PerformanceCounterCategoryType.MultiInstance,
                counterCollection);
        }
    }
}
