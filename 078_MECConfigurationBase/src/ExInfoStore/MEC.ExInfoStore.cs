namespace MEC.Configuration.Base.ExInfoStore
{


    public enum EWS_TEST_STATUS
    {
        Success = 0,
        AutoDiscoverException, ImpersonationFail,
        TestMailboxNotRetrieved, GenericFail

    }

    public enum PROCESS_SCAN_STATUS
    {
        Idle = 0,
        Scanning,
        Failed
    }

}
