// The product's services that the logs pages stop while they empty a log file and start again after.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace LANDETRO.MailEssentials.RestApi
{
    internal static class LogServiceManager
    {
        /// <summary>The services that run under the attendant service (gfimesattendant).</summary>
        public static readonly List<string> DependentServices = new List<string>
        {
            "gfimesbackend", "gfiscans", "gfiscanm", "gfimesqashost", "gfimesavupdate", "gfiasmsecatt", "listserv", "gfipop2exch"
        };

        /// <summary>The service that writes a debug log: the one whose name the file name starts with; null if none.</summary>
        public static string GetServiceForLog(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            return new[] { "gfimesattendant" }.Concat(DependentServices)
                .FirstOrDefault(s => fileName.StartsWith(s, StringComparison.OrdinalIgnoreCase));
        }

        public static bool ServiceExists(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    var status = service.Status;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsServiceRunning(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                    return service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool StopService(string serviceName, int timeoutSeconds)
        {
            return ChangeStatus(serviceName, ServiceControllerStatus.Stopped, timeoutSeconds);
        }

        public static bool StartService(string serviceName, int timeoutSeconds)
        {
            return ChangeStatus(serviceName, ServiceControllerStatus.Running, timeoutSeconds);
        }

        private static bool ChangeStatus(string serviceName, ServiceControllerStatus wanted, int timeoutSeconds)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != wanted)
                    {
                        if (wanted == ServiceControllerStatus.Running)
                            service.Start();
                        else
                            service.Stop();
                        service.WaitForStatus(wanted, TimeSpan.FromSeconds(timeoutSeconds));
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
