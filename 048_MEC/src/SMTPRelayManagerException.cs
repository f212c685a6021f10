using System;
using System.Runtime.Serialization;

namespace MEC
{
    /// <summary>
    /// Represents errors that occur in the SMTP Relay Manager
    /// </summary>
    [Serializable]
    public class SMTPRelayManagerException : Exception
    {
        private SMTPRelayManagerErrorEnum _errorCode;

        /// <summary>
        /// Gets the error code for this exception
        /// </summary>
        public SMTPRelayManagerErrorEnum ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>
        /// Initializes a new instance of the SMTPRelayManagerException class
        /// </summary>
        public SMTPRelayManagerException()
            : base("SMTP Relay Manager error")
        {
            _errorCode = SMTPRelayManagerErrorEnum.None;
        }

        /// <summary>
        /// Initializes a new instance of the SMTPRelayManagerException class with a specified error code
        /// </summary>
        /// <param name="errorCode">The error code</param>
        public SMTPRelayManagerException(SMTPRelayManagerErrorEnum errorCode)
            : base(GetErrorMessage(errorCode))
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the SMTPRelayManagerException class with a specified error code and inner exception
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <param name="innerException">The inner exception</param>
        public SMTPRelayManagerException(SMTPRelayManagerErrorEnum errorCode, Exception innerException)
            : base(GetErrorMessage(errorCode), innerException)
        {
            _errorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the SMTPRelayManagerException class with serialized data
        /// </summary>
        /// <param name="info">The serialized object data</param>
        /// <param name="context">The streaming context</param>
        protected SMTPRelayManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _errorCode = (SMTPRelayManagerErrorEnum)info.GetInt32("ErrorCode");
        }

        /// <summary>
        /// Stores the exception data, including the error code, for serialization
        /// </summary>
        /// <param name="info">The serialized object data</param>
        /// <param name="context">The streaming context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", (int)_errorCode);
        }

        /// <summary>
        /// Gets the error message for the specified error code
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <returns>The error message</returns>
        private static string GetErrorMessage(SMTPRelayManagerErrorEnum errorCode)
        {
            switch (errorCode)
            {
                case SMTPRelayManagerErrorEnum.ConfigurationError:
                    return "SMTP Relay Manager configuration error";
                case SMTPRelayManagerErrorEnum.InitializationFailed:
                    return "SMTP Relay Manager initialization failed";
                case SMTPRelayManagerErrorEnum.StartFailed:
                    return "SMTP Relay Manager start failed";
                case SMTPRelayManagerErrorEnum.StopFailed:
                    return "SMTP Relay Manager stop failed";
                case SMTPRelayManagerErrorEnum.PauseFailed:
                    return "SMTP Relay Manager pause failed";
                case SMTPRelayManagerErrorEnum.ProcessStartFailed:
                    return "SMTP Relay process start failed";
                case SMTPRelayManagerErrorEnum.ProcessStopFailed:
                    return "SMTP Relay process stop failed";
                case SMTPRelayManagerErrorEnum.ProcessMonitoringFailed:
                    return "SMTP Relay process monitoring failed";
                case SMTPRelayManagerErrorEnum.ConfigReadFailed:
                    return "SMTP Relay configuration read failed";
                case SMTPRelayManagerErrorEnum.ConfigWriteFailed:
                    return "SMTP Relay configuration write failed";
                case SMTPRelayManagerErrorEnum.ConfigGenerationFailed:
                    return "SMTP Relay INI file generation from database failed";
                case SMTPRelayManagerErrorEnum.RestartFailed:
                    return "SMTP Relay process restart failed";
                case SMTPRelayManagerErrorEnum.StatusCheckFailed:
                    return "SMTP Relay status check failed";
                case SMTPRelayManagerErrorEnum.LoggingStopped:
                    return "SMTP Relay Manager logging stopped due to too many errors";
                default:
                    return "SMTP Relay Manager unknown error";
            }
        }
    }
}
