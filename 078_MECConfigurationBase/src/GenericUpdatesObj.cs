/*
 * Holds the automatic update check settings: whether to check and at what interval, which outcomes
 * to notify on, and the last attempt's time, result and current version.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class GenericUpdatesObj
    {
        public bool IsAutoUpdateCheck { get; set; }
        public int Interval { get; set; }
        public bool IsNotifyOnSuccess { get; set; }
        public bool IsNotifyOnFail { get; set; }
        public DateTime? LastAttempt { get; set; }
        public AttempResult LastAttemptResult { get; set; }
        public string CurrentVersion { get; set; }
    }
}
