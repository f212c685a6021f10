using Microsoft.Deployment.WindowsInstaller;
using MailEssentials.Logger;

namespace LANDETRO.Installer.Actions.Core
{
    public class SetupLogger : ILogger
    {
        #region Initialization

        private readonly Session _session;
        private readonly string _category;

        public SetupLogger(Session session, string category)
        {
            _session = session;
            _category = category;
        }

        /// <summary>
        /// Creates a logger for the given MSI setup session.
        /// </summary>
        /// <param name="session">Current installer session from an MSI setup.</param>
        /// <param name="category">Optional category (Source) where log entries are assigned to.</param>
        /// <returns>An ILogger instance.</returns>
        public static SetupLogger CreateForSession(Session session, string category)
        {
            return new SetupLogger(session, category);
        }
        #endregion

        public void Info(string fmt, params object[] args)
        {
            string buildedMessage = string.Format(fmt, args);

            var record = new Record(2);
            record[1] = string.IsNullOrEmpty(_category) ? string.Empty : _category;
            record[2] = buildedMessage;

            _session.Message(InstallMessage.Info, record); // Code 0x04000000 => INSTALLMESSAGE_INFO
        }

        public void Error(string fmt, params object[] args)
        {
            string buildedMessage = string.Format(fmt, args);
            buildedMessage = "ERROR: " + buildedMessage;

            var record = new Record(2);
            record[1] = string.IsNullOrEmpty(_category) ? string.Empty : _category;
            record[2] = buildedMessage;

            // Code 0x04000000 => INSTALLMESSAGE_INFO, which logs a line in the MSI debug log.
            _session.Message(InstallMessage.Info, record);
        }

        public void Warn(string fmt, params object[] args)
        {
            string buildedMessage = string.Format(fmt, args);
            buildedMessage = "WARN: " + buildedMessage;

            var record = new Record(2);
            record[1] = string.IsNullOrEmpty(_category) ? string.Empty : _category;
            record[2] = buildedMessage;
            _session.Message(InstallMessage.Info, record);
        }
    }
}
