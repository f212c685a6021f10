namespace MEC
{
    public interface ISMTPRelayManager
    {
        /// <summary>
        /// Read the SMTP relay configuration
        /// </summary>
        /// <returns>SMTP relay configuration as string</returns>
        string ReadSMTPRelayConfig();

        /// <summary>
        /// Write SMTP relay configuration
        /// </summary>
        /// <param name="config">SMTP relay configuration string</param>
        /// <returns>True if successful</returns>
        bool WriteSMTPRelayConfig(string config);

        /// <summary>
        /// Get SMTP relay status
        /// </summary>
        /// <returns>Status string</returns>
        string GetSMTPRelayStatus();
    }

    /// <summary>
    /// Error codes for SMTP Relay Manager operations.
    /// </summary>
    public enum SMTPRelayManagerErrorEnum
    {
        None = 0,
        ConfigurationError = 1,
        InitializationFailed = 2,
        StartFailed = 3,
        StopFailed = 4,
        PauseFailed = 5,
        ProcessStartFailed = 6,
        ProcessStopFailed = 7,
        ProcessMonitoringFailed = 8,
        ConfigReadFailed = 9,
        ConfigWriteFailed = 10,
        ConfigGenerationFailed = 11,
        RestartFailed = 12,
        StatusCheckFailed = 13,
        LoggingStopped = 14
    }
}
