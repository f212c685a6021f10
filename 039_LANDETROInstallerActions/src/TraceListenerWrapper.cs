/*
 * Forwards System.Diagnostics trace output to an ILogger and picks the log level from the message
 * text. Every Write and WriteLine overload ends in WriteLine(string). The category overloads put
 * the category in front of the message before that check.
 */
using System.Diagnostics;
using MailEssentials.Logger;

namespace LANDETRO.Installer.Actions
{
    internal class TraceListenerWrapper : TraceListener
    {
        private readonly ILogger _log;

        public TraceListenerWrapper(ILogger log)
        {
            _log = log;
        }

        public override void Write(string message)
        {
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            // The first four characters, lowercased, choose the level. "Warning: x" gives "warn"
            // and is logged as a warning. Messages shorter than four characters are logged as
            // info. A categorised message is matched on the first letters of its category.
            var logLevel = message.Length >= 4 ? message.Substring(0, 4).ToLower() : string.Empty;
            if ("warn".Equals(logLevel))
                _log.Warn("{0}", message);
            else if ("erro".Equals(logLevel))
                _log.Error("{0}", message);
            else
                _log.Info(message);
        }

        public override void WriteLine(string message, string category)
        {
            WriteLine(category + ": " + message);
        }

        public override void Write(string message, string category)
        {
            WriteLine(category + ": " + message);
        }
    }
}
