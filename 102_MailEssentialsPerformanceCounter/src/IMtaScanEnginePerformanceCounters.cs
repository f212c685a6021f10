using System.Runtime.InteropServices;

namespace MailEssentials.PerformanceCounters
{
    [ComVisible(true)]
    [Guid("82EEB099-789A-4477-B13A-7ECB3877653D")]
    public interface IMtaScanEnginePerformanceCounters: IScanEnginePerformanceCounters
    {
        /// <summary>
        /// Counter to track the average time waited to acquire an instance/message slot for processing.
        /// This should be used in multi-threaded scenarios, such as within an agent, where multiple messages are processed simultaneously.
        /// </summary>
        /// <param name="ticks">
        /// Ticks (1 tick= 100 nano seconds) to wait for the message to receive an instance/message slot anywhere from message info events to final quarantine.  
        /// </param>
        void MessageFullfillmentWaitTime(long ticks);

        /// <summary>
        /// Increase the counter for messages waiting to fullfil message content requirements.
        /// Any action that blocks before waiting should report its rather.
        /// </summary>
        void MessageWaitingForInstance();
    }
}
