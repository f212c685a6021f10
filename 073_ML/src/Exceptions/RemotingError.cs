/*
 * Enumerates error codes, with Empty at zero and the rest counting up from Unknown.
 */
namespace ML.Exceptions
{
    public enum RemotingError
    {
        Empty = 0x0000,
        Unknown = 0x17D5,
        /// <summary>
        /// Unnumbered members each add one, so InitRetriesFailed is 0x17D6 and PublishFailed
        /// 0x17DC.
        /// </summary>
        InitRetriesFailed,
        SettingsLoadFailed,
        AssemblyNotFound,
        TypeNotFound,
        TypeNotSupported,
        InitFailed,
        PublishFailed
    }
}
