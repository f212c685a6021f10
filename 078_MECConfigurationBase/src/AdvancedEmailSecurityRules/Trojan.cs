/*
 * Trojan and executable scanner settings and the email exploit engine's settings and exploit
 * list, as the configuration UI hands them to the remoting server.
 */
using System;

namespace MEC.Configuration.Base.AdvancedEmailSecurityRules
{
    [Serializable]
    public class Trojan
    {
        public bool EnableRule { get; set; }
        public bool ScanInbound { get; set; }
        public bool ScanOutbound { get; set; }
        public int SecurityLevel { get; set; }
        public bool NotifyManager { get; set; }
        public bool NotifyUser { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public AutoUpdate AutoUpdate { get; set; }
    }

    [Serializable]
    public class EmailExploitConfiguration
    {
    }

    [Serializable]
    public class EmailExploitListItem
    {
    }
}
