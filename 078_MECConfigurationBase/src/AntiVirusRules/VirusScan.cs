/*
 * Settings of one virus scanning engine (VirusScan, with its update schedule) and of the engine
 * list as a whole (VirusScanList), as the configuration UI hands them to the remoting server.
 */
using System;

namespace MEC.Configuration.Base.AntiVirusRules
{
    [Serializable]
    public class VirusScan
    {
        /// <summary>Engine id, e.g. "MCAFEE".</summary>
        public string ID { get; set; }
        public bool EnableRule { get; set; }
        public bool ScanInbound { get; set; }
        public bool ScanOutbound { get; set; }
        public bool ScanInternal { get; set; }
        public bool EnableCloud { get; set; }
        /// <summary>2 checks macros, 0 does not.</summary>
        public int CheckMacros { get; set; }
        public int ActionType { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyManager { get; set; }
        public bool NotifyUser { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public AutoUpdate AutoUpdate { get; set; }
    }

    [Serializable]
    public class VirusScanList
    {
        /// <summary>Stop scanning with the next engines once this many engines found a virus.</summary>
        public bool Enabled { get; set; }
        public int ScanThreshold { get; set; }
        public bool StopScanEngine { get; set; }
    }
}
