/*
 * Declares which counters each category holds and their types, for the installer to create and for
 * ResetToZero to clear. Mapping pairs a category name with a MailEssentialsPerfCounterInfo that
 * lists its fixed counters. For the antispam category, that info also lists the scanning modules,
 * and each module gets its own set of template counters. ScanningModuleTemplateMap supplies the
 * counter type for each template.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using MailEssentials.PerformanceCounters.Impl;
using MEC.Configuration.Base;

namespace MailEssentials.PerformanceCounters.Metadata
{
    internal static class MailEssentialsPerformanceCounters
    {
        /// <summary>
        /// Keys are literal copies of the module templates in PerformanceCounterNames and are
        /// looked up by those strings, so both must match exactly or SetupCounters throws
        /// KeyNotFoundException.
        /// </summary>
        internal static Dictionary<string, PerformanceCounterType> ScanningModuleTemplateMap = new Dictionary
            <string, PerformanceCounterType>
        {
            {"Module '{0}' - Scanning Time", PerformanceCounterType.AverageTimer32},
            {"Module '{0}' - Scanning Time (Base)", PerformanceCounterType.AverageBase},
            {"Module '{0}' - Items Processed", PerformanceCounterType.CounterDelta64},
            {"Module '{0}' - Items Processed/sec", PerformanceCounterType.RateOfCountsPerSecond32},
            {"Module '{0}' - Spam Detected", PerformanceCounterType.CounterDelta64}
        };


        /// <summary>
        /// The antispam entry has 8 fixed counters plus 5 per module in AntispamModules; with its
        /// 18 modules that makes 98 counters. The inbound entry has 9 fixed counters and no
        /// modules. NumberOfItems64 shows the running total, CounterDelta64 the change between two
        /// samples, and RateOfCountsPerSecond32 that change per second. In each list an AverageBase
        /// entry sits right after its AverageTimer32 entry, as counter creation requires.
        /// </summary>
        internal static Dictionary<string, MailEssentialsPerfCounterInfo> Mapping =
            new Dictionary<string, MailEssentialsPerfCounterInfo>
            {
                {
                    PerformanceCounterCategories.AntispamPerformanceCounterCategory,
                    new MailEssentialsPerfCounterInfo(
                        new[]
                        {
                            new MailEssentialsPerfCounter(PerformanceCounterNames.TotalItemsProcessedCounter,
                                PerformanceCounterType.NumberOfItems64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.TotalSpamDetectedCounter,
                                PerformanceCounterType.NumberOfItems64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.ItemsProcessed,
                                PerformanceCounterType.CounterDelta64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.SpamDetected,
                                PerformanceCounterType.CounterDelta64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.ItemsProcessedPerSecondCounter,
                                PerformanceCounterType.RateOfCountsPerSecond32, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.SpamDetectedPerSecondCounter,
                                PerformanceCounterType.RateOfCountsPerSecond32, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.AverageProcessingTimeCounterName,
                                PerformanceCounterType.AverageTimer32, false),
                            new MailEssentialsPerfCounter(
                                PerformanceCounterNames.AverageProcessingTimeBaseCounterName,
                                PerformanceCounterType.AverageBase, false),
                        }, 
                        ScanningModuleCounters.AntispamModules)
                },
                {
                    PerformanceCounterCategories.InboundPerformanceCounterCategory,
                    new MailEssentialsPerfCounterInfo(
                        new[]
                        {
                            new MailEssentialsPerfCounter(PerformanceCounterNames.TotalItemsProcessedCounter,
                                PerformanceCounterType.NumberOfItems64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.TotalSpamDetectedCounter,
                                PerformanceCounterType.NumberOfItems64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.ItemsProcessed,
                                PerformanceCounterType.CounterDelta64, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.ItemsProcessedPerSecondCounter,
                                PerformanceCounterType.RateOfCountsPerSecond32, false),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.MessageContentionQueue,
                                PerformanceCounterType.CountPerTimeInterval32, true),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.MessageContentionAverageWaitTime,
                                PerformanceCounterType.AverageTimer32, true),
                            new MailEssentialsPerfCounter(
                                PerformanceCounterNames.MessageContentionAverageWaitTimeBase,
                                PerformanceCounterType.AverageBase, true),
                            new MailEssentialsPerfCounter(PerformanceCounterNames.AverageProcessingTimeCounterName,
                                PerformanceCounterType.AverageTimer32, false),
                            new MailEssentialsPerfCounter(
                                PerformanceCounterNames.AverageProcessingTimeBaseCounterName,
                                PerformanceCounterType.AverageBase, false)
                        }
                        )
                }
            };
    }

    /// <summary>
    /// Pairs a category's fixed counters with the scanning modules that get per-module counters.
    /// </summary>
    internal class MailEssentialsPerfCounterInfo
    {
        public MailEssentialsPerfCounterInfo(IList<MailEssentialsPerfCounter> counters,
            IList<SCANMODULE> scanningModules)
        {
            // ReadOnlyCollection wraps the given lists instead of copying them and throws
            // ArgumentNullException on a null list, so ScanningModules is never null.
            ScanningModules = new ReadOnlyCollection<SCANMODULE>(scanningModules);
            Counters = new ReadOnlyCollection<MailEssentialsPerfCounter>(counters);
        }

        public MailEssentialsPerfCounterInfo(IList<MailEssentialsPerfCounter> counters)
        {
            // Categories without modules get an empty list, which the installer treats as nothing
            // extra to create or check.
            ScanningModules = new ReadOnlyCollection<SCANMODULE>(new SCANMODULE[] {});
            Counters = new ReadOnlyCollection<MailEssentialsPerfCounter>(counters);
        }

        public ReadOnlyCollection<MailEssentialsPerfCounter> Counters { get; private set; }

        public ReadOnlyCollection<SCANMODULE> ScanningModules { get; private set; }
    }

    /// <summary>
    /// Name and type of one counter as passed to CounterCreationData.
    /// </summary>
    internal class MailEssentialsPerfCounter
    {
        /// <summary>
        /// isGlobalOnly is stored as given; the inbound contention counters set it to true.
        /// </summary>
        public MailEssentialsPerfCounter(string name, PerformanceCounterType type, bool isGlobalOnly = false)
        {
            Name = name;
            Type = type;
            IsGlobalOnly = isGlobalOnly;
        }

        /// <summary>
        /// Must match the string passed to Factory.GetCounter for writes to reach this counter.
        /// </summary>
        public string Name { get;  private set; } 

        public PerformanceCounterType Type { get; private set; } 

        public bool IsGlobalOnly { get; private set; }
    }
}
