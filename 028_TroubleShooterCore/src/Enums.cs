using System;

namespace TroubleShooter.Core
{
    /// <summary>
    /// Available status of the process
    /// </summary>
    public enum STATUS
    {
        /// <summary>
        /// Nothing running, waiting for next job
        /// </summary>
        Idle = 0,

        /// <summary>
        /// Currently invoking the exes
        /// </summary>
        InProgress,

        /// <summary>
        /// Currently compressing all files
        /// </summary>
        Compressing,

        /// <summary>
        /// Currently uploading to the CE Server
        /// </summary>
        Uploading,

        /// <summary>
        /// everything completed with all actions returning success
        /// </summary>
        Completed,

        /// <summary>
        /// Process cancelled by the user
        /// </summary>
        Cancelled,

        /// <summary>
        /// The user asked to cancel; the running tasks are being stopped
        /// </summary>
        CANCELLING,

        /// <summary>
        /// One or more operations failed to complete successfully
        /// </summary>
        Failed
    }

    /// <summary>
    /// Possible status for the task
    /// </summary>
    [Serializable]
    public enum TASK_STATUS
    {
        /// <summary>
        /// Nothing running, waiting for next job
        /// </summary>
        Idle = 0,

        /// <summary>
        /// The in progress
        /// </summary>
        InProgress,

        /// <summary>
        /// The done
        /// </summary>
        Done,

        /// <summary>
        /// The failed
        /// </summary>
        Failed,

        /// <summary>
        /// The cancelled
        /// </summary>
        Cancelled
    }
}
