/*
 * Holds seven scan timing and count settings, each named like a constant in
 * CONFIGURATION_DEFAULTS; all are zero until set.
 */
namespace MEC.ExInfoStore
{
    internal class ScanConfiguration
    {
        public int ItemInterval { get; set; }
        public int MailboxInterval { get; set; }
        public int MailboxSetInterval { get; set; }
        public int MailboxSetCount { get; set; }
        public int ServerResponseInterval { get; set; }
        public int ContinuousScanInterval { get; set; }
        public int ItemChangeCount { get; set; }
    }
}
