/*
 * Reports and controls the product's Windows services. GetServiceMapping pairs a display key with
 * a Windows service name. GetServicesStatus joins that table with the statuses returned by the
 * remoting helper to give a running or not-running flag per display key. RestartService works on a
 * raw Windows service name through ServiceController and reports every outcome, including
 * failures, as a ServiceOperationResult instead of throwing.
 */
using MEC.Configuration.Base;
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace LANDETRO.MailEssentials.RestApi
{
    internal class ServiceMetrics
    {

        /// <summary>
        /// A new dictionary is built on each call, so a caller can change the returned copy without
        /// affecting later calls.
        /// </summary>
        public static Dictionary<string, string> GetServiceMapping()
        {
            Dictionary<string, string> serviceMappings = new Dictionary<string, string>
            {
                {"AVAttendantService", "gfimesqashost"},
                {"ASAttendantService", "gfimesbackend"},
                {"AutoUpdaterService", "gfimesavupdate"},
                {"EnterpriseTransferService", "unused"},  // No direct mapping available
                {"LegacyAttendantService", "gfiasmsecatt"},
                {"LocalModeService", "gfimesattendant"},
                {"ListServerService", "listserv"},
                {"POP2ExchangeService", "gfipop2exch"},
                {"AVScanEngineService", "gfiscanm"},
                {"ASScanEngineService", "gfiscans"}
            };
            return serviceMappings;
        }

        /// <summary>
        /// For example, if the helper reports a service named "gfiscans" as running, the result has
        /// "ASScanEngineService" set to true. A mapped name the helper does not report gives false,
        /// so false means either stopped or absent. Reported services that are not in the mapping
        /// are dropped.
        /// </summary>
        public static Dictionary<string, bool> GetServicesStatus(IRemotingHelper remoteHelper)
        {
            var retval = GetServicesStatusImpl(remoteHelper);
            var mappings = GetServiceMapping();
            Dictionary<string, bool> userFriendlyStatus = new Dictionary<string, bool>();

            foreach (var entry in mappings)
            {
                // The explicit check avoids the KeyNotFoundException that indexing a missing key
                // would throw.
                if (!retval.ContainsKey(entry.Value))
                {
                    userFriendlyStatus[entry.Key] = false;
                    continue;
                }
                userFriendlyStatus[entry.Key] = retval[entry.Value];
            }
            return userFriendlyStatus;
        }

        /// <summary>
        /// Builds a Windows-name-to-running lookup from whatever the helper returns. If two entries
        /// share a Name, the later one overwrites the earlier.
        /// </summary>
        private static Dictionary<string, bool> GetServicesStatusImpl(IRemotingHelper remoteHelper)
        {
            var serviceStatus = remoteHelper.LoadServiceStatuses();

            var servicesUpState = new Dictionary<string, bool>();

            foreach (ServiceStatus status in serviceStatus)
            {
                // Lower-casing the status makes the comparison case-insensitive, so "Running" and
                // "RUNNING" both count as up.
                servicesUpState[status.Name] = status.Status.ToLower() == @"running";
            }
            return servicesUpState;
        }

        /// <summary>
        /// Expects the Windows service name, which is the value side of the mapping, not the
        /// display key. Every exception, including timeouts, is caught and returned as a failed
        /// result.
        /// </summary>
        public static ServiceOperationResult RestartService(string serviceName)
        {
            try
            {
                // Validate service name
                if (string.IsNullOrEmpty(serviceName) || serviceName == "unused")
                {
                    return new ServiceOperationResult
                    {
                        Success = false,
                        Message = "Invalid service name"
                    };
                }

                using (ServiceController service = new ServiceController(serviceName))
                {
                    // Check if service exists
                    try
                    {
                        // Reading Status queries the service control manager. For a name that does
                        // not exist it throws InvalidOperationException, which is turned into a
                        // "not found" result.
                        var status = service.Status;
                    }
                    catch (InvalidOperationException)
                    {
                        return new ServiceOperationResult
                        {
                            Success = false,
                            Message = $"Service '{serviceName}' not found"
                        };
                    }

                    // Stop the service if it's running
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        // If the service is not Stopped within 30 seconds, WaitForStatus throws a
                        // timeout exception, which the outer catch reports as a failure.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }

                    // Start the service
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }

                    // Refresh drops ServiceController's cached state, so the final check sees the
                    // current status.
                    service.Refresh();
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        return new ServiceOperationResult
                        {
                            Success = false,
                            Message = $"Failed to restart service '{serviceName}': service is {service.Status}"
                        };
                    }

                    return new ServiceOperationResult
                    {
                        Success = true,
                        Message = $"Service '{serviceName}' restarted successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ServiceOperationResult
                {
                    Success = false,
                    Message = $"Failed to restart service '{serviceName}': {ex.Message}"
                };
            }
        }
    }

    /// <summary>
    /// The Success flag and Message are the only outcome returned to callers. RestartService never
    /// lets an exception escape.
    /// </summary>
    public class ServiceOperationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
