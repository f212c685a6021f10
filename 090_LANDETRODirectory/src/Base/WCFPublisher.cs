namespace LANDETRO.Directory.Base
{
    using System;
    using System.IdentityModel.Policy;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading;

    /// <summary>
    /// Helper class that allows hosting and closing WCF - abstracts from the client all the details of WCF communication (bindings, settings, etc)
    /// </summary>
    public static class WCFPublisher
    {
        // auto-generated and cached category for the calling process
        private static string category;
        static string CAT
        {
            get
            {
                if (String.IsNullOrWhiteSpace(category))
                {
                    category = "WCFPublisher" + Thread.GetDomain().FriendlyName.Replace("/", "").Replace("-", "");
                }
                return category;
            }
        }

        #region StopServiceHost

        /// <summary>
        /// Stops a running Service Host
        /// </summary>
        /// <param name="host"></param>
        public static void StopServiceHost(ServiceHost host)
        {
            try
            {
                if (host != null && host.State == CommunicationState.Opened)
                    host.Close(TimeSpan.FromSeconds(3));
            }
            catch (Exception ce)
            {
                Diagnostic.DebugWarning("StopServiceHost: Unhandled error: [{0}] ", CAT, ce.ToString());
                if (host != null)
                    host.Abort();
            }
        }

        #endregion
        #region PublishAssemblyOverWCF

        /// <summary>
        /// Starts publishing assembly over WCF app domains. The created host (outside of IIS) can be increased with TCP support and mixed mode (Named Pipes + TCP)
        /// </summary>
        /// <param name="serviceType">Class name of the implementing class that behaves as implementation of the WCF contract </param>
        /// <param name="contractType">Class name of the contract - interface that has defined the methods available to WCF callers</param>
        /// <param name="authPolicy">Authorization policy to be set on the publishing service host</param>
        /// <param name="authManager">Authentication manager to be set on the publishing service host</param>
        /// <param name="appName">application name that will allow assembly to be invoked, the Name Pipe expresion</param>
        /// <param name="tcpPortNumber">0 or less if no TCP expression should be enabled - where the port number of the TCP protocol is provided when passed as positive number</param>
        /// <param name="tcpIdleTimeoutInfinite">If set, waiting/idle timeout for TCP calls will be infinite</param>
        /// <param name="mixedMode">If set, mixed mode between Named Pipes and TCP will be set up - only applicable if tcpPortNumber is positive</param>
        public static ServiceHost PublishAssemblyOverWCF(Type serviceType, Type contractType, IAuthorizationPolicy[] authPolicy, ServiceAuthenticationManager authManager, string appName, int tcpPortNumber, bool tcpIdleTimeoutInfinite, bool mixedMode)
        {
            try
            {
                Diagnostic.Debug("PublishAssemblyOverWCF: Publishing for app name [{0}] >>", CAT, appName);

                // configure the base Uri of the host
                Uri[] baseAddress = new Uri[tcpPortNumber > 0 ? 2 : 1];

                baseAddress[0] = new Uri(String.Format("net.pipe://localhost/{0}", appName));
                if (tcpPortNumber > 0)
                {
                    baseAddress[1] = new Uri(String.Format("net.tcp://localhost:{0}/{1}", tcpPortNumber, appName));
                }

                // instantiate the service implementation
                var implementation = Activator.CreateInstance(serviceType);
                ServiceHost wcfHost = new ServiceHost(implementation, baseAddress);

                ServiceEndpoint endPoint;

                if (tcpPortNumber > 0)
                {
                    #region Enable TCP (and optionally) Net.Pipes bindings.

                    endPoint = EnableTCPBinding(contractType, tcpPortNumber, tcpIdleTimeoutInfinite, baseAddress[1], wcfHost);

                    Diagnostic.Debug("PublishAssemblyOverWCF: Enabled TCP Binding using the following address [{0}]", CAT, endPoint.ListenUri.AbsoluteUri);

                    if (mixedMode)
                    {
                        // enables both net.pipe and tcp bindings for this service

                        endPoint = EnableNetPipesBinding(contractType, baseAddress[0], wcfHost);

                        Diagnostic.Debug("PublishAssemblyOverWCF: Enabled Net Pipes Binding Mixed Mode using the following address [{0}]", CAT, endPoint.ListenUri.AbsoluteUri);
                    }

                    #endregion Enable TCP (and optionally) Net.Pipes bindings.
                }
                else
                {
                    // enable default as Net.Pipes binding
                    endPoint = EnableNetPipesBinding(contractType, baseAddress[0], wcfHost);


                    Diagnostic.Debug("PublishAssemblyOverWCF: Enabled Net Pipes Binding using the following address [{0}]", CAT, endPoint.ListenUri.AbsoluteUri);
                }

                /* Publish Metadata Exchange (MEX) server */

                // add the metadata behavior without HTTP GET
                ServiceMetadataBehavior mb = new ServiceMetadataBehavior();
                mb.HttpGetEnabled = false;
                wcfHost.Description.Behaviors.Add(mb);

                /* Configure WCF for AC and AuthN */

                // used for checking permissions of client callers in every method call
                wcfHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;

                // enable custom authorization checks with user policy
                wcfHost.Authorization.ExternalAuthorizationPolicies = new System.Collections.ObjectModel.ReadOnlyCollection<IAuthorizationPolicy>(authPolicy);

                // request credentials validation from this point forward
                wcfHost.Authentication.ServiceAuthenticationManager = authManager;

                try
                {
                    wcfHost.Open();
                }
                catch
                {
                    wcfHost.Abort();
                    throw;
                }

                Diagnostic.Debug("PublishAssemblyOverWCF: ServiceHost opened <<", CAT, appName);
                return wcfHost;
            }
            catch (Exception ce)
            {
                Diagnostic.DebugError("PublishAssemblyOverWCF: Failed publishing assembly with error [{0}]", CAT, ce.ToString());
                return null;
            }
        }

        #region Utility methods

        /// <summary>
        /// Enables Named Pipes Endpoint and Binding
        /// </summary>
        /// <param name="contractType"></param>
        /// <param name="address"></param>
        /// <param name="wcfHost"></param>
        /// <returns></returns>
        static ServiceEndpoint EnableNetPipesBinding(Type contractType, Uri address, ServiceHost wcfHost)
        {
            ServiceEndpoint endPoint = null;

            NetNamedPipeBinding binding = new NetNamedPipeBinding();

            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

            endPoint = wcfHost.AddServiceEndpoint(contractType, binding, address);

            return endPoint;
        }

        /// <summary>
        /// Enables TCP (Sockets) Endpoint and Binding
        /// </summary>
        /// <param name="contractType"></param>
        /// <param name="tcpPortNumber"></param>
        /// <param name="tcpIdleTimeoutInfinite"></param>
        /// <param name="address"></param>
        /// <param name="wcfHost"></param>
        /// <returns></returns>
        static ServiceEndpoint EnableTCPBinding(Type contractType, int tcpPortNumber, bool tcpIdleTimeoutInfinite, Uri address, ServiceHost wcfHost)
        {
            ServiceEndpoint endPoint = null;

            NetTcpBinding binding = new NetTcpBinding();

            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

            // allow for infinite timeout
            if (tcpIdleTimeoutInfinite)
            {
                binding.ReliableSession.Enabled = true;
                binding.ReliableSession.Ordered = false;
                binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;

                binding.ReceiveTimeout = TimeSpan.MaxValue;
            }

            endPoint = wcfHost.AddServiceEndpoint(contractType, binding, address);

            return endPoint;
        }

        #endregion

        #endregion
    }
}
