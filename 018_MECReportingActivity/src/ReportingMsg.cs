/*
 * Pairs a received middleman message with the queue it was read from.
 */
using LANDETRO.ML.MiddleMan;

namespace MEC.ReportingActivity
{
    public class ReportingMsg
    {
        public IMiddleManRxMessage Message { get; set; }

        public MsgSource Source { get; set; }
    }

    public enum MsgSource { NormalQueue, RecoveryQueue }
}
