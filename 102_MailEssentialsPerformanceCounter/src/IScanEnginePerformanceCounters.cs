using System.Runtime.InteropServices;

namespace MailEssentials.PerformanceCounters
{
    [ComVisible(true)]
    [Guid("D09B43E6-F463-4940-BA4A-67758A23F350")]
    public interface IScanEnginePerformanceCounters
    {
        /// <summary>
        /// Initialize the counters under specific instance name
        /// </summary>
        /// <param name="instanceName">Counter instance/usually service name</param>
        void Initialize(string instanceName);

        /// <summary>
        /// Submit metrics for a specific anti-spam plugin
        /// </summary>
        /// <param name="pluginId">Plugin Id</param>
        /// (1 tick= 100 nano seconds)
        /// <param name="ticks">Ticks reported from a Process Agent</param>
        /// <param name="blocked">If the message was blocked by the plugin</param>
        void SubmitPluginMetrics(int pluginId, long ticks, bool blocked);

        /// <summary>
        /// Submit overall message metrics
        /// </summary>
        /// (1 tick= 100 nano seconds)
        /// <param name="ticks">Ticks reported from a Process Agent</param>
        /// <param name="blocked">If the message was blocked by the plugin</param>
        void SubmitMessageMetrics(long ticks, bool blocked);
    }
}
