using LANDETRO.Installer.Actions.Core;
using MailEssentials.PerformanceCounters;
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.Actions
{
    public static class GenericCustomActions
    {
        /// <summary>
        /// Create performance counters for the Agent and Domino Spam Block, if any.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// Success or Fail
        /// </returns>
        [CustomAction]
        public static ActionResult CreatePerformanceCounters(Session session)
        {
            var log = session.GetLogger(nameof(CreatePerformanceCounters));

            log.Info("CreatePerformanceCounters() >> ");

            if (PerfCountersInstaller.InstallPerformanceCounters())
            {
                log.Info("Performance Counters installed");
            }
            else
            {
                log.Info("Performance Counters already present");
            }

            log.Info("CreatePerformanceCounters() <<");

            // Always report success to the MSI transaction; a failure result here
            // would make MSI roll back the installation.
            return ActionResult.Success;
        }

        /// <summary>
        /// Removes the performance counters for the agent and Domino Spam Block, if any,
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <returns>
        /// Success or Fail
        /// </returns>
        [CustomAction]
        public static ActionResult RemovePerformanceCounters(Session session)
        {
            var log = session.GetLogger(nameof(RemovePerformanceCounters));

            log.Info("RemovePerformanceCounters() >> ");

            PerfCountersInstaller.UninstallCounters();

            log.Info("Performance Counters uninstalled");
            log.Info("RemovePerformanceCounters() <<");

            return ActionResult.Success;
        }
    }
}
