/*
 * Update progress states, each also reachable through an upper-case alias that holds the same
 * value.
 */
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
        Unknown,
        /// <summary>
        /// Aliases reuse existing values, so ERROR compares equal to Unknown (7) and is not a
        /// separate state.
        /// </summary>
        UPDATING_PROGRESS = Downloading,
        UPDATE_DOWNLOADED = DownloadingCompleted,
        UPDATE_APPLY = Updating,
        UPDATE_APPLIED = UpdateCompleted,
        UPDATE_IDLE = Idle,
        UPDATE_IDLE_LAST_UPDATE_FAILED = IdleLastUpdateFailed,
        UPDATE_IDLE_LAST_UPDATE_SUCCEEDED = IdleLastUpdateSucceeded,
        ERROR = Unknown
    };
};
