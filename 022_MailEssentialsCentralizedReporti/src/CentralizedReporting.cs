/*
 * Hosts the ReportingService WCF service over net.tcp and keeps it in step with the centralization
 * settings read through a remoting helper. Init builds the host with its behaviors, certificate
 * and endpoints but never opens it. CheckServiceStatus opens the host, closes it or rebuilds it.
 * Start runs that check once and then every two minutes on a timer, and Stop disposes the timer
 * and closes the host. The host, the last-seen modification time and the current settings are
 * fields shared by the timer callback and the plugin calls.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using MEC.Configuration.Base;
using MEC;
using MailEssentials.Logger;
using System.Security.Principal;
using System.Security.Permissions;

namespace MailEssentials.CentralizedReporting
{
    /// <summary>
    /// Summary description for CentralizedReporting
    /// </summary>
    public class CentralizedReporting : MarshalByRefObject, ML.Svc.IServicePlugin
    {
        #region Properties

        /// <summary>
        /// Service host
        /// </summary>
        private ServiceHost serviceHost;

        /// <summary>
        /// Log object
        /// </summary>
        private ILoggerEx log = LogManager.GetLogger("CentralizedReporting");

        /// <summary>
        /// Cached remoting proxy, filled on the first read of RemotingHelper and reused afterwards.
        /// </summary>
        private IRemotingHelper remotingHelper;

        public IRemotingHelper RemotingHelper
        {
            get
            {
                // The first read builds a RemotingActivator and asks it for the proxy; later reads
                // return the cached field.
                if (this.remotingHelper != null)
                    return remotingHelper;

                RemotingActivator _activator = new RemotingActivator();
                remotingHelper = _activator.GetObject<IRemotingHelper>();
                return this.remotingHelper;
            }
        }

        /// <summary>
        /// Settings the running host was built from. CheckServiceStatus compares their listening
        /// port with fresh settings to decide whether to rebuild the host.
        /// </summary>
        public CentralizationObj CurrentCentralizationSettings { get; set; }
        #endregion

        #region IServicePlugin Members

        /// <summary>
        /// return the service name
        /// </summary>
        /// <returns>Service name</returns>
        public string GetPluginName()
        {
            return "CentralizedReporting";
        }

        /// <summary>
        /// Initializes the plugin
        /// </summary>
        /// <param name="host">The manager object</param>
        /// <returns>True if success</returns>
        public bool Init(ML.Svc.IServiceHost host)
        {
            log.Info("*****************************************************");
            log.Info("CentralizedReporting::Init >>");
            // Every exception below is logged and swallowed, so Init returns true even when the
            // host was not fully built, and serviceHost may then hold a partly configured host.
            try
            {
                // remoting configuration
                if (System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels.Length == 0)
                {
                    log.Info("Loading remoting configuration... ");
                    // Remoting channels are loaded from the application config only when none are
                    // registered yet, so repeated Init calls from CheckServiceStatus do not
                    // register them a second time.
                    System.Runtime.Remoting.RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
                    log.Info("Loading remoting configuration... done");
                }

                // create service host
                serviceHost = new ServiceHost(typeof(ReportingService));

                // add default endpoints
                serviceHost.AddDefaultEndpoints();

                //Centralization
                // add service metadata behaviour
                ServiceMetadataBehavior serviceMetadataBehaviour = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                // Each behavior is looked up first and added only when missing, because the
                // description's behavior collection holds at most one instance per type.
                if (serviceMetadataBehaviour == null)
                {
                    serviceMetadataBehaviour = new ServiceMetadataBehavior();
                    serviceHost.Description.Behaviors.Add(serviceMetadataBehaviour);
                }

                // Find/attach a ServiceCredentials behavior
                ServiceCredentials serviceCredentialsBehaviour = serviceHost.Description.Behaviors.Find<ServiceCredentials>();
                if (serviceCredentialsBehaviour == null)
                {
                    serviceCredentialsBehaviour = new ServiceCredentials();
                    serviceHost.Description.Behaviors.Add(serviceCredentialsBehaviour);
                }

                // Find/attach a ServiceDebug behavior
                ServiceDebugBehavior debug = serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();

                if (debug == null)
                {
                    debug = new ServiceDebugBehavior();
                    serviceHost.Description.Behaviors.Add(debug);
                }
                // Lets faults sent to clients carry exception details.
                debug.IncludeExceptionDetailInFaults = true;

                // get my reporting port
                string sPort = RemotingHelper.GetCentralizationSettings().ReportingSettings.LocalPort;
                // The port is read from the settings at the moment Init runs, so a later port
                // change takes effect only when CheckServiceStatus rebuilds the host. The binding
                // allows messages and buffers up to Int32.MaxValue bytes, streams transfers,
                // requires transport security with client certificates, and waits up to ten
                // minutes on send and on receive.
                NetTcpBinding internalBinding = new NetTcpBinding
                {
                    MaxReceivedMessageSize = Int32.MaxValue,
                    MaxBufferSize = Int32.MaxValue,
                    Security = new NetTcpSecurity
                    {
                        Mode = SecurityMode.Transport,
                        Transport = new TcpTransportSecurity
                        {
                            ClientCredentialType = TcpClientCredentialType.Certificate
                        }
                    },
                    TransferMode = TransferMode.Streamed,
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0)
                };

                //NetTcpBinding
                serviceHost.AddServiceEndpoint(typeof(IReporting), internalBinding,
                    new Uri(string.Format(@"net.tcp://0:{0}/Reporting", sPort)));

                // Failures of message authentication and service authorization are audited to the
                // Application event log. With SuppressAuditFailure false, a failure to write an
                // audit entry is not suppressed.
                ServiceSecurityAuditBehavior security = new ServiceSecurityAuditBehavior();
                security.AuditLogLocation = AuditLogLocation.Application;
                security.MessageAuthenticationAuditLevel = AuditLevel.Failure;
                security.ServiceAuthorizationAuditLevel = AuditLevel.Failure;
                security.SuppressAuditFailure = false;

                // configure service endpoints
                // exchange meta-data
                serviceHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexTcpBinding(),
                    string.Format(@"net.tcp://localhost:{0}/Reporting/mex", sPort));

                // The service certificate is looked up by subject name in the local machine's
                // personal store and secures the transport of the endpoint added above.
                serviceHost.Credentials.ServiceCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "LANDETROMailEssentials");

                // Any audit behavior already present is removed first, because the collection
                // holds only one behavior per type.
                serviceHost.Description.Behaviors.Remove<ServiceSecurityAuditBehavior>();
                serviceHost.Description.Behaviors.Add(security);

                // These lifecycle handlers only log, which lets the opens, closes and faults
                // driven by CheckServiceStatus be traced.
                serviceHost.Opening += delegate
                {
                    log.Info("Opening Connection ...");
                };

                serviceHost.Opened += delegate
                {
                    log.Info("Opened Connection ...");
                };

                serviceHost.Closing += delegate
                {
                    log.Info("Closing connection ...");
                };

                serviceHost.Closed += delegate
                {
                    log.Info("Closed connection ...");
                };

                serviceHost.Faulted += delegate
                {
                    log.Info("Fault detected on WCF host");
                };
            }
            catch (Exception ex)
            {
                log.Error("Init - {0}", ex);
            }
            log.Info("CentralizedReporting::Init <<");
            return true;

        }

        /// <summary>
        /// Starts the plugin
        /// </summary>
        /// <returns>True if success</returns>
        public bool Start()
        {
            log.Info("CentralizedReportingPlugin::Start >>");

            // If the first status check fails, no timer is started and the plugin reports failure.
            if (!CheckServiceStatus())
                return false;

            // A timer left over from an earlier Start is disposed, so only one periodic check is
            // scheduled.
            if (serviceStatusTimer != null)
                serviceStatusTimer.Dispose();
            // Two minutes, which is 120000 ms. System.Timers.Timer raises Elapsed repeatedly on a
            // thread-pool thread.
            serviceStatusTimer = new Timer(new TimeSpan(0, 0, 2, 0).TotalMilliseconds);
            serviceStatusTimer.Elapsed += new ElapsedEventHandler(serviceStatusTimer_Elapsed);
            serviceStatusTimer.Start();

            log.Info("CentralizedReportingPlugin::Start <<");
            return true;
        }

        /// <summary>
        /// Stops the plugin
        /// </summary>
        public void Stop()
        {
            log.Info("CentralizedReportingPlugin::Stop >>");
            // The timer is stopped and cleared before the host closes, so no new check is
            // scheduled afterwards.
            if (serviceStatusTimer != null)
            {
                serviceStatusTimer.Stop();
                serviceStatusTimer.Dispose();
                serviceStatusTimer = null;
            }
            // serviceHost is null when CheckServiceStatus has already closed and dropped it
            // because multi-node setup was off.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }
            log.Info("CentralizedReportingPlugin::Stop <<");
        }

        /// <summary>
        /// Checks status of service on timer elapsed
        /// </summary>
        /// <param name="sender">Timer</param>
        /// <param name="e">Event args</param>
        private void serviceStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The result is ignored, because failures are logged inside CheckServiceStatus and the
            // check runs again on the next tick.
            CheckServiceStatus();
        }

        #endregion

        /// <summary>
        /// Check if service should be reloaded/stopped
        /// 
        /// End users need to be able to change the listening port for the Centralized Reporting service and apply the updates without restarting reporting host
        /// </summary>
        /// <returns>True if successfull</returns>
        private bool CheckServiceStatus()
        {
            // Any failure is caught, logged and returned as false, so the timer callback does not
            // throw.
            try
            {
                DateTime? centralizationLastModifiedDateTime = RemotingHelper.GetCentralizationLastModified();

                // Work is done only when the settings' last-modified time differs from the one
                // seen before, or when the host is faulted. oldLastModified starts at
                // DateTime.MinValue, so the first check acts unless the helper reports exactly
                // that value. A null from the helper also counts as different.
                if (centralizationLastModifiedDateTime != this.oldLastModified || (this.serviceHost != null && this.serviceHost.State == CommunicationState.Faulted))
                {
                    CentralizationObj centralizationSettings = RemotingHelper.GetCentralizationSettings();

                    // On the first pass the fresh settings become the current ones, so the port
                    // comparison below finds no change.
                    if (this.CurrentCentralizationSettings == null)
                        this.CurrentCentralizationSettings = centralizationSettings;

                    // A host that is missing, because it was never built or was closed earlier, or
                    // one that is faulted, is rebuilt from scratch. Init does not read its host
                    // argument.
                    if (this.serviceHost == null || this.serviceHost.State == CommunicationState.Faulted)
                    {
                        log.Info("Service is faulted, reinitializing...");
                        Init(null);
                        log.Info("Service is faulted, reinitializing...ok");
                    }
                    else if (centralizationSettings.ReportingSettings.LocalPort != this.CurrentCentralizationSettings.ReportingSettings.LocalPort)
                    {
                        log.Info("ReportingSettings have been updated, reinitializing...");
                        // A host that is opened or opening is closed before Init replaces
                        // serviceHost with a new instance on the new port. For example, a change
                        // from port 8020 to 8021 closes the listener on 8020 and builds a new one
                        // for 8021.
                        if (this.serviceHost.State == CommunicationState.Opened || this.serviceHost.State == CommunicationState.Opening)
                        {
                            this.serviceHost.Close();
                        }
                        Init(null);
                        log.Info("ReportingSettings have been updated, reinitializing...ok");
                    }

                    // The host is opened only while multi-node setup is not Off. Otherwise it is
                    // closed and dropped, so the next change goes through the rebuild branch
                    // above.
                    if (centralizationSettings.MultiNodeSetup.Status != MultiNodeStatus.Off)
                    {
                        // The state check skips a host that is already opened or opening, since
                        // Open is called only from the Created or Closed-to-be-rebuilt path.
                        if (this.serviceHost.State != CommunicationState.Opened && this.serviceHost.State != CommunicationState.Opening)
                        {
                            log.Info("Service is opening...");
                            this.serviceHost.Open();
                            log.Info("Service is opening...ok");
                        }
                    }
                    else if (this.serviceHost.State != CommunicationState.Closed && this.serviceHost.State != CommunicationState.Closing)
                    {
                        log.Info("Service is closing...");
                        this.serviceHost.Close();
                        // Clearing the field marks the host as gone, so Stop skips Close and the
                        // next qualifying check rebuilds it.
                        this.serviceHost = null;
                        log.Info("Service is closing...ok");
                    }

                    // These values are recorded only after the host reaches its target state. If
                    // any step throws, the old time stays and the next tick repeats the whole
                    // check.
                    this.oldLastModified = centralizationLastModifiedDateTime;
                    this.CurrentCentralizationSettings = centralizationSettings;
                }
            }
            catch (Exception ex)
            {
                log.Error("CentralizedReportingPlugin::Could not start/stop the host - {0}", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Starts at DateTime.MinValue and is compared with the last-modified time the helper
        /// reports.
        /// </summary>
        private DateTime? oldLastModified = DateTime.MinValue;
        private Timer serviceStatusTimer;
    }
}
