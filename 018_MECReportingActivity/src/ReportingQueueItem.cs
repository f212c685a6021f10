using LANDETRO.ML.MiddleMan;

namespace MEC.ReportingActivity
{
    public class ReportingQueueItem
    {
        /// <summary>
        /// Pairs a middle-man message with the queue it came from; both properties can be set.
        /// </summary>
        public ReportingQueueItem()
        {
        }

        public IMiddleManRxMessage Message { get; set; }
        public ReportingItemSource Source { get; set; }
    }
}
