/*
 * Stops a fixed set of Windows services and empties debug-log folders under the install directory,
 * as two Windows Installer custom actions. StopServicesManually walks two name lists in order and
 * hands each name to StopService. StopService skips a service that is not running or cannot stop,
 * otherwise stops it and waits up to 180 seconds. It treats a service that is not installed as
 * nothing to do and rethrows every other error. CleanupDebugLogs takes the install directory from
 * the deferred-action data and deletes the files in every subfolder whose name ends in
 * "debuglogs", logging failures instead of failing the install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using System.ServiceProcess;
using System.ComponentModel;
using LANDETRO.Installer.Actions.Core;
using MailEssentials.Utilities.Collections;
using System.IO;

namespace LANDETRO.Installer.Actions
{
    public static class ProductServiceActions
    {
        [CustomAction("StopServicesManually")]
        public static ActionResult StopServicesManually(Session session)
        {
            // A null session throws instead of returning a failure result, so the installer sees
            // an exception from the action.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Stop these before any files are updated (any of them may be running)
            var serviceNames1 = new List<string>
                                    {
                                        "LANDETRO POP2Exchange",
                                        "LANDETRO MailEssentials Legacy Attendant Service"
                                    };
            // Stop these at MSI shutdown (accessing files)
            var serviceNames2 = new List<string>
                                    {
                                        "gfimetrxsvc",  // these first few should already been stopped but do them here just in case
                                        "gfimesavupdate",
                                        "gfipop2exch",
                                        "listserv",

                                        "gfiasmsecatt",
                                        "gfimesqashost",
                                        "gfimesbackend",
                                        "gfiscans",
                                        "gfiscanm",
                                        "gfimesattendant",
                                        "LANDETRO.MailEssentials.RestApi"
                                    };

            // The first list is finished before the second starts. An exception escaping
            // StopService ends the loop and leaves the action, so any service after that point is
            // not attempted.
            serviceNames1.ForEach(serviceName => StopService(session, serviceName));
            serviceNames2.ForEach(serviceName => StopService(session, serviceName));

            // Success is returned even when services were skipped because they were not running or
            // could not be stopped.
            return ActionResult.Success;
        }

        [CustomAction("CleanupDebugLogs")]
        public static ActionResult CleanupDebugLogs(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var log = session.GetLogger("CleanupDebugLogs");
            log.Info("CleanupDebugLogs >>>");

            // CustomActionData parses the key/value string handed to a deferred action, so
            // "InstallDir" must have been put into that data when the action was scheduled.
            var customActionData = session.CustomActionData;
            var targetDir = customActionData["InstallDir"];

            // A blank or nonexistent directory is only a warning, so the install carries on with
            // nothing deleted.
            if (string.IsNullOrWhiteSpace(targetDir) || !Directory.Exists(targetDir))
            {
                log.Warn("Install Directory is not available ...");
                log.Info("CleanupDebugLogs <<<");
                return ActionResult.Success;
            }

            try
            {
                // Enumerates every subfolder at any depth. Lowercasing makes the suffix test
                // case-insensitive: both "...\Logs\DebugLogs" and "...\MyDEBUGLOGS" match. Files
                // directly under targetDir are never examined.
                var debuglogDirs = Directory.EnumerateDirectories(targetDir, "*", SearchOption.AllDirectories)
                    .Where(dir => dir.ToLower().EndsWith("debuglogs"));
                debuglogDirs.ForEach(debuglogdir =>
                    {
                        log.Info("Deleting contents of [{0}]", debuglogdir);
                        // Only files at the top level of each matched folder are deleted. Nested
                        // folders and the matched folder itself stay.
                        Directory.EnumerateFiles(debuglogdir)
                            .ForEach(filepath =>
                                        {
                                            // A file that cannot be deleted, for example because
                                            // it is locked, is logged and skipped, so the
                                            // remaining files are still removed.
                                            try
                                            {
                                                File.Delete(filepath);
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Warn("Could not remove the file {0}: [{1}]", filepath, ex);
                                            }
                                        });
                    });
            }
            catch (Exception ex)
            {
                // An error while walking the folders, such as access denied on a subfolder, ends
                // the cleanup early but still returns Success.
                log.Error("Exception while enumerating folders: [{0}]", ex);
            }
            log.Info("CleanupDebugLogs <<<");

            return ActionResult.Success;
        }

        /// <summary>
        /// Used only by StopServicesManually. Every outcome is logged with the service name in
        /// parentheses, and only a missing service is absorbed without rethrowing.
        /// </summary>
        private static void StopService(Session session, string serviceName)
        {
            var log = session.GetLogger("CleanupDebugLogs");
            using (var service = new ServiceController(serviceName))
            {
                try
                {
                    // Reading Status is where a service that is not installed first raises
                    // InvalidOperationException, which the handler below sorts out.
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        log.Info("({0}): Service not running", serviceName);
                        return;
                    }

                    if (!service.CanStop)
                    {
                        log.Info("({0}): Cannot stop service", serviceName);
                        return;
                    }

                    log.Info("({0}): Stopping service", serviceName);
                    service.Stop();
                    // If the service has not reached Stopped within 180 seconds, WaitForStatus
                    // throws. That exception falls to the general handler, is logged and rethrown.
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(180));

                    log.Info("({0}): Service new state [{1}]", serviceName, service.Status);
                }
                catch (InvalidOperationException ex)
                {
                    // ERROR_SERVICE_DOES_NOT_EXIST
                    var win32 = ex.InnerException as Win32Exception;
                    // Only native error 1060 is absorbed. Any other InvalidOperationException, for
                    // example one caused by lacking rights, is logged and rethrown to the caller.
                    if (win32 == null || win32.NativeErrorCode != 1060)
                    {
                        log.Error("({0}): Could not stop service: [{1}]", serviceName, ex);
                        throw;
                    }
                    log.Info("({0}): service not found", serviceName);
                }
                catch (Exception ex)
                {
                    log.Error("({0}): Could not stop service: [{1}]", serviceName, ex);
                    throw;
                }
            }
        }
        
    }
}
