/*
 * Handles multi-node configuration calls over WCF: certificate exchange, enrolling and updating
 * hosts, connection and port tests, registering quarantine and reporting host nodes, and leaving.
 * Nearly every operation reads the authenticated caller's name from ServiceSecurityContext and
 * passes it, with the call's own arguments, to MasterClass.MultiNodeService, then returns that
 * result unchanged. This class keeps no state of its own, so the concurrent single-instance
 * hosting needs no locking here. The constructor sets up .NET Remoting from the application's
 * config file if that has not happened yet. The second class repeats the first member for member
 * and must be kept in step with it.
 */
namespace MailEssentialsClientService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MEC.Configuration.Base;
    using System.ServiceModel;
    using System.IO;
    using System.Runtime.Remoting;

    /// <summary>
    /// One instance serves every call, and calls may run at the same time on several threads; any
    /// field added to this class would need its own locking.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MultiNodeConfigurationService : IMultiNodeConfigurationService
    {
        #region IMultiNodeConfigurationService Members

        /// <summary>
        /// Runs once, when WCF creates the single instance. An empty
        /// RemotingConfiguration.ApplicationName is taken to mean remoting has not been configured
        /// in this AppDomain. Configure then reads the AppDomain's config file, and false turns off
        /// its ensureSecurity option.
        /// </summary>
        public MultiNodeConfigurationService()
        {
            if (String.IsNullOrEmpty(RemotingConfiguration.ApplicationName))
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
        }

        public Stream GetServerCertificate()
        {
            // The binding must supply a security context. Without one,
            // ServiceSecurityContext.Current is null and reading PrimaryIdentity throws before
            // anything is forwarded.
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.GetServerCertificate(userName);
        }

        /// <summary>
        /// The list of serials is passed on exactly as received. Any handling of a null or empty
        /// list is up to MultiNodeService.
        /// </summary>
        public Stream CheckForNewCertificates(List<string> certificatesSerials)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.CheckForNewCertificates(certificatesSerials, userName);
        }

        /// <summary>
        /// The incoming stream is handed on and is not read or closed here.
        /// </summary>
        public void InstallClientCertificate(Stream certificateStream)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.InstallClientCertificate(certificateStream, userName);
            return;
        }

        /// <summary>
        /// One of the few operations that does not pass the caller's name, so its result does not
        /// depend on who calls.
        /// </summary>
        public InstallType GetMasterInstallType()
        {
            return MasterClass.MultiNodeService.GetMasterInstallType();
        }

        public CentralizationObj Enroll(CentralizationHost host)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.Enroll(host, userName);
        }

        /// <summary>
        /// The out flag is set by MultiNodeService and goes back to the client unchanged, together
        /// with the returned object.
        /// </summary>
        public CentralizationObj UpdateHost(CentralizationHost host, out bool isHostExist)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.UpdateHost(host, out isHostExist, userName);
        }

        public CentralizationObj GetCentralizationHost()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.GetCentralizationHost(userName);
        }

        /// <summary>
        /// Returns nothing; a failed test can reach the client only as an exception thrown by
        /// MultiNodeService.
        /// </summary>
        public void TestConnection()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.TestConnection(userName);
            return;
        }

        /// <summary>
        /// Being private, this method is not part of the IMultiNodeConfigurationService
        /// implementation, and clients cannot call it.
        /// </summary>
        private Boolean IsCurrentUserAdmin()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsCurrentUserAdmin(userName);
        }

        /// <summary>
        /// The port number is not range-checked here; any value the client sends is forwarded.
        /// </summary>
        public Boolean TestPort(int port)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.TestPort(port, userName);
        }

        public bool IsControllerNode()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsControllerNode(userName);
        }

        /// <summary>
        /// Both the URL and the port arrive as strings and are forwarded without parsing or
        /// validation.
        /// </summary>
        public void RegisterAsQuarantineHostNode(string websiteURL, string port)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.RegisterAsQuarantineHostNode(websiteURL, port, userName);
            return;
        }

        /// <summary>
        /// The name picks which registered quarantine host to remove. Its format is defined by
        /// MultiNodeService.
        /// </summary>
        public void UnRegisterAsQuarantineHostNode(string name)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.UnRegisterAsQuarantineHostNode(name, userName);
            return;
        }

        public bool IsQuarantineHostPopulated()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsQuarantineHostPopulated(userName);
        }

        /// <summary>
        /// Mirrors the quarantine registration above, but for the reporting host role.
        /// </summary>
        public void RegisterAsReportingHostNode(string websiteURL, string port)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.RegisterAsReportingHostNode(websiteURL, port, userName);
            return;
        }

        public void UnRegisterAsReportingHostNode(string name)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.UnRegisterAsReportingHostNode(name, userName);
            return;
        }

        public bool IsReportingHostPopulated()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsReportingHostPopulated(userName);
        }

        /// <summary>
        /// Forwards the host name and the caller. Any effect on other nodes is decided by
        /// MultiNodeService.
        /// </summary>
        public void Leave(string name)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.Leave(name, userName);
            return;
        }

        #endregion
    }

    /// <summary>
    /// A duplicate of MultiNodeConfigurationService with identical hosting attributes and bodies,
    /// exposed as a separate service type.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MultiNodeConfigurationServiceSecure : IMultiNodeConfigurationService
    {
        #region IMultiNodeConfigurationService Members

        /// <summary>
        /// The same remoting setup as the other class. Whichever of the two is created first
        /// performs it, and the other then sees a non-empty ApplicationName and skips it.
        /// </summary>
        public MultiNodeConfigurationServiceSecure()
        {
            if (String.IsNullOrEmpty(RemotingConfiguration.ApplicationName))
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
        }

        public Stream GetServerCertificate()
        {
            // Needs a security context from the binding, as in the other class; otherwise Current
            // is null and this line throws.
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.GetServerCertificate(userName);
        }

        public Stream CheckForNewCertificates(List<string> certificatesSerials)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.CheckForNewCertificates(certificatesSerials, userName);
        }

        public void InstallClientCertificate(Stream certificateStream)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.InstallClientCertificate(certificateStream, userName);
            return;
        }

        /// <summary>
        /// Does not pass the caller's name, like its twin in the other class.
        /// </summary>
        public InstallType GetMasterInstallType()
        {
            return MasterClass.MultiNodeService.GetMasterInstallType();
        }

        public CentralizationObj Enroll(CentralizationHost host)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.Enroll(host, userName);
        }

        /// <summary>
        /// isHostExist is assigned by MultiNodeService and returned to the client unchanged.
        /// </summary>
        public CentralizationObj UpdateHost(CentralizationHost host, out bool isHostExist)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.UpdateHost(host, out isHostExist, userName);
        }

        public CentralizationObj GetCentralizationHost()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.GetCentralizationHost(userName);
        }

        public void TestConnection()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.TestConnection(userName);
            return;
        }

        /// <summary>
        /// Private, so it is not part of the contract implementation.
        /// </summary>
        private Boolean IsCurrentUserAdmin()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsCurrentUserAdmin(userName);
        }

        /// <summary>
        /// No range check on the port here.
        /// </summary>
        public Boolean TestPort(int port)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.TestPort(port, userName);
        }

        public bool IsControllerNode()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsControllerNode(userName);
        }

        /// <summary>
        /// Forwards the URL and port strings unparsed.
        /// </summary>
        public void RegisterAsQuarantineHostNode(string websiteURL, string port)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.RegisterAsQuarantineHostNode(websiteURL, port, userName);
            return;
        }

        public void UnRegisterAsQuarantineHostNode(string name)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.UnRegisterAsQuarantineHostNode(name, userName);
            return;
        }

        public bool IsQuarantineHostPopulated()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsQuarantineHostPopulated(userName);
        }

        public void RegisterAsReportingHostNode(string websiteURL, string port)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.RegisterAsReportingHostNode(websiteURL, port, userName);
            return;
        }

        public void UnRegisterAsReportingHostNode(string name)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.UnRegisterAsReportingHostNode(name, userName);
            return;
        }

        public bool IsReportingHostPopulated()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.MultiNodeService.IsReportingHostPopulated(userName);
        }

        /// <summary>
        /// Forwards the host name and the caller's name.
        /// </summary>
        public void Leave(string name)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            MasterClass.MultiNodeService.Leave(name, userName);
            return;
        }

        #endregion
    }
}
