/*
 * Wraps a WCF proxy for contract T and keeps it usable. The static constructor runs once per T,
 * loads WCFClientSettings.xml and finds T's address. Each instance then calls Initialize, which,
 * under a per-T lock, picks a binding from the address prefix, builds a channel factory (cached
 * per T unless UsingClientThreadsInDuplex is set) and creates the channel through
 * CreateClientChannel. A channel fault raises ServiceFaulted and, with AutoReconnectAfterFault
 * set, starts a one-shot timer whose handler rebuilds the channel and raises ServiceReConnected.
 * Reading Client on a faulted channel also rebuilds it.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Diagnostics;
using System.ServiceModel.Description;
using System.Security.Principal;
using System.Threading;

namespace LANDETRO.Directory.WCF
{
    public class WCFClient<T> : IDisposable where T : class
    {
        #region Events
        public delegate void WCFServiceFaulted(object sender, EventArgs e);
        public delegate void WCFServiceReConnected(object sender, EventArgs e);

        /// <summary>
        /// Raised from WCFClient_Faulted on the channel's thread, after IsFaulted is set; the
        /// reconnect timer is started only after the handlers return.
        /// </summary>
        public event WCFServiceFaulted ServiceFaulted;
        /// <summary>
        /// Raised on the timer's thread after a rebuild completes, with IsFaulted already cleared.
        /// </summary>
        public event WCFServiceReConnected ServiceReConnected;
        #endregion

        #region Private Members
        /// <summary>
        /// The current proxy; it also implements IClientChannel, which Initialize,
        /// CreateClientChannel and Dispose cast it to.
        /// </summary>
        private T client = default (T);
        /// <summary>
        /// Set on the first Dispose call so that later calls, including the finalizer, do nothing.
        /// </summary>
        private bool disposed = false;     
        /// <summary>
        /// One-shot timer used only for reconnecting; a fault starts it and each failed attempt
        /// restarts it.
        /// </summary>
        private System.Timers.Timer tmrCheckAlive;
        private string clientIdentity = string.Empty;
        /// <summary>
        /// The factory this instance built when it is not cached; released when replaced or on
        /// Dispose.
        /// </summary>
        private ChannelFactory<T> ownFactory;
        #endregion

        #region Public Properties
        /// <summary>
        /// Provides standard way to handle Identity and Authentication
        /// </summary>
        public AuthenticationType AuthenticationMode
        {
            // Goes through the static inspector shared by every WCFClient of the same T, so
            // setting it on one instance changes it for all of them.
            get { return clientInspector.AuthenticationMode;}
            set { clientInspector.AuthenticationMode = value;}
        }

        /// <summary>
        /// Gets CallBack for Duplex
        /// </summary>
        public object CallBack { get; private set; }

        /// <summary>
        /// By default Reconnection is disabled. Once enabled, Client reconnects automatically to Service
        /// </summary>
        public bool AutoReconnectAfterFault { get; set; }

        /// <summary>
        /// Determines if instance has faulted
        /// </summary>
        public bool IsFaulted { get; set; }

        /// <summary>
        /// A value indicating what the ReceiveTimeout is on the Service instance
        /// </summary>
        public TimeSpan ReceiveTimeout { get; private set; }

        /// <summary>
        /// Determines if Client is designed to live for infinite sometimes or it is a Normal ClientLifetime
        /// </summary>
        public ClientLifeTime ClientLifeTimeMode { get; private set; }

        /// <summary>
        /// Determines if channel has a CallBack
        /// </summary>
        public bool IsDuplex
        {
            get
            {
                return CallBack != null;
            }
        }
        
        /// <summary>
        /// Gets the proxy to server
        /// </summary>
        public T Client 
        {
            get
            {
                // The state is checked on every read, and a faulted channel is aborted and
                // replaced before the proxy is returned; a proxy reference kept from an earlier
                // read is not replaced.
                IClientChannel clientChannel = client as IClientChannel;
                if (clientChannel != null && clientChannel.State == CommunicationState.Faulted)
                {
                    Debug("Client Faulted. ReInitialize");
                    // Runs synchronously on the caller's thread under the per-T lock; any error
                    // from rebuilding propagates to the caller.
                    Initialize(true);
                }

                return client;
            }
            private set
            {
                client = value;
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Shared by all instances of the same closed T, because static members of a generic type
        /// exist once per type argument; null until a caching Initialize sets it.
        /// </summary>
        private static ChannelFactory<T> CacheFactory { get; set; }
        private static string TypeFullName { get; set; }
        private static string TypeEndPoint { get; set; }
        private static WCFClientSettings ClientSettings { get; set; }
        private static string category = string.Empty;
        /// <summary>
        /// Built once per T. For T named IFoo in an application domain named Host.exe, it becomes
        /// WCFClientIFooHost.
        /// </summary>
        private static string Category
        {
            get
            {
                if (string.IsNullOrEmpty(category))
                {
                    category = "WCFClient" + typeof(T).Name;
                    string exeName = AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "").Replace("/", "").Replace("\\", "").Replace("*", "").Replace("?", "");
                    category = string.Format("{0}{1}", category, exeName);
                }
                return category;
            }
            set { category = value; }
        }

        /// <summary>
        /// Determines the threading scenario if Service used in Duplex, If set TRUE, no threading is used on proxy. If set FALSE, Same proxy instance is used for Duplex scenario
        /// </summary>
        public static bool UsingClientThreadsInDuplex { get; set; }

        /// <summary>
        /// Created lazily as a new GUID string on first read, then kept for this instance.
        /// </summary>
        private string ClientIdentity
        {
            get
            {
                if (string.IsNullOrEmpty(clientIdentity))
                {
                    clientIdentity = Guid.NewGuid().ToString();
                }
                return clientIdentity;
            }
        }

        /// <summary>
        /// Ignores subscription with Identity.
        /// </summary>
        public static bool IgnoreSubscription { get; set; }

        #endregion

        /// <summary>
        /// One inspector per T; Initialize adds this same object to every factory it builds.
        /// </summary>
        static ClientMessageInspector clientInspector = new ClientMessageInspector();
        /// <summary>
        /// Lock for Initialize, one per closed T, so constructors and reconnects of the same T
        /// build channels and the cached factory one at a time.
        /// </summary>
        static object lckInit = new object();      

        #region Constructor
        /// <summary>
        /// Runs once per closed T before its first use. If it throws, the runtime reports a
        /// TypeInitializationException on that use and on every later use of WCFClient&lt;T&gt; for
        /// that T.
        /// </summary>
        static WCFClient()
        {
            TypeFullName = typeof(T).FullName;
            UsingClientThreadsInDuplex = false;
            IgnoreSubscription = false;

            try
            {
                string fileName = "WCFClientSettings.xml";
                // The first candidate is WCFClientSettings.xml under ClientSettingsPath, or
                // relative to the current directory when that path is blank; so ClientSettingsPath
                // must be set before the first use of the type.
                if (!string.IsNullOrWhiteSpace(WCFEnvironment.ClientSettingsPath))
                {
                    fileName = System.IO.Path.Combine(WCFEnvironment.ClientSettingsPath, fileName);
                }

                if (System.IO.File.Exists(fileName))
                {
                    ClientSettings = WCFClientSettings.Read(fileName);
                }
                else
                {
                    // Fallback folder read from the application's appSettings and combined with
                    // the name chosen above.
                    string configDir = System.Configuration.ConfigurationManager.AppSettings["SettingsDir"];
                    if (!string.IsNullOrWhiteSpace(configDir) && System.IO.File.Exists(System.IO.Path.Combine(configDir ,fileName)))
                    {
                        ClientSettings = WCFClientSettings.Read(System.IO.Path.Combine(configDir, fileName));
                    }
                    else
                    {
                        throw new Exception();
                    }
                }

                bool found = false;
                foreach (WCFServiceEndPoint webSvc in ClientSettings.WCFServices)
                {
                    // Case-insensitive match against T's namespace-qualified name; the first
                    // matching entry wins and later duplicates are ignored.
                    if (webSvc.ContractName.Equals(TypeFullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        TypeEndPoint = webSvc.EndPoint;
                        found = true;
                        break;
                    }   
                }

                if(!found)
                {
                    Debug("Error: Cannot find file: '{0}'", fileName);
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // Every failure here, including the bare exceptions above and any exception from
                // Read, is traced and rethrown.
                Debug("Failed at Static Constructor. " + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// This can be used when client proxy is not on application that needs connection alive forever
        /// </summary>
        public WCFClient() : this(null, AuthenticationType.Trusted, ClientLifeTime.WCFDefault)
        {
        }

        public WCFClient(AuthenticationType authentication)
            : this(null, authentication, ClientLifeTime.WCFDefault)
        {
        }

        /// <summary>
        /// This can be used in scenarios where duplex with callback
        /// </summary>
        public WCFClient(object callback) : this(callback, AuthenticationType.Trusted, ClientLifeTime.WCFDefault)
        {
        }

        public WCFClient(object callback, AuthenticationType authenticationMode)
            : this(callback, authenticationMode, ClientLifeTime.WCFDefault)
        {
        }

        /// <summary>
        /// Provides Client constructor for duplex with callback. 
        /// Additionally this can be used for client proxy for multiple scenarios like this one.
        /// 1. Forever LifeTime to connection
        /// 2. Proxy is initialized once only and used across multiple app.domains
        /// 3. To inform service of shutdown if not able to dispose(X button on app, no dispose processed)
        /// </summary>
        public WCFClient(object callback, AuthenticationType authenticationMode, ClientLifeTime clientLifeTime)
        {
            CallBack = callback;
            AuthenticationMode = authenticationMode;
            ClientLifeTimeMode = clientLifeTime;
            AutoReconnectAfterFault = false;
            IsFaulted = false;

            // The interval is in milliseconds, so a CheckIfServiceAliveSeconds of 30 gives 30000.
            // System.Timers.Timer rejects a zero or negative interval with ArgumentException, so a
            // settings file without that element, which deserializes as 0, makes this constructor
            // throw.
            tmrCheckAlive = new System.Timers.Timer((double)ClientSettings.CheckIfServiceAliveSeconds * 1000);
            // One-shot: each attempt is scheduled explicitly, either by WCFClient_Faulted or by a
            // failed attempt in the handler.
            tmrCheckAlive.AutoReset = false;
            tmrCheckAlive.Enabled = false;
            tmrCheckAlive.Elapsed += new System.Timers.ElapsedEventHandler(tmrCheckAlive_Elapsed);

            // For the first instance of a T, the new factory's channel sends no Alive; when a
            // cached factory exists, CreateClientChannel is told to send it.
            Initialize(false);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each failure restarts the one-shot timer, so attempts
        /// repeat every interval until one completes without throwing.
        /// </summary>
        void tmrCheckAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Aborts the faulted channel and builds a new one; with a cached factory this
                // sends Alive, so an unreachable service throws here.
                Initialize(true);
                OnServiceReConnected();
            }
            catch (Exception ex)
            {
                Debug("Warning: Failed to reconnect to service. " + ex.Message);
                tmrCheckAlive.Start();
            }
        }
        #endregion

        #region Private Methods
        private void Initialize(bool checkIfAlive)
        {
            // Every argument goes through ToString because the params overload of Debug accepts
            // only strings.
            Debug(">> {0}. Duplex: {1}, PassIdentity: {2}, IdleTimeoutInfinite: {3}, CheckIfAlive: {4}", TypeFullName, IsDuplex.ToString(), AuthenticationMode.ToString(), ClientLifeTimeMode.ToString(), checkIfAlive.ToString());           

            bool lockTaken = false;
            object lockObj = null;
            try
            {
                // Assigning lockObj inside the call and passing lockTaken lets the finally block
                // release the lock only if it was actually acquired.
                Monitor.Enter(lockObj = lckInit, ref lockTaken);

                if (checkIfAlive)
                {
                    IClientChannel oldChannel = client as IClientChannel;
                    if (oldChannel != null)
                    {
                        // Unhooked before Abort, so the discarded channel no longer reaches
                        // WCFClient_Faulted.
                        oldChannel.Faulted -= WCFClient_Faulted;
                        oldChannel.Abort();
                    }
                }

                ChannelFactory<T> myChannelFactory = null;

                if (CacheFactory != null)
                {
                    Debug("Proxy taken from cache.");
                    // A cached factory keeps the binding, callback context and lifetime settings
                    // of the instance that built it. This instance's CallBack and
                    // ClientLifeTimeMode are not applied, and its ReceiveTimeout is not assigned
                    // on this path.
                    CreateClientChannel(CacheFactory, true);
                }
                else
                {
                    InstanceContext callBackContext = null;
                    if (IsDuplex)
                    {
                        // Wraps the callback object so the service can call it back over the
                        // duplex channel.
                        callBackContext = new InstanceContext(CallBack);
                    }

                    EndPointConfig endPoint = GetEndPointDetails();
                    // No default branch is reached, because GetEndPointDetails throws for any
                    // address without one of the three prefixes.
                    switch (endPoint.Protocol)
                    {
                        case WCFProtocol.TCP:

                            System.ServiceModel.NetTcpBinding netTcpBinding = new System.ServiceModel.NetTcpBinding();
                            // Quotas are raised to int.MaxValue so that large messages, arrays and
                            // strings are not rejected by the binding's default limits.
                            netTcpBinding.MaxReceivedMessageSize = int.MaxValue;

                            netTcpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                            netTcpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

                            // For an Infinite lifetime, a reliable session with TimeSpan.MaxValue
                            // inactivity and receive timeouts keeps an idle session from being
                            // dropped; out-of-order delivery is allowed.
                            if (ClientLifeTimeMode == ClientLifeTime.Infinite)
                            {
                                netTcpBinding.ReliableSession.Enabled = true;
                                netTcpBinding.ReliableSession.Ordered = false;
                                netTcpBinding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                                netTcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                            }
                            // Records the binding's receive timeout: the WCF default of ten
                            // minutes, or TimeSpan.MaxValue when Infinite set it.
                            ReceiveTimeout = netTcpBinding.ReceiveTimeout;

                            if (IsDuplex)
                            {
                                // DuplexChannelFactory attaches the callback context to every
                                // channel it creates.
                                myChannelFactory = new DuplexChannelFactory<T>(callBackContext, netTcpBinding, endPoint.EndPoint);
                            }
                            else
                            {
                                myChannelFactory = new ChannelFactory<T>(netTcpBinding, endPoint.EndPoint);
                            }
                            break;
                        case WCFProtocol.Pipe:
                            System.ServiceModel.NetNamedPipeBinding netNamedPipeBinding = new System.ServiceModel.NetNamedPipeBinding();
                            netNamedPipeBinding.MaxReceivedMessageSize = int.MaxValue;
                            netNamedPipeBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                            netNamedPipeBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

                            // NetNamedPipeBinding has no reliable-session option, so only the
                            // receive timeout is lifted.
                            if (ClientLifeTimeMode == ClientLifeTime.Infinite)
                            {
                                netNamedPipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
                            }
                            ReceiveTimeout = netNamedPipeBinding.ReceiveTimeout;

                            if (IsDuplex)
                            {
                                myChannelFactory = new DuplexChannelFactory<T>(callBackContext, netNamedPipeBinding, endPoint.EndPoint);
                            }
                            else
                            {
                                myChannelFactory = new ChannelFactory<T>(netNamedPipeBinding, endPoint.EndPoint);
                            }
                            break;

                        case WCFProtocol.HTTP:
                             System.ServiceModel.WSHttpBinding wsHttpBinding = new System.ServiceModel.WSHttpBinding();
                             wsHttpBinding.MaxReceivedMessageSize = int.MaxValue;

                             wsHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                             wsHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

                            // The same long-lived setup as for TCP, applied to WSHttpBinding.
                            if (ClientLifeTimeMode == ClientLifeTime.Infinite)
                            {
                                wsHttpBinding.ReliableSession.Enabled = true;
                                wsHttpBinding.ReliableSession.Ordered = false;
                                wsHttpBinding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                                wsHttpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                            }
                            ReceiveTimeout = wsHttpBinding.ReceiveTimeout;

                            if (IsDuplex)
                            {
                                myChannelFactory = new DuplexChannelFactory<T>(callBackContext, wsHttpBinding, endPoint.EndPoint);
                            }
                            else
                            {
                                myChannelFactory = new ChannelFactory<T>(wsHttpBinding, endPoint.EndPoint);
                            }
                            break;
                    }
                    // For Authentication and passing Identity
                    myChannelFactory.Endpoint.Behaviors.Add(clientInspector);

                    // Raises each operation's serializer item limit so that large object graphs
                    // are accepted.
                    foreach (OperationDescription op in myChannelFactory.Endpoint.Contract.Operations)
                    {
                        var dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                        if (dataContractBehavior != null)
                        {
                            dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                        }
                    }

                    // Allows the service to impersonate the caller's Windows identity.
                    myChannelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
                    // When UsingClientThreadsInDuplex is set, CacheFactory stays null, so every
                    // Initialize builds a new factory with this instance's own settings and
                    // callback.
                    if (!UsingClientThreadsInDuplex)
                    {
                        CacheFactory = myChannelFactory;
                    }
                    else
                    {
                        if (ownFactory != null)
                        {
                            ownFactory.Abort();
                        }
                        ownFactory = myChannelFactory;
                    }
                    // A new factory's channel sends no Alive here, so the connection opens on the
                    // first real call.
                    CreateClientChannel(myChannelFactory, false);
                }
            }
            catch (Exception ex)
            {
                // Traced, then rethrown; the finally block still releases the lock.
                Debug("Error. On Initialize: " + ex.ToString());
                throw;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockObj);
            }
        }

        /// <summary>
        /// Creates the proxy, then sets its OperationTimeout as 0 days, 0 hours,
        /// OperationTimeoutMinutes minutes and 0 seconds, so a setting of 5 gives five minutes per
        /// call. It then optionally sends Alive and subscribes to Faulted. A WCF proxy opens on its
        /// first call, so the one-way Alive is enough to connect, and it throws when the service
        /// cannot be reached.
        /// </summary>
        private void CreateClientChannel(ChannelFactory<T> myChannelFactory, bool checkIfAlive)
        {
            Client = myChannelFactory.CreateChannel();
            ((IClientChannel)client).OperationTimeout = new TimeSpan(0, 0, ClientSettings.OperationTimeoutMinutes, 0);
            if (checkIfAlive)
            {
                // Only proxies whose contract derives from IServiceBaseCommon get the Alive call;
                // others skip it silently.
                IServiceBaseCommon aliveChannel = client as IServiceBaseCommon;
                if (aliveChannel != null)
                {
                    aliveChannel.Alive();
                }
            }
            ((IClientChannel)client).Faulted += WCFClient_Faulted;
            Debug("Created client channel");
        }

        /// <summary>
        /// Raised by WCF on the channel's thread.
        /// </summary>
        private void WCFClient_Faulted(object sender, EventArgs e)
        {
            Debug("Warning: Service Faulted");
            OnServiceFaulted();

            if (AutoReconnectAfterFault)
            {
                // Starts the timer only when it is not already waiting and still exists after
                // Dispose.
                if (tmrCheckAlive != null && !tmrCheckAlive.Enabled)
                {
                    tmrCheckAlive.Start();
                }
            }
        }

        private EndPointConfig GetEndPointDetails()
        {
            EndPointConfig endPoint = new EndPointConfig();
            string netUri = TypeEndPoint;

            endPoint.EndPoint = new EndpointAddress(netUri);
            if (netUri.StartsWith("net.pipe", StringComparison.InvariantCultureIgnoreCase))
            {
                endPoint.Protocol = WCFProtocol.Pipe;
            }
            else if (netUri.StartsWith("net.tcp", StringComparison.InvariantCultureIgnoreCase))
            {
                endPoint.Protocol = WCFProtocol.TCP;
            }
            else if (netUri.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                endPoint.Protocol = WCFProtocol.HTTP;
            }
            else
            {
                throw new Exception();
            }

            return endPoint;
        }
        #endregion

        #region Protected Methods
        protected void OnServiceFaulted()
        {
            Debug("Warning: Service Faulted");
            // Set before subscribers are notified, so handlers see the new state.
            IsFaulted = true;
            if (ServiceFaulted != null)
            {
                ServiceFaulted(this, new EventArgs());    // Let subscribers know
            }
        }
        protected void OnServiceReConnected()
        {
            Debug("ReConnected with Service");
            // Cleared before notifying, so handlers see the recovered state.
            IsFaulted = false;
            if (ServiceReConnected != null)
            {
                ServiceReConnected(this, new EventArgs());    // Let subscribers know
            }
        }
        #endregion

        #region Destructors
        ~WCFClient()
        {
            // The finalizer path only marks the instance disposed; the channel and timer are not
            // touched from the finalizer thread.
            Dispose(false);         
        }

        public void Dispose()
        {
            Dispose(true);      
            GC.SuppressFinalize(this);    
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            // process only if mananged and unmanaged resources have 
            // not been disposed of.
            if (!this.disposed)
            {
                // Set first, so a second Dispose does nothing even if closing failed.
                this.disposed = true;
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposeManagedResources)
                {
                    ICommunicationObject iClient = client as ICommunicationObject;
                    try
                    {
                        if (iClient != null)
                        {
                            if (tmrCheckAlive != null)
                            {
                                tmrCheckAlive.Elapsed -= new System.Timers.ElapsedEventHandler(tmrCheckAlive_Elapsed);
                                tmrCheckAlive.Dispose();
                                tmrCheckAlive = null;
                            }

                            iClient.Faulted -= WCFClient_Faulted;
                            // Close on a faulted channel throws; the catch below then aborts it
                            // instead.
                            iClient.Close();
                            iClient = null;
                            this.Client = default (T);

                            Debug("<< {0}", TypeFullName);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (iClient != null)
                        {
                            iClient.Abort();
                        }
                        Debug("Error: Failed to dispose: {0}. {1}", TypeFullName, ex.Message);
                    }

                    if (ownFactory != null)
                    {
                        ownFactory.Abort();
                        ownFactory = null;
                    }
                }           
            }
        }
        #endregion

        #region Debugging
        private static void Debug(string str)
        {
            Trace.WriteLine(str, Category);
        }

        /// <summary>
        /// Formats with string.Format and traces under the per-T Category.
        /// </summary>
        private static void Debug(string str, params string[] para)
        {
            Trace.WriteLine(string.Format(str, para), Category);
        }
        #endregion
    }
}
