/*
 * Records antispam engine metrics into the antispam counter category under one instance name.
 * Initialize creates the Factory that every submit call goes through and zeroes the category's
 * fixed counters, so it must run first; a submit made before it fails on the null _factory.
 * SubmitMessageMetrics updates per-message totals, rates and average processing time.
 * SubmitPluginMetrics updates the same kinds of counters for a single scanning module.
 */
using System.Runtime.InteropServices;
using MailEssentials.PerformanceCounters.Metadata;
using MEC.Configuration.Base;

namespace MailEssentials.PerformanceCounters.Impl
{
    /// <summary>
    /// Antispam engine performance counter implementation.
    /// </summary>
    [ComVisible(true)]
    [Guid("DCF63C08-447E-4569-803C-8F6EC54A8EEE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AntispamPerformanceCounters : IScanEnginePerformanceCounters
    {
        private Factory _factory;

        public void Initialize(string instanceName)
        {
            _factory = new Factory(PerformanceCounterCategories.AntispamPerformanceCounterCategory, instanceName);
            // Resets only the fixed counters that Mapping lists for this category; the per-module
            // counters keep their values.
            PerformanceCounterUtility.ResetToZero(PerformanceCounterCategories.AntispamPerformanceCounterCategory,
                instanceName);
        }

        void IScanEnginePerformanceCounters.SubmitPluginMetrics(int pluginId, long ticks, bool blocked)
        {
            // The cast accepts any int, but a value with no key in ScanningModuleCounters.Map
            // makes the lookup in the overload throw KeyNotFoundException.
            SubmitPluginMetrics((SCANMODULE)pluginId, ticks, blocked);
        }

        public void SubmitMessageMetrics(long ticks, bool blocked)
        {
            _factory.GetCounter(PerformanceCounterNames.TotalItemsProcessedCounter)
                .Increment();
            _factory.GetCounter(PerformanceCounterNames.ItemsProcessed)
                .Increment();
            _factory.GetCounter(PerformanceCounterNames.ItemsProcessedPerSecondCounter)
                .Increment();

            if (blocked) 
            {
                _factory.GetCounter(PerformanceCounterNames.TotalSpamDetectedCounter)
                    .Increment();
                _factory.GetCounter(PerformanceCounterNames.SpamDetected)
                    .Increment();
                _factory.GetCounter(PerformanceCounterNames.SpamDetectedPerSecondCounter)
                    .Increment();
            }

            // Ticks go to the timer and one sample goes to the base, so the shown average is the
            // tick delta over the sample delta: messages of 2000 and 4000 ticks in one interval
            // add 6000 and 2, giving 3000.
            _factory.GetCounter(PerformanceCounterNames.AverageProcessingTimeCounterName)
                .IncrementBy(ticks);
            _factory.GetCounter(PerformanceCounterNames.AverageProcessingTimeBaseCounterName)
                .Increment();
        }

        public void SubmitPluginMetrics(SCANMODULE plugin, long ticks, bool blocked)
        {
            // For example, BAYESIAN_AGENT maps to "Bayesian", and the templates below then give
            // names such as "Module 'Bayesian' - Items Processed".
            string scanningModule = ScanningModuleCounters.Map[plugin];
            _factory.GetCounter(string.Format(PerformanceCounterNames.ModuleItemsProcessed, scanningModule))
                .Increment();
            _factory.GetCounter(string.Format(PerformanceCounterNames.ModuleItemsProcessedPerSecond, scanningModule))
                .Increment();
            _factory.GetCounter(string.Format(PerformanceCounterNames.ModuleScanningTime, scanningModule))
                .IncrementBy(ticks);
            _factory.GetCounter(string.Format(PerformanceCounterNames.ModuleScanningTimeBase, scanningModule))
                .Increment();

            if (blocked)
            {
                _factory.GetCounter(string.Format(PerformanceCounterNames.ModuleBlockedMessages, scanningModule))
                    .Increment();
            }
        }
    }
}
