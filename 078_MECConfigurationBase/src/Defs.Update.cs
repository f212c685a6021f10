namespace MEC.Configuration.Base
{
    public enum UpdateStatusMessage
    {
        Downloading,
        DownloadingCompleted,
        Updating,
        UpdateCompleted,
        Idle,
        IdleLastUpdateFailed,
        IdleLastUpdateSucceeded,
        Unknown
    };
};
