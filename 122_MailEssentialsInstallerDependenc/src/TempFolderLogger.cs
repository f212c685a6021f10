/*
 * Logger that appends each message as one prefixed line to a fixed-name .log file in the folder
 * returned by Path.GetTempPath. Every call opens the file, writes one line and closes it again.
 * Nothing stays open between messages, and lines from every instance end up in the same file.
 */
using System.IO;
using MailEssentials.Logger;

namespace MailEssentials.Installer.Dependencies
{
    internal class TempFolderLogger : ILoggerEx
    {
        private readonly string _logfile;

        public TempFolderLogger(string name)
        {
            string folder = Path.GetTempPath();
            _logfile = Path.Combine(folder, name + ".log");
        }
        
        public TextWriter GetWriter()
        {
            // Append creates the file when it is missing and writes at its end. FileShare.Read
            // lets others read the log meanwhile, but a concurrent attempt to open it for writing
            // fails with IOException.
            FileStream fs = File.Open(_logfile, FileMode.Append, FileAccess.Write, FileShare.Read);
            // The caller owns the returned writer, and disposing it also closes the file stream.
            // AutoFlush pushes each line through as soon as it is written.
            return new StreamWriter(fs) {AutoFlush = true};
        }


        public void Info(string fmt, params object[] args)
        {
            // Formatting runs before the file is opened, so a format string that does not fit its
            // arguments throws FormatException and nothing is written. Example: Info("Evaluating
            // [{0}]", "x") appends "INFO: Evaluating [x]".
            string msg = string.Format(fmt, args);
            using (TextWriter w = GetWriter())
            {
                w.WriteLine("INFO: {0}", msg);
            }
        }

        public void Error(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            using (TextWriter w = GetWriter())
            {
                w.WriteLine("ERROR: {0}", msg);
            }
        }

        public void Warn(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            using (TextWriter w = GetWriter())
            {
                w.WriteLine("WARN: {0}", msg);
            }
        }

        public void Debug(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            using (TextWriter w = GetWriter())
            {
                w.WriteLine("DBG: {0}", msg);
            }
        }

        public void Verbose(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            using (TextWriter w = GetWriter())
            {
                w.WriteLine("VERBOSE: {0}", msg);
            }
        }
    }
}
