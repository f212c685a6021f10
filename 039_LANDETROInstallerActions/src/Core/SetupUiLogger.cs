/*
 * Writes formatted messages into a Windows Installer session log, each prefixed with the category
 * it was built with. Info, Error and Warn share one pattern: skip an empty format, fill its
 * placeholders from the arguments, add the category and any level tag, then pass the line to
 * Session.Log.
 */
using Microsoft.Deployment.WindowsInstaller;
using MailEssentials.Logger;

namespace LANDETRO.Installer.Actions.Core
{
    public class SetupUiLogger : ILogger
    {
        private readonly Session _session;
        private readonly string _category;

        public SetupUiLogger(Session session, string category)
        {
            _session = session;
            _category = category;
        }

        public static SetupLogger CreateForSession(Session session, string category)
        {
            return new SetupLogger(session, category);
        }

        public void Info(string fmt, params object[] args)
        {
            // A null or empty format returns without logging, so no blank line is written and any
            // arguments are ignored.
            if (string.IsNullOrEmpty(fmt))
                return;

            string message = string.Format(fmt, args);
            message = string.Format("[{0}] {1}", _category, message);
            _session.Log(message);
        }

        public void Error(string fmt, params object[] args)
        {
            if (string.IsNullOrEmpty(fmt))
                return;

            string message = string.Format(fmt, args);
            // With category "Setup", Error("Failed {0}", 5) logs "[Setup] ERROR: Failed 5"; Info
            // adds no level tag.
            message = string.Format("[{0}] ERROR: {1}", _category, message);
            _session.Log(message);
        }

        public void Warn(string fmt, params object[] args)
        {
            if (string.IsNullOrEmpty(fmt))
                return;

            string message = string.Format(fmt, args);
            message = string.Format("[{0}] WARN: {1}", _category, message);
            _session.Log(message);
        }
    }
}
