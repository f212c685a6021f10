/*
 * Sends report entries to a remote reporting host over a certificate-secured net.tcp WCF channel
 * when the centralization settings put this machine in remote reporting mode. LoadConfiguration
 * must run first. It fetches the settings through a remoting helper, refreshes them at most once a
 * minute and only when the host's last-modified time changes, and rebuilds the channel factory
 * whenever a new settings object arrives. The SaveOnHost overloads reopen the factory on demand
 * and report success as a bool instead of throwing. CanSubmit tells callers whether sending makes
 * sense at all. The throttle timestamp and the last-modified value are static, so every instance
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using MEC.Configuration.Base;
using MEC;
using MailEssentials.Configuration.Model;
using MailEssentials.Utilities.WCF;
using MailEssentials.Logger;

namespace MEC.ReportingActivity
{
    public class CentralizedReportingClient : ICentralizedReportingClient
    {
        static readonly ILoggerEx Log = MailEssentials.Logger.LogManager.GetLogger("ReportingActivity.CentralClient");
        /// <summary>
        /// Static, so the one-minute throttle in LoadConfiguration is shared by all instances
        /// rather than kept per instance.
        /// </summary>
        static DateTime lastModifedCheck = DateTime.MinValue;

        /// <summary>
        /// Last-modified time the helper reported at the previous reload; any change in it,
        /// including to or from null, triggers a reload.
        /// </summary>
        static DateTime? centralizationLastModified;
        /// <summary>
        /// Replaced and opened by EnsureChannelFactoryOpened; LoadConfiguration closes the old one
        /// when new settings arrive.
        /// </summary>
        ChannelFactory<IReporting> _channelFactory;
        CentralizationObj _centralizationSettings;
        ReportingActivityConfiguration _activityConfiguration;

        readonly MEC.RemotingActivator _activator;

        public CentralizedReportingClient(MEC.RemotingActivator activator = null)
        {
            _activator = activator;
        }

        public CentralizedReportingClient()
            : this(new MEC.RemotingActivator())
        {

        }

        /// <summary>
        /// Static lock, so checks and rebuilds of the factory are serialized across all instances,
        /// even though each instance keeps its own factory.
        /// </summary>
        static readonly object ChannelFactoryLock = new object();

        public void LoadConfiguration(ReportingActivityConfiguration activityConfiguration)
        {
            Log.Info("LoadConfiguration() >>");
            _activityConfiguration = activityConfiguration;

            var helper = _activator.GetObject<IRemotingHelper>();

            // Example: after a check at 10:00:00, a call at 10:00:40 skips the refresh if settings
            // are already loaded, while a call at 10:01:00 or later queries the helper again.
            var timeToCheckModified = DateTime.Now - lastModifedCheck >= TimeSpan.FromMinutes(1);

            if (!timeToCheckModified && _centralizationSettings != null) // only update configuration once per minute
            {
                Log.Info("LoadConfiguration() << Not refreshing configuration, still in time-window");
                return;
            }
            lastModifedCheck = DateTime.Now;

            var lastModified = helper.GetCentralizationLastModified();
            Log.Info("Centralization last modified: {0}", lastModified.HasValue ? lastModified.Value.ToString() : "<null>");

            // Reloads on the first run, when the timestamp changed, or when no settings were ever
            // loaded even though the timestamp matches.
            if (centralizationLastModified == null || lastModified != centralizationLastModified || _centralizationSettings == null)
            {
                Log.Info("Loading centralized reporting configuration ...");

                centralizationLastModified = lastModified;

                var settings = helper.GetCentralizationSettings();

                // Reference comparison: if the helper hands back the very same object, the factory
                // is left alone even if that object's contents changed.
                if (!ReferenceEquals(settings, _centralizationSettings))
                {
                    Log.Info("Applying centralized reporting configuration ...");
                    _centralizationSettings = settings;

                    // The old factory must be closed first, because EnsureChannelFactoryOpened
                    // only builds a new one when the current factory is neither opened nor
                    // opening.
                    if (_channelFactory != null)
                    {
                        _channelFactory.Close();
                    }

                    if (_centralizationSettings.ReportingSettings.Status == CentralizationStatus.RemoteCentralizeReport)
                    {
                        EnsureChannelFactoryOpened();
                    }
                }
            }

            Log.Info("LoadConfiguration() <<");
        }

        /// <summary>
        /// Returns false without sending when the mode is not remote centralized reporting or the
        /// local backend is not the Firebird database. It also returns false when any step throws,
        /// in which case the exception is only logged.
        /// </summary>
        public bool SaveOnHost(ReportEntry entry)
        {
            try
            {
                if (_centralizationSettings.ReportingSettings.Status == CentralizationStatus.RemoteCentralizeReport &&
                    _activityConfiguration.BackendType == ReportingBackendType.FirebirdDatabase)
                {
                    EnsureChannelFactoryOpened();

                    // A fresh client channel is taken from the shared factory at its configured
                    // endpoint for each call and disposed at the end of the block.
                    using (var clientChannel = _channelFactory.GetClientChannel(_channelFactory.Endpoint.Address, null))
                    {
                        var channel = clientChannel.Channel;
                        Log.Info("Sending Entry ");
                        channel.WriteEntry(entry);
                        Log.Info("Done");
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Info("Error: Failed to save on host - " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same rules as the single-entry overload, but sends the whole batch in one
        /// WriteEntries call, so the result covers all entries together.
        /// </summary>
        public bool SaveOnHost(IEnumerable<ReportEntry> entries)
        {
            try
            {
                if (_centralizationSettings.ReportingSettings.Status == CentralizationStatus.RemoteCentralizeReport &&
                    _activityConfiguration.BackendType == ReportingBackendType.FirebirdDatabase)
                {
                    EnsureChannelFactoryOpened();

                    using (var clientChannel = _channelFactory.GetClientChannel(_channelFactory.Endpoint.Address, null))
                    {
                        var channel = clientChannel.Channel;
                        Log.Info("Sending Entries...");
                        channel.WriteEntries(entries);
                    }
                    Log.Info("Done Sending.");
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Info("Error: Failed to save on host - " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reuses the factory while it is opened or opening; in any other state, including after
        /// Close or a fault, builds a new one from the current settings.
        /// </summary>
        void EnsureChannelFactoryOpened()
        {
            Log.Info("EnsureChannelFactoryOpened() >>");
            lock (ChannelFactoryLock)
            {
                if (_channelFactory != null &&
                    (_channelFactory.State == CommunicationState.Opened || _channelFactory.State == CommunicationState.Opening))
                {
                    Log.Info("EnsureChannelFactoryOpened() << channel factory already open");
                    return;
                }

                string address = null;

                Log.Info("Reporting remote server: {0}", _centralizationSettings.ReportingSettings.RemoteServer);
                Log.Info("Reporting remote port: {0}", _centralizationSettings.ReportingSettings.RemotePort);

                if (_centralizationSettings.ReportingSettings.RemotePort == "0")
                {
                    address = string.Format("net.tcp://{0}/Reporting", _centralizationSettings.ReportingSettings.RemoteServer);
                }
                else
                {
                    address = string.Format("net.tcp://{0}:{1}/Reporting",
                        _centralizationSettings.ReportingSettings.RemoteServer,
                        _centralizationSettings.ReportingSettings.RemotePort);
                }
                Log.Info(string.Format("Endpoint Address: {0}", address));


                // The server must present a DNS identity equal to the subject name of the client
                // certificate loaded below.
                var endpointAddress = new EndpointAddress(new Uri(address), EndpointIdentity.CreateDnsIdentity("LANDETROMailEssentials"));

                // Uses transport security with a client certificate, 10-minute send and receive
                // timeouts, streamed transfer, and size limits at int.MaxValue so large batches
                // are not refused for size.
                var tcpBinding = new NetTcpBinding
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    MaxBufferSize = int.MaxValue,
                    Security = new NetTcpSecurity
                    {
                        Mode = SecurityMode.Transport,
                        Transport = new TcpTransportSecurity
                        {
                            ClientCredentialType = TcpClientCredentialType.Certificate,
                        },
                    },
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0),
                    TransferMode = TransferMode.Streamed,
                };

                _channelFactory = new ChannelFactory<IReporting>(tcpBinding);
                _channelFactory.Endpoint.Address = endpointAddress;
                // The client certificate is looked up by subject name in the local machine's
                // personal store.
                _channelFactory.Credentials.ClientCertificate.SetCertificate(
                    StoreLocation.LocalMachine,
                    StoreName.My,
                    X509FindType.FindBySubjectName,
                    "LANDETROMailEssentials");

                // Accepts the server certificate if it sits in the local machine's trusted people
                // store or chains to a trusted root.
                _channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
                _channelFactory.Credentials.ServiceCertificate.Authentication.TrustedStoreLocation = StoreLocation.LocalMachine;

                _channelFactory.Open();
            }
            Log.Info("EnsureChannelFactoryOpened() <<");
        }

        /// <summary>
        /// Resolves both the given host and this machine's host name and reports a match if they
        /// share any address. Blank input or any resolution failure yields false.
        /// </summary>
        bool IsLocalMachine(string hostNameOrAddress)
        {
            if (string.IsNullOrWhiteSpace(hostNameOrAddress)) return false;

            try
            {
                var hostIPs = Dns.GetHostAddresses(hostNameOrAddress);
                var localIPs = Dns.GetHostAddresses(Dns.GetHostName());
                return hostIPs.Any(hostIP => localIPs.Contains(hostIP));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only in remote centralized mode and when the remote server does not resolve to this
        /// machine, which keeps a machine from sending reports to its own address. If resolution
        /// fails, the server counts as remote.
        /// </summary>
        public bool CanSubmit()
        {
            if (_centralizationSettings.ReportingSettings.Status == CentralizationStatus.RemoteCentralizeReport)
            {
                if(IsLocalMachine(_centralizationSettings.ReportingSettings.RemoteServer)) return false;
                return true;
            }
            return false;
        } // bool CanSubmit()
    } // class CentralizedReportingCient
}
