/*
 * Records inbound engine metrics under one instance name: per-message totals, rates and average
 * processing time, plus a queue count and average wait for messages waiting for a processing slot.
 * Initialize must run before any other call, because it creates the Factory and zeroes the
 * category's fixed counters. Plugin metrics and the blocked flag are ignored.
 */
using System.Runtime.InteropServices;
using MailEssentials.PerformanceCounters.Metadata;

namespace MailEssentials.PerformanceCounters.Impl
{
    [ComVisible(true)]
    [Guid("EBE6BCA1-BB67-4E9D-882A-C1D106362FC1")]
    public class InboundScanEnginePerformanceCounters : IScanEnginePerformanceCounters, IMtaScanEnginePerformanceCounters
    {
        private Factory _factory;

        public void Initialize(string instanceName)
        {
            _factory = new Factory(PerformanceCounterCategories.InboundPerformanceCounterCategory, instanceName);
            PerformanceCounterUtility.ResetToZero(PerformanceCounterCategories.InboundPerformanceCounterCategory,
                instanceName);
        }

        public void SubmitPluginMetrics(int pluginId, long ticks, bool blocked)
        {
            // Nothing to do
        }

        public void SubmitMessageMetrics(long ticks, bool blocked)
        {
            // Today, we don't have counters for Blocked Messages
            _factory.GetCounter(PerformanceCounterNames.TotalItemsProcessedCounter)
                .Increment();
            _factory.GetCounter(PerformanceCounterNames.ItemsProcessed)
                .Increment();
            _factory.GetCounter(PerformanceCounterNames.ItemsProcessedPerSecondCounter)
                .Increment();

            _factory.GetCounter(PerformanceCounterNames.AverageProcessingTimeCounterName)
                .IncrementBy(ticks);
            _factory.GetCounter(PerformanceCounterNames.AverageProcessingTimeBaseCounterName)
                .Increment();
        }

        public void MessageFullfillmentWaitTime(long ticks)
        {
            // Undoes the increment made by MessageWaitingForInstance, so each wait should make
            // that call first and this one once, or the queue count drifts.
            _factory.GetCounter(PerformanceCounterNames.MessageContentionQueue)
                .Decrement();
            // Wait ticks feed the timer and one sample feeds the base, so the shown wait is ticks
            // per message between two samples.
            _factory.GetCounter(PerformanceCounterNames.MessageContentionAverageWaitTime)
                .IncrementBy(ticks);
            _factory.GetCounter(PerformanceCounterNames.MessageContentionAverageWaitTimeBase)
                .Increment();
        }

        public void MessageWaitingForInstance()
        {
            _factory.GetCounter(PerformanceCounterNames.MessageContentionQueue)
                .Increment();
        }
    }
}
