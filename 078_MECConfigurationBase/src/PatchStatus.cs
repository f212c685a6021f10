/*
 * None through Installed take 0 to 5 by order; after the aliases, RequiresDownload, ReadyToRestart
 * and SkippedRestart continue explicitly at 6 to 8.
 */
namespace MEC.Configuration.Base
{
    public enum PatchStatus
    {
        None,
        Downloading,
        Pending,
        Installing,
        Failed,
        Installed,
        DOWNLOADING = Downloading,
        PENDING = Pending,
        NotExecuted = None,
        RequiresDownload = 6,
        ReadyToRestart = 7,
        SkippedRestart = 8
    }
}
