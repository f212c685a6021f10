using System.Collections.Generic;

namespace SelraNix.Configuration
{
    /// <summary>
    /// One decompression rule (Rule://deq/&lt;n&gt;) as the decompression tabs edit it.
    /// actiontype: 0 quarantine, 1 delete (the values the tabs test for).
    /// </summary>
    public class DEQInfo
    {
        public const int QUARANTINE = 0;
        public const int DELETE = 1;

        public bool enabled = false;
        public int actiontype = 0;
        public bool notifyuser = false;
        public bool notifyadmin = false;
        public int comprfiles = -1;
        public int recursivefiles = -1;
        public int sizeoffiles = -1;
        public bool logoccurrence = false;
        public string logfile = "";
        public bool isAutoSantize = false;
        public bool isExclusionsEnabled = false;
        public List<string> exclusions = new List<string>();
        public string rulestring = "";
    }
}
