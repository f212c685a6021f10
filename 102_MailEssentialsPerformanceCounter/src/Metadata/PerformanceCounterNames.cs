/*
 * Counter names exactly as registered. Changing any of these strings makes the installer see the
 * counter as missing and then delete and recreate its category.
 */
namespace MailEssentials.PerformanceCounters.Metadata
{
    internal static class PerformanceCounterNames
    {
        #region Performance Counter Names

        public const string TotalItemsProcessedCounter = "Total Number of Items Processed";

        public const string TotalSpamDetectedCounter = "Total Number of Spam Items";

        public const string ItemsProcessed = "Items processed";

        public const string SpamDetected = "Spam detected";

        public const string ItemsProcessedPerSecondCounter = "Items processed/sec";

        public const string SpamDetectedPerSecondCounter = "Spam detected/sec";

        public const string MessageContentionQueue = "Message Contention Queue";

        public const string MessageContentionAverageWaitTime = "Message Contention Wait Time";

        public const string MessageContentionAverageWaitTimeBase = "Message Contention Wait Time Base";

        public const string AverageProcessingTimeCounterName = "Average Processing Time";

        public const string AverageProcessingTimeBaseCounterName = "Average Processing Time (Base)";

        /// <summary>
        /// '{0}' is filled by string.Format with a module display name, for example "Module
        /// 'Bayesian' - Scanning Time".
        /// </summary>
        public const string ModuleScanningTime = "Module '{0}' - Scanning Time";

        public const string ModuleScanningTimeBase = "Module '{0}' - Scanning Time (Base)";

        public const string ModuleItemsProcessed = "Module '{0}' - Items Processed";

        public const string ModuleBlockedMessages = "Module '{0}' - Spam Detected";

        public const string ModuleItemsProcessedPerSecond = "Module '{0}' - Items Processed/sec";

        /// <summary>
        /// Templates that the installer expands for each module. Keep each timer template directly
        /// before its base template, because an AverageBase counter must follow its AverageTimer32
        /// counter when counters are created. Every entry also needs a key in
        /// ScanningModuleTemplateMap.
        /// </summary>
        public static string[] ModuleCounters = new[]
        {
            ModuleScanningTime,
            ModuleScanningTimeBase,
            ModuleItemsProcessed,
            ModuleBlockedMessages,
            ModuleItemsProcessedPerSecond
        };

        #endregion
    }
}
