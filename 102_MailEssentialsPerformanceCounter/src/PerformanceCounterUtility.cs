using MailEssentials.PerformanceCounters.Impl;
using MailEssentials.PerformanceCounters.Metadata;

// ReSharper disable once CheckNamespace
namespace MailEssentials.PerformanceCounters
{
    public static class PerformanceCounterUtility
    {
        /// <summary>
        /// Set all counters for a category and instance name to zero
        /// </summary>
        /// <param name="category"></param>
        /// <param name="instance"></param>
        public static void ResetToZero(string category, string instance)
        {
            var counterInfo = MailEssentialsPerformanceCounters.Mapping[category];

            foreach (var perfCounter in counterInfo.Counters)
            {
                var counter = Factory.GetCounter(category, perfCounter.Name, instance);
                counter.RawValue = 0;
            }
        }
    }
}
