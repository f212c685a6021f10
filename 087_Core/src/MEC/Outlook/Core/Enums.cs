/*
 * Enumerations for anti-spam actions, notification kinds and the results of the version and
 * authentication checks, where some alias names reuse existing values.
 */
using System;

namespace MEC.Outlook.Core
{
    /// <summary>
    /// Each member is a distinct bit, so actions combine; for example ThisIsSpam | MoveToJunk
    /// equals 34.
    /// </summary>
    [Flags]
    public enum AntiSpamAction
    {
        None = 0,
        ThisIsHam = 1,
        ThisIsSpam = 2,
        AddToPersonalWhiteList = 4,
        AddToPersonalBlockList = 8,
        MoveToInbox = 16,
        MoveToJunk = 32,
        AddDiscussion = 64,
        AddToGlobalWhiteList = 128,
        AddToGlobalBlockList = 256
    }

    public enum NotificationType
    {
        Info,
        Warning,
        Error,
        Success,
        Hide
    }

    public enum WebServiceVersionCheck
    {
        None,
        Success,
        Timeout,
        Fail,
        CommFault,
        Error,
        NewerServer,
        NewerClient,
        VersionMismatch,
        WCFClientException,
        /// <summary>
        /// These aliases have the same numeric values as NewerServer and NewerClient, so they
        /// compare equal to them.
        /// </summary>
        VersionReminder = NewerServer,
        ClientNewer = NewerClient
    }

    public enum AuthCheck
    {
        None,
        Success,
        Timeout,
        Fail,
        CommFault,
        Error,
        Failure = Fail
    }
}
