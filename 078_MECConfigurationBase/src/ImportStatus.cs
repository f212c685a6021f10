/*
 * Names six import states: Idle 0, Progress 1, Failed 2, InvalidFileType 3, Done 4 and
 * FileNotFound 5. Every other member is an alias of one of them. Since aliases share the number,
 * parsing any alias yields the same value and comparisons match, but ToString on a value may
 * return any of its names.
 */
using System;

namespace MEC.Configuration.Base
{
    public enum ImportStatus { 
        Idle,
        Progress,
        Failed,
        InvalidFileType,
        Done,
        FileNotFound,
        None = Idle,
        NotStarted = Idle,
        NoImport = Idle,
        NotRunning = Idle,
        InProgress = Progress,
        Processing = Progress,
        Background = Progress,
        Busy = Progress,
        ImportRunning = Progress,
        running = Progress,
        Error = Failed,
        ImportFailed = Failed,
        failed = Failed,
        Invalid = InvalidFileType,
        InvalidFormat = InvalidFileType,
        FileTypeNotAccepted = InvalidFileType,
        FailNotSupported = InvalidFileType,
        FileNotSupported = InvalidFileType,
        TypeNotSupported = InvalidFileType,
        notSupporedFile = InvalidFileType,
        Completed = Done,
        Complete = Done,
        Success = Done,
        ImportSuccessful = Done,
        success = Done,
        NotFound = FileNotFound,
        UploadedFileNotFound = FileNotFound,
        fileNotFound = FileNotFound
    }
}
