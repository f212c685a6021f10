/*
 * Status codes for a connection test and a scan process, with alias names added that map onto the
 * same underlying values.
 */
namespace MEC.Configuration.Base.ExInfoStore
{


    public enum EWS_TEST_STATUS
    {
        Success = 0,
        AutoDiscoverException, ImpersonationFail,
        TestMailboxNotRetrieved, GenericFail,
        SUCCESS = Success,
        AUTO_DISCOVERY_FAILED = AutoDiscoverException,
        /// <summary>
        /// ConnectionFailed is an alias of AutoDiscoverException (1), so the two values cannot be
        /// told apart.
        /// </summary>
        ConnectionFailed = AutoDiscoverException,
        IMPERSONATION_FAILED = ImpersonationFail,
        EWS_FAIL_IMPERSONATION = ImpersonationFail,
        MAILBOX_FAILED = TestMailboxNotRetrieved,
        NoMailboxes = TestMailboxNotRetrieved,
        GENERAL_FAILED = GenericFail,
        EWS_FAIL_GENERIC = GenericFail,
        Failed = GenericFail

    }

    public enum PROCESS_SCAN_STATUS
    {
        Idle = 0,
        Scanning,
        Failed,
        Stopped = Idle,
        PROCESS_SCANNING = Scanning,
        PROCESS_ERROR = Failed
    }

}
