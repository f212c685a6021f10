/*
 * Default numbers for the scan intervals, mailbox batch sizes, server-response and continuous-scan
 * timing, and item-change count; each constant corresponds by name to a property of
 * ScanConfiguration.
 */
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.Security;

namespace MEC.ExInfoStore
{
    internal static class CONFIGURATION_DEFAULTS
    {
        internal const int SCAN_ITEM_INTERVAL = 2;
        internal const int SCAN_MAILBOX_INTERVAL = 10;
        internal const int SCAN_MAILBOX_SET_INTERVAL = 60;
        internal const int SCAN_MAILBOX_SET_COUNT = 20;
        internal const int SERVER_RESPONSE_INTERVAL = 900;
        internal const int SCAN_CONTINUOUS_INTERVAL = 8;
        internal const int SCAN_ITEMCHANGE_COUNT = 5;
    }
}
