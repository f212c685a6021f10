/*
 * Sends log calls to the bootstrapper engine's log, formatting each message with String.Format
 * before passing it on.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Logger;

namespace MailEssentials.Installer.UX.Core
{
    /// <summary>
    /// A simple ILogger implementation allowing standard application to log
    /// functions to go to a bootstrapper engine.
    /// </summary>
    public class BootstrapperLogger: ILogger
    {
        private readonly string _category;
        private readonly Engine _bootstrapperEngine;

        public BootstrapperLogger(string category, Engine bootstrapperEngine)
        {
            _category = category;
            _bootstrapperEngine = bootstrapperEngine;
        }

        #region V2Interfaces.ILogger Impl's

        public void Info(string fmt, params object[] args)
        {
            // If the format string has more placeholders than args, String.Format throws
            // FormatException here and nothing is logged.
            var line = String.Format(fmt, args);
            // Info lines go out at Verbose level.
            _bootstrapperEngine.Log(LogLevel.Verbose, line);
        }

        public void Error(string fmt, params object[] args)
        {
            var line = String.Format(fmt, args);
            _bootstrapperEngine.Log(LogLevel.Error, line);
        }

        public void Warn(string fmt, params object[] args)
        {
            var line = String.Format(fmt, args);
            // Warnings also go out at Verbose level, so only the WARN: prefix marks them apart
            // from Info lines.
            _bootstrapperEngine.Log(LogLevel.Verbose, "WARN: "+line);
        }

        #endregion
    }
}
