/*
 * Extension methods on the installer Session that return a SetupLogger tagged with a category, so
 * custom actions can write to the MSI log.
 */
using Microsoft.Deployment.WindowsInstaller;
using SetupLogger = LANDETRO.Installer.Actions.Core.SetupLogger;

namespace LANDETRO.Installer.Actions.Core
{
    public static class SessionExtensions
    {
        public static SetupLogger GetLogger(this Session session, string category)
        {
            return SetupLogger.CreateForSession(session, category);
        }

        /// <summary>
        /// Same shape as GetLogger, but builds the logger through SetupUiLogger.CreateForSession.
        /// </summary>
        public static SetupLogger GetUiLogger(this Session session, string category)
        {
            return SetupUiLogger.CreateForSession(session, category);
        }
    }
}
