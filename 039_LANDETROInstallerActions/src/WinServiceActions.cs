/*
 * Installer custom actions that stop and start a fixed list of services, and also the iisadmin
 * service with the services that depend on it. StopServiceEx and StartServiceEx work in two
 * phases. When not running scheduled, they invoke themselves once per service name, passing it as
 * ServiceName; the scheduled run then handles that one service. Errors for a single service are
 * only logged, and each action returns Success when it completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using LANDETRO.Installer.Actions.Core;
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.Actions
{
    public class WinServiceActions
    {
        /// <summary>
        /// This is the stop order. StartServiceEx uses the reverse, so the last service stopped is
        /// the first started.
        /// </summary>
        static List<string> _serviceNames = new List<string> { "gfiscans", "gfiscanm", "gfimesavupdate", "gfipop2exch", "listserv", "gfiasmsecatt", "gfimesqashost", "gfimesbackend", "gfimesattendant", "LANDETRO.MailEssentials.RestApi" };

        [CustomAction("StopServiceEx")]
        public static ActionResult StopServiceEx(Session s)
        {
            var log = SetupLogger.CreateForSession(s, "StopServiceEx");
            log.Info("StopServiceEx() >>");

            // In the scheduled run, the service name comes from CustomActionData; otherwise this
            // action only dispatches.
            if (s.GetMode(InstallRunMode.Scheduled))
            {
                try
                {
                    var serviceName = s.CustomActionData["ServiceName"];
                    log.Info("Stopping service: {0}", serviceName);

                    using (var service = new ServiceController(serviceName))
                    {
                        // A service that cannot accept a stop request is skipped without logging.
                        if (service.CanStop)
                        {
                            switch (service.Status)
                            {
                                case ServiceControllerStatus.StopPending:
                                case ServiceControllerStatus.Stopped:
                                    log.Info("Service already stopped/pending stop [{0}] ...", service.Status);
                                    break;
                                default:
                                    service.Stop();
                                    // Waits up to two minutes. A timeout throws and is logged by
                                    // the catch, leaving the service in whatever state it reached.
                                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
                                    log.Info("Service stop complete [newstatus: {0}]", service.Status);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to stop service: {0}", ex);
                }
            }
            else
            {
                // Each name becomes one StopServiceEx invocation that carries only ServiceName, in
                // list order.
                _serviceNames.ForEach(serviceName => s.DoAction("StopServiceEx", new CustomActionData { { "ServiceName", serviceName } }));
            }

            log.Info("StopServiceEx() <<");
            return ActionResult.Success;
        }

        [CustomAction("StartServiceEx")]
        public static ActionResult StartServiceEx(Session s)
        {
            var log = SetupLogger.CreateForSession(s, "StartServiceEx");
            log.Info("StartServiceEx() >>");

            if (s.GetMode(InstallRunMode.Scheduled))
            {
                try
                {
                    var serviceName = s.CustomActionData["ServiceName"];
                    log.Info("Starting service: {0}", serviceName);

                    using (var service = new ServiceController(serviceName))
                    {
                        var status = service.Status;
                        switch (status)
                        {
                            case ServiceControllerStatus.Running:
                            case ServiceControllerStatus.StartPending:
                                log.Info("Service already running/pending start [{0}] ...", status);
                                break;
                            default:
                                log.Info("Service start ...");
                                service.Start();
                                // Allows three minutes, one more than the stop wait.
                                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                                log.Info("Service start ... complete [newstatus: {0}]", service.Status);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to start service: {0}", ex);
                }
            }
            else
            {
                // The list is copied before reversing because List.Reverse works in place and
                // would flip the shared static order for later calls.
                var revNames = new List<string>(_serviceNames);
                revNames.Reverse();
                revNames.ForEach(serviceName => s.DoAction("StartServiceEx", new CustomActionData { { "ServiceName", serviceName } }));
            }

            log.Info("StartServiceEx() <<");
            return ActionResult.Success;
        }

        /// <summary>
        /// Collects iisadmin and its running dependents on a stack and stops them through
        /// StopServiceEx. iisadmin is pushed first, so it is popped last. For example, iisadmin,
        /// then A, then A's dependent B are stopped in the order B, A, iisadmin.
        /// </summary>
        [CustomAction("StopIisAdminService")]
        public static ActionResult StopSmtpService(Session s)
        {
            var log = SetupLogger.CreateForSession(s, "StopIisAdminService");
            log.Info("StopIisAdminService() >>");
            var stopOrder = new Stack<string>();
            stopOrder.Push("iisadmin");
            using (var service = new ServiceController("iisadmin"))
            {
                FindAllDependentServices(log, service, stopOrder);
            }

            string serviceName;
            // Stops when the stack is empty or at the first empty name.
            while (stopOrder.Count != 0 && !string.IsNullOrEmpty(serviceName = stopOrder.Pop()))
            {
                var data = new CustomActionData { { "ServiceName", serviceName } };
                s.DoAction("StopServiceEx", data);
            }

            log.Info("StopIisAdminService() <<");
            return ActionResult.Success;
        }

        /// <summary>
        /// Walks sc's dependents depth first, pushing each one found so that deeper services sit
        /// above their parents. Recursion stops at level 10. An enumeration error is logged and
        /// ends only the current level.
        /// </summary>
        private static void FindAllDependentServices(SetupLogger log, ServiceController sc, Stack<string> services, int level = 0)
        {
            if (level == 10) // max 10 recursive iterations allowed
                return;

            try
            {
                // Services already on the stack are skipped, so the walk does not revisit them
                // through another parent.
                foreach (var svc in sc.DependentServices.Where(svc => !services.Contains(svc.ServiceName)))
                {
                    // Only running services that accept a stop are queued, but every dependent is
                    // still searched for its own dependents.
                    if (svc.CanStop && svc.Status == ServiceControllerStatus.Running)
                    {
                        services.Push(svc.ServiceName);
                    }

                    FindAllDependentServices(log, svc, services, level + 1);
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to enumerate service hierarchy: {0}", ex);
            }
        }

        /// <summary>
        /// Builds the same stack and pops it in the same order as StopSmtpService, so dependents
        /// are started before iisadmin.
        /// </summary>
        [CustomAction("StartIisAdminService")]
        public static ActionResult StartSmtpService(Session s)
        {
            var log = SetupLogger.CreateForSession(s, "StartIisAdminService");
            log.Info("StartIisAdminService() >>");

            var stopOrder = new Stack<string>();
            stopOrder.Push("iisadmin");
            using (var service = new ServiceController("iisadmin"))
            {
                FindAllDependentServices(log, service, stopOrder);
            }

            string serviceName;
            while (stopOrder.Count != 0 && !string.IsNullOrEmpty(serviceName = stopOrder.Pop()))
            {
                var data = new CustomActionData { { "ServiceName", serviceName } };
                s.DoAction("StartServiceEx", data);
            }

            log.Info("StartIisAdminService() <<");
            return ActionResult.Success;
        }
    }
}
